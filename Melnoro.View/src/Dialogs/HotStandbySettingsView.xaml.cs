/*
 * Ends the cell edit in progress in the main IP address grid when keyboard focus leaves a text box
 * for any element other than the grid itself.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Dialogs
{
    public partial class HotStandbySettingsView
    {
        public HotStandbySettingsView()
        {
            InitializeComponent();
        }

        private void sfGridMainIPAddresses_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus is TextBox && !ReferenceEquals(e.NewFocus, sfGridMainIPAddresses))
                sfGridMainIPAddresses.SelectionController.CurrentCellManager.EndEdit();
        }
    }
}
