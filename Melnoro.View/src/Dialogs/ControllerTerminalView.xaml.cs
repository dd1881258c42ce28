/*
 * Code-behind for a terminal-style view: it scrolls any text box wired to the change handler to
 * its end, and gives TerminalLine keyboard focus once loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ControllerTerminalView.xaml
    /// </summary>
    public partial class ControllerTerminalView : UserControl
    {
        public ControllerTerminalView()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = sender as TextBox;
            if (text == null) return;

            // Keeps the newest appended text in view as output grows.
            text.ScrollToEnd();
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TerminalLine.Focus();
        }
    }
}
