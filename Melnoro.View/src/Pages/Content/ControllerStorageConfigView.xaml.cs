using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ControllerStorageConfigView.xaml
    /// </summary>
    public partial class ControllerStorageConfigView : UserControl
    {
        public ControllerStorageConfigView()
        {
            InitializeComponent();
        }
    }
}
