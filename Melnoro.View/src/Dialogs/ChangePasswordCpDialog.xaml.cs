using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangePasswordCpDialog.xaml
    /// </summary>
    public partial class ChangePasswordCpDialog : UserControl
    {
        public ChangePasswordCpDialog()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
