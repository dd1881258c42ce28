using System.Windows.Controls;
using System.Windows.Input;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangePasswordChannelCpView.xaml
    /// </summary>
    public partial class ChangePasswordChannelCpView : UserControl
    {
        public ChangePasswordChannelCpView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }

        private void ShowHelp(object sender, KeyEventArgs e)
        {
            // F1 opens the help topic of the controller's authorization parameters.
            (DataContext as ChangePasswordChannelCpViewModel)?.ShowHelp(sender, e);
        }
    }
}
