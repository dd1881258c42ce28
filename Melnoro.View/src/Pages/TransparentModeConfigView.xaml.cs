using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for TransparentModeConfigView.xaml
    /// </summary>
    public partial class TransparentModeConfigView : UserControl
    {
        public TransparentModeConfigView()
        {
            InitializeComponent();
        }
    }
}
