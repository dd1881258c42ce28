using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for MP04TelemechanicsConfigView.xaml
    /// </summary>
    public partial class MP04TelemechanicsConfigView : UserControl
    {
        public MP04TelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
