using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for Iec61850View.xaml
    /// </summary>
    public partial class Iec61850View : UserControl
    {
        public Iec61850View()
        {
            InitializeComponent();
        }
    }
}
