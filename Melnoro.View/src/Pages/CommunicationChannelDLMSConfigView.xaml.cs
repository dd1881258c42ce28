using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for CommunicationChannelDLMSConfigView.xaml
    /// </summary>
    public partial class CommunicationChannelDLMSConfigView : UserControl
    {
        public CommunicationChannelDLMSConfigView()
        {
            InitializeComponent();
        }
    }
}
