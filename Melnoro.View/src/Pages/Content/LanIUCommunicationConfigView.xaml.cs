using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for LanIUCommunicationConfigView.xaml
    /// </summary>
    public partial class LanIUCommunicationConfigView : UserControl
    {
        public LanIUCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
