using System.Windows.Controls;

namespace Melnoro.View.Pages.EventLogs
{
    /// <summary>
    /// Interaction logic for IVKELogView.xaml
    /// </summary>
    public partial class IVKELogView : UserControl
    {
        public IVKELogView()
        {
            // Loads the XAML layout; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
