/*
 * Code-behind for the accounting settings page; its key handler passes the event on to the bound
 * view model's ShowHelp.
 */
namespace Melnoro.View.Pages
{
    using System.Windows.Controls;
    using System.Windows.Input;

    using Melnoro.ViewModel.PageViewModels.Accounting;

    /// <summary>
    /// Логика взаимодействия для ConfigAccounting.xaml
    /// </summary>
    public partial class ConfigAccountingView:UserControl
    {
        public ConfigAccountingView()
        {
            InitializeComponent();
        }

        private void ShowHelp(object sender, KeyEventArgs e)
        {
            // The sender and event arguments are passed through unchanged.
            var vmd = this.DataContext as ConfigAccountingViewModel;
            vmd.ShowHelp(sender, e);
        }
    }
}
