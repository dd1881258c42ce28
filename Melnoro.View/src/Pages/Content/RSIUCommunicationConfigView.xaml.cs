using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for RSIUCommunicationConfigView.xaml
    /// </summary>
    public partial class RSIUCommunicationConfigView : UserControl
    {
        public RSIUCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
