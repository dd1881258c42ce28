using System.Windows.Controls;
using System.Windows.Input;
using Melnoro.ViewModel.PageViewModels.Debug;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for DebugConfigView.xaml
    /// </summary>
    public partial class DebugConfigView : UserControl
    {
        public DebugConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every key press on this control goes to the view model, which decides whether help
        /// should be shown for it.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            var par = DataContext as DebugConfigViewModel;
            par.ShowHelp(sender, e);
        }
    }
}
