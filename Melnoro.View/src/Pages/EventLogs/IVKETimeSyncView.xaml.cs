using System.Windows.Controls;

namespace Melnoro.View.Pages.EventLogs
{
    /// <summary>
    /// Interaction logic for IVKETimeSyncView.xaml
    /// </summary>
    public partial class IVKETimeSyncView : UserControl
    {
        public IVKETimeSyncView()
        {
            // Loads the XAML layout; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
