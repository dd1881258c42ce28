using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for ControllerAddressingTablesConfigView.xaml
    /// </summary>
    public partial class ControllerAddressingTablesConfigView : UserControl
    {
        public ControllerAddressingTablesConfigView()
        {
            InitializeComponent();
        }
    }
}
