using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for CP2TelemechanicsConfigView.xaml
    /// </summary>
    public partial class CP2TelemechanicsConfigView : UserControl
    {
        public CP2TelemechanicsConfigView()
        {
            InitializeComponent();
        }
    }
}
