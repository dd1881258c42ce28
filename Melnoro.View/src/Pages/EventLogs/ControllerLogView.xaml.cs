using System.Windows.Controls;

namespace Melnoro.View.Pages.EventLogs
{
    /// <summary>
    /// Interaction logic for ControllerLogView.xaml
    /// </summary>
    public partial class ControllerLogView : UserControl
    {
        public ControllerLogView()
        {
            // Loads the XAML layout; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
