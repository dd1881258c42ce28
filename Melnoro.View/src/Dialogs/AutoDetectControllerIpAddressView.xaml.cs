using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AutoDetectControllerIpAddressView.xaml
    /// </summary>
    public partial class AutoDetectControllerIpAddressView : UserControl
    {
        public AutoDetectControllerIpAddressView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
