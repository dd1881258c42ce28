using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for MeterTelemechanicsConfigView.xaml
    /// </summary>
    public partial class MeterTelemechanicsConfigView : UserControl
    {
        public MeterTelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
