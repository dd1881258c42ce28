using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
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
