using System.Windows.Controls;
using System.Windows.Input;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AccessLevelView.xaml
    /// </summary>
    public partial class AccessLevelView : UserControl
    {
        public AccessLevelView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }

        private void ShowHelp(object sender, KeyEventArgs e)
        {
            // F1 opens the help topic of the users and rights.
            (DataContext as AccessLevelViewModel)?.ShowHelp(sender, e);
        }
    }
}
