using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for OscillogramsConfigView.xaml
    /// </summary>
    public partial class OscillogramsConfigView : UserControl
    {
        public OscillogramsConfigView()
        {
            InitializeComponent();
        }
    }
}
