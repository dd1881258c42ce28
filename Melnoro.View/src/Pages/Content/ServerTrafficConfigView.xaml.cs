using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ServerTrafficConfigView.xaml
    /// </summary>
    public partial class ServerTrafficConfigView : UserControl
    {
        public ServerTrafficConfigView()
        {
            InitializeComponent();
        }
    }
}
