using System.Windows.Controls;

namespace Melnoro.View.Pages.ContentB
{
    /// <summary>
    /// Interaction logic for OscillographyCommonConfigView.xaml
    /// </summary>
    public partial class OscillographyCommonConfigView : UserControl
    {
        public OscillographyCommonConfigView()
        {
            InitializeComponent();
        }
    }
}
