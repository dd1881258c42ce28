using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for RS232CommunicationConfigView.xaml
    /// </summary>
    public partial class RS232CommunicationConfigView : UserControl
    {
        public RS232CommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
