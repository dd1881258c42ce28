using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ElectricityMeterCommunicationConfigView.xaml
    /// </summary>
    public partial class ElectricityMeterCommunicationConfigView : UserControl
    {
        public ElectricityMeterCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
