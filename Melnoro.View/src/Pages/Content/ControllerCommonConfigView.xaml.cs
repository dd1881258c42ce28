using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ControllerCommonConfigView.xaml
    /// </summary>
    public partial class ControllerCommonConfigView : UserControl
    {
        public ControllerCommonConfigView()
        {
            InitializeComponent();
        }
    }
}
