using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for CommonCommunicationConfigView.xaml
    /// </summary>
    public partial class CommonCommunicationConfigView : UserControl
    {
        public CommonCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
