using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CollectDebugControllerReportArchiveView.xaml
    /// </summary>
    public partial class CollectDebugControllerReportArchiveView : UserControl
    {
        public CollectDebugControllerReportArchiveView()
        {
            InitializeComponent();
        }
    }
}
