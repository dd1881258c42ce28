/*
 * Code-behind for the diagnostics page; its menu-click handler closes the RadSplitButton that
 * contains the clicked menu.
 */
namespace Melnoro.View.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    using Grid;

    using Telerik.Windows;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для DiagnosticsView.xaml
    /// </summary>
    public partial class DiagnosticsView
    {


        public DiagnosticsView()
        {
            InitializeComponent();
        }

        private void RadMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            if (sender is Control ctrl)
            {
                // ParentOfType walks up from the menu to the enclosing split button; if none is
                // found, the click is left as it is.
                var splitButton = (sender as Control).ParentOfType<RadSplitButton>();
                if (splitButton == null)
                    return;

                splitButton.IsOpen = false;
            }
        }
    }
}
