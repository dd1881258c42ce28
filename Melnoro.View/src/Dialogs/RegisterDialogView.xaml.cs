using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for RegisterDialogView.xaml
    /// </summary>
    public partial class RegisterDialogView : UserControl
    {
        public RegisterDialogView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
