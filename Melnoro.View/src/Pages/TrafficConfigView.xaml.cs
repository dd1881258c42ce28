using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for TrafficConfigView.xaml
    /// </summary>
    public partial class TrafficConfigView : UserControl
    {
        public TrafficConfigView()
        {
            InitializeComponent();
        }
    }
}
