using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for EnvelopesConfigView.xaml
    /// </summary>
    public partial class EnvelopesConfigView : UserControl
    {
        public EnvelopesConfigView()
        {
            InitializeComponent();
        }
    }
}
