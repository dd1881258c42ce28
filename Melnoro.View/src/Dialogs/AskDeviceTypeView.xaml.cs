using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AskDeviceTypeView.xaml
    /// </summary>
    public partial class AskDeviceTypeView : UserControl
    {
        public AskDeviceTypeView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
