using System.Windows.Controls;

namespace Melnoro.View.Pages.ContentB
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
