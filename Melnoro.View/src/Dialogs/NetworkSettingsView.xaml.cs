/*
 * Code-behind for the network settings dialog. When a host drop-down opens, the view model
 * refreshes the main or reserve host list. The three external LAN grids end their cell edit when
 * focus leaves a text box for another element.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;
using Melnoro.ViewModel.DialogViewModels.NetworkSettings;

namespace Melnoro.View.Dialogs
{
    public partial class NetworkSettingsView
    {
        public NetworkSettingsView()
        {
            InitializeComponent();
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // PART_EditableTextBox is the text box inside an editable ComboBox template. The casts
            // require the sender to be a ComboBox whose template has been applied.
            TextBox textBox = (TextBox)((ComboBox)sender).Template.FindName("PART_EditableTextBox", (ComboBox)sender);
            // The caret moves after the last typed character with nothing selected; for "10.0.0"
            // it sits after the final 0.
            textBox.SelectionStart = ((ComboBox)sender).Text.Length;
            textBox.SelectionLength = 0;
            var dataContext = DataContext as NetworkSettingsViewModel;
            dataContext?.UpdateAvailablesHosts();
        }

        private void AvailableReserveHosts_DropDownOpened(object sender, EventArgs e)
        {
            var dataContext = DataContext as NetworkSettingsViewModel;
            dataContext?.UpdateAvailableReserveHosts();
        }

        private void sfGridExtLAN1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The edit ends only when focus moves to something other than the grid element itself.
            // The handlers for the second and third grids follow the same rule.
            if (e.OldFocus is TextBox && !ReferenceEquals(e.NewFocus, sfGridExtLAN1))
                sfGridExtLAN1.SelectionController.CurrentCellManager.EndEdit();
        }

        private void sfGridExtLAN2_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus is TextBox && !ReferenceEquals(e.NewFocus, sfGridExtLAN2))
                sfGridExtLAN2.SelectionController.CurrentCellManager.EndEdit();
        }

        private void sfGridExtLAN3_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus is TextBox && !ReferenceEquals(e.NewFocus, sfGridExtLAN3))
                sfGridExtLAN3.SelectionController.CurrentCellManager.EndEdit();
        }
    }
}
