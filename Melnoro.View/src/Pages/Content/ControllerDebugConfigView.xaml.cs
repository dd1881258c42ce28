using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ControllerDebugConfigView.xaml
    /// </summary>
    public partial class ControllerDebugConfigView : UserControl
    {
        public ControllerDebugConfigView()
        {
            InitializeComponent();
        }
    }
}
