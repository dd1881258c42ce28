/*
 * Code-behind for an integer-entry dialog. It resets a text box to 0 whenever it holds a
 * non-digit, and selects the up-down control's contents once it loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Syncfusion.Windows.Shared;

namespace Melnoro.View.Dialogs
{
    public partial class ChangeIntValueDialog
    {
        public ChangeIntValueDialog()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var sen = sender as TextBox;
            if (sen == null)
                return;

            // Any character outside 0-9, a minus sign included, resets all of the text: "12a"
            // becomes "0". The reset raises this event again, but "0" matches nothing, so it stops
            // there.
            if (Regex.IsMatch(sen.Text, "[^0-9]"))
                sen.Text = "0";
        }

        private void upDownValue_Loaded(object sender, RoutedEventArgs e)
        {
            var upDown = sender as UpDown;
            if(upDown != null)
                upDown.SelectAll();
        }
    }
}
