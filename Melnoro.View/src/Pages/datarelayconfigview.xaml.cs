/*
 * Code-behind for the relay addressing page; its click and context-menu handlers route to the add
 * and remove commands of the bound DataRelayConfigViewModel.
 */
namespace Melnoro.View.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    using Grid;

    using Melnoro.ViewModel.PageViewModels.Addressing;

    using static Melnoro.ViewModel.PageViewModels.Addressing.DataRelayConfigViewModel;

    /// <summary>
    /// Логика взаимодействия для DataRelayConfigView.xaml
    /// </summary>
    public partial class DataRelayConfigView
    {
        public DataRelayConfigView()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not that view model, the click does nothing; the command runs only
            // when CanExecute, called with a null parameter, allows it.
            if (!(DataContext is DataRelayConfigViewModel vmd)) return;
            if (vmd.AddRelayAddressingCommand.CanExecute(null))
                vmd.AddRelayAddressingCommand.Execute(null);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is DataRelayConfigViewModel vmd)) return;
            if (vmd.RemoveRelayAddressingCommand.CanExecute(null))
                vmd.RemoveRelayAddressingCommand.Execute(null);
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!(DataContext is DataRelayConfigViewModel vmd)) return;
            // Each time the menu opens, the Remove item is enabled only if at least one relay
            // addressing entry is selected.
            RemoveMenu.IsEnabled = !vmd.SelectedRelayAddressingObjects.IsNullOrEmpty();
        }
    }
}
