using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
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
