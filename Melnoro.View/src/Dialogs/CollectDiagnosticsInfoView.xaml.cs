using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CollectDiagnosticsInfoView.xaml
    /// </summary>
    public partial class CollectDiagnosticsInfoView : UserControl
    {
        public CollectDiagnosticsInfoView()
        {
            InitializeComponent();
        }
    }
}
