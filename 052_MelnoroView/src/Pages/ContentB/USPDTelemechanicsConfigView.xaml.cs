using System.Windows.Controls;

namespace Melnoro.View.Pages.ContentB
{
    /// <summary>
    /// Interaction logic for USPDTelemechanicsConfigView.xaml
    /// </summary>
    public partial class USPDTelemechanicsConfigView : UserControl
    {
        public USPDTelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
