using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for DeviceTelemechanicsConfigView.xaml
    /// </summary>
    public partial class DeviceTelemechanicsConfigView : UserControl
    {
        public DeviceTelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
