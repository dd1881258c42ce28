using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for KPR01TelemechanicsConfigView.xaml
    /// </summary>
    public partial class KPR01TelemechanicsConfigView : UserControl
    {
        public KPR01TelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
