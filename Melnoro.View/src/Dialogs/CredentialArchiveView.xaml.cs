/*
 * Code-behind for a credential archive dialog. Its scroll viewer handles the mouse wheel and
 * Ctrl+arrow keys itself. A command, created on first use, resets one Syncfusion data grid's
 * filters, grouping and sorting.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using GalaSoft.MvvmLight.Command;

namespace Melnoro.View.Dialogs
{
    public partial class CredentialArchiveView
    {
        /// <summary>
        /// Holds the command once it has been created, so every binding gets the same instance.
        /// </summary>
        private ICommand _clearDGFiltersCommand;

        public CredentialArchiveView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            if (scrollViewer == null)
                return;
            // With Ctrl held, the wheel scrolls horizontally; otherwise it scrolls vertically.
            // Subtracting Delta means a wheel turn away from the user moves up or left.
            if (Keyboard.Modifiers == ModifierKeys.Control)
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            else
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void ScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+arrow is acted on here. The event is never marked handled, so the key
            // still reaches the focused element.
            if (Keyboard.Modifiers == ModifierKeys.Control
                && (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right))
            {
                var scrollViewer = (ScrollViewer)sender;
                if (scrollViewer == null)
                    return;
                switch (e.Key)
                {
                    case Key.Up:
                        // Each Ctrl+arrow press moves the view by a fixed 32 units in that
                        // direction.
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 32);
                        break;
                    case Key.Down:
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 32);
                        break;
                    case Key.Left:
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 32);
                        break;
                    case Key.Right:
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 32);
                        break;
                    default:
                        break;
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// A null grid is ignored. Otherwise filters, group columns and sort columns are cleared,
        /// and the group drop area is collapsed.
        /// </summary>
        private void ClearDGFilters(SfDataGrid dataGrid)
        {
            if (dataGrid == null)
                return;

            dataGrid.ClearFilters();
            dataGrid.GroupColumnDescriptions.Clear();
            dataGrid.IsGroupDropAreaExpanded = false;
            dataGrid.SortColumnDescriptions.Clear();
        }

        public ICommand ClearDGFiltersCommand
        {
            get
            {
                // The parameter must be an SfDataGrid, which is passed straight to ClearDGFilters.
                return _clearDGFiltersCommand ??
                       (_clearDGFiltersCommand =
                           new RelayCommand<SfDataGrid>(ClearDGFilters));
            }
        }
    }
}
