using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ConnectionCheckIPAddressesView.xaml
    /// </summary>
    public partial class ConnectionCheckIPAddressesView : UserControl
    {
        public ConnectionCheckIPAddressesView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
