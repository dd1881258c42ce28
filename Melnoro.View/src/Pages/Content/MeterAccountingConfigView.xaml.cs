using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for MeterAccountingConfigView.xaml
    /// </summary>
    public partial class MeterAccountingConfigView : UserControl
    {
        public MeterAccountingConfigView()
        {
            InitializeComponent();
        }
    }
}
