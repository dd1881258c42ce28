using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for CommonAccountingConfigView.xaml
    /// </summary>
    public partial class CommonAccountingConfigView : UserControl
    {
        public CommonAccountingConfigView()
        {
            InitializeComponent();
        }
    }
}
