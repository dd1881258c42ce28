/*
 * Code-behind for the extended connection settings dialog. Each time one of its two drop-downs
 * opens, the view model refreshes the matching host list, main or reserve. When the DataContext is
 * not that view model, opening a drop-down does nothing.
 */
using System;
using System.Windows.Controls;
using Melnoro.ViewModel.DialogViewModels.NetworkSettings;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ExtendedConnectionSettingsView.xaml
    /// </summary>
    public partial class ExtendedConnectionSettingsView
    {
        public ExtendedConnectionSettingsView()
        {
            InitializeComponent();
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var dataContext = DataContext as ExtendedConnectionSettingsViewModel;
            dataContext?.UpdateAvailablesHosts();
        }

        private void AvailableReserveHosts_DropDownOpened(object sender, EventArgs e)
        {
            var dataContext = DataContext as ExtendedConnectionSettingsViewModel;
            dataContext?.UpdateAvailableReserveHosts();
        }
    }
}
