using System.Windows.Controls;
using System.Windows.Input;
using Melnoro.ViewModel.PageViewModels.Storage;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for StorageConfigView.xaml
    /// </summary>
    public partial class StorageConfigView : UserControl
    {
        public StorageConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every key press on this control goes to the view model, which decides whether help
        /// should be shown for it.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            var par = DataContext as StorageConfigViewModel;
            par.ShowHelp(sender, e);
        }
    }
}
