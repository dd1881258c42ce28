using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for OscillographyView.xaml
    /// </summary>
    public partial class OscillographyView : UserControl
    {
        public OscillographyView()
        {
            InitializeComponent();
        }
    }
}
