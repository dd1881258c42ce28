using System.Windows.Controls;

namespace Melnoro.View.Pages.ContentB
{
    /// <summary>
    /// Interaction logic for PropertyListView.xaml
    /// </summary>
    public partial class PropertyListView : UserControl
    {
        public PropertyListView()
        {
            InitializeComponent();
        }
    }
}
