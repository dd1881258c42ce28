using System.Windows.Controls;

namespace Melnoro.View.Pages.EventLogs
{
    /// <summary>
    /// Interaction logic for KPTUView.xaml
    /// </summary>
    public partial class KPTUView : UserControl
    {
        public KPTUView()
        {
            // Loads the XAML layout; this view has no other logic.
            InitializeComponent();
        }
    }
}
