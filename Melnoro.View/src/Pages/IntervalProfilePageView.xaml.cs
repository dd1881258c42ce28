using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for IntervalProfilePageView.xaml
    /// </summary>
    public partial class IntervalProfilePageView : UserControl
    {
        public IntervalProfilePageView()
        {
            InitializeComponent();
        }
    }
}
