using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for CanIUCommunicationConfigView.xaml
    /// </summary>
    public partial class CanIUCommunicationConfigView : UserControl
    {
        public CanIUCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
