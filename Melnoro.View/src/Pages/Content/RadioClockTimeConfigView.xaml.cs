using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for RadioClockTimeConfigView.xaml
    /// </summary>
    public partial class RadioClockTimeConfigView : UserControl
    {
        public RadioClockTimeConfigView()
        {
            InitializeComponent();
        }
    }
}
