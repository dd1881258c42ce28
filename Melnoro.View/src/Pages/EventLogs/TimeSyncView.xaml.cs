using System.Windows.Controls;

namespace Melnoro.View.Pages.EventLogs
{
    /// <summary>
    /// Interaction logic for TimeSyncView.xaml
    /// </summary>
    public partial class TimeSyncView : UserControl
    {
        public TimeSyncView()
        {
            // Loads the XAML layout; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
