using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for AddressingTablesPageView.xaml
    /// </summary>
    public partial class AddressingTablesPageView : UserControl
    {
        public AddressingTablesPageView()
        {
            InitializeComponent();
        }
    }
}
