using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ControllerTimeConfigView.xaml
    /// </summary>
    public partial class ControllerTimeConfigView : UserControl
    {
        public ControllerTimeConfigView()
        {
            InitializeComponent();
        }
    }
}
