using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for RingTreeView.xaml
    /// </summary>
    public partial class RingTreeView : UserControl
    {
        public RingTreeView()
        {
            InitializeComponent();
        }
    }
}
