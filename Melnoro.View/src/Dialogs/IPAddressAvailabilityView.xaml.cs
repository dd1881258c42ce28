using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for IPAddressAvailabilityView.xaml
    /// </summary>
    public partial class IPAddressAvailabilityView : UserControl
    {
        public IPAddressAvailabilityView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
