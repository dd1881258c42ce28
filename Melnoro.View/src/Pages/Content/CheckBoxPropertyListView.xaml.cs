using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for CheckBoxPropertyListView.xaml
    /// </summary>
    public partial class CheckBoxPropertyListView : UserControl
    {
        public CheckBoxPropertyListView()
        {
            InitializeComponent();
        }
    }
}
