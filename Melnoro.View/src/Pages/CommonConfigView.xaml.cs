using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for CommonConfigView.xaml
    /// </summary>
    public partial class CommonConfigView : UserControl
    {
        public CommonConfigView()
        {
            InitializeComponent();
        }
    }
}
