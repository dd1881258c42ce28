using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for LogonDialogView.xaml
    /// </summary>
    public partial class LogonDialogView : UserControl
    {
        public LogonDialogView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
