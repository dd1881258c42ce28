using System.Windows.Controls;

namespace Melnoro.View.Pages.ContentB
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
