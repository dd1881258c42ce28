using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for CommonInformationView.xaml
    /// </summary>
    public partial class CommonInformationView : UserControl
    {
        public CommonInformationView()
        {
            InitializeComponent();
        }
    }
}
