using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for DiagnosticsPageView.xaml
    /// </summary>
    public partial class DiagnosticsPageView : UserControl
    {
        public DiagnosticsPageView()
        {
            InitializeComponent();
        }
    }
}
