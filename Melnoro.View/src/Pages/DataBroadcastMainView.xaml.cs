using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for DataBroadcastMainView.xaml
    /// </summary>
    public partial class DataBroadcastMainView : UserControl
    {
        public DataBroadcastMainView()
        {
            InitializeComponent();
        }
    }
}
