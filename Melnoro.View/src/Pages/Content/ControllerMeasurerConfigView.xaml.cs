using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ControllerMeasurerConfigView.xaml
    /// </summary>
    public partial class ControllerMeasurerConfigView : UserControl
    {
        public ControllerMeasurerConfigView()
        {
            InitializeComponent();
        }
    }
}
