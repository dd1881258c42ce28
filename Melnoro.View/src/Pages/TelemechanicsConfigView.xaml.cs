using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for TelemechanicsConfigView.xaml
    /// </summary>
    public partial class TelemechanicsConfigView : UserControl
    {
        public TelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
