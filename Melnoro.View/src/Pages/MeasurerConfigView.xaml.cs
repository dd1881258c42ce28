using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for MeasurerConfigView.xaml
    /// </summary>
    public partial class MeasurerConfigView : UserControl
    {
        public MeasurerConfigView()
        {
            InitializeComponent();
        }
    }
}
