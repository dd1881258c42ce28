using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for RS485CommunicationConfigView.xaml
    /// </summary>
    public partial class RS485CommunicationConfigView : UserControl
    {
        public RS485CommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
