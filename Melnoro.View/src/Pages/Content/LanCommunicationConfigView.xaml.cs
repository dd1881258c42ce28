using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for LanCommunicationConfigView.xaml
    /// </summary>
    public partial class LanCommunicationConfigView : UserControl
    {
        public LanCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
