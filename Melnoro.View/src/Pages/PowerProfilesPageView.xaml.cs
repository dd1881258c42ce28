using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for PowerProfilesPageView.xaml
    /// </summary>
    public partial class PowerProfilesPageView : UserControl
    {
        public PowerProfilesPageView()
        {
            InitializeComponent();
        }
    }
}
