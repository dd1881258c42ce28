/*
 * Code-behind for a dialog that shows two Syncfusion grids side by side and keeps their selections
 * in step. Selecting a row in either grid copies that row index to the other grid, as long as the
 * other grid has enough items. The two handlers can trigger each other, but an equality check ends
 * the exchange once both grids hold the same index. A wheel handler scrolls the enclosing scroll
 * viewer directly. A static helper compares two object lists as sets.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.View.Dialogs
{
    public partial class AddressingComparisonView
    {
        private const int InitWindowHeight = 600;
        private int _srcSelectedIndex;
        private int _toSelectedIndex;

        public AddressingComparisonView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Compares the lists as sets, so order and duplicates are ignored: {a, a, b} equals {b,
        /// a}. Two null or empty lists count as equal, and exactly one empty list counts as
        /// unequal.
        /// </summary>
        private static bool Equals(IList<object> first, IList<object> second)
        {
            if (first.IsNullOrEmpty() && second.IsNullOrEmpty())
                return true;
            if (first.IsNullOrEmpty() || second.IsNullOrEmpty())
                return false;
            var except1 = first.Except(second);
            var except2 = second.Except(first);
            return !except2.Any() && !except1.Any();
        }

        #region Handlers

        private void SrcComparisonAddressingGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            _srcSelectedIndex = SrcComparisonAddressingGrid.SelectedIndex;
            // Setting the other grid's index raises its handler, which sees equal indexes and
            // stops, so there is no endless back-and-forth.
            if (_srcSelectedIndex != ToComparisonAddressingGrid.SelectedIndex)
            {
                var collection =
                    ToComparisonAddressingGrid.ItemsSource as IEnumerable<object>;
                // The count must exceed the index: index 5 is mirrored only if the other grid has
                // at least 6 items. A negative index always passes this check.
                if (collection != null && !collection.IsNullOrEmpty() &&
                    collection.Count() > _srcSelectedIndex)
                {
                    ToComparisonAddressingGrid.SelectedIndex = _srcSelectedIndex;
                }
            }
        }

        private void ToComparisonAddressingGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            _toSelectedIndex = ToComparisonAddressingGrid.SelectedIndex;
            if (_toSelectedIndex != SrcComparisonAddressingGrid.SelectedIndex)
            {
                var collection =
                    SrcComparisonAddressingGrid.ItemsSource as IEnumerable<object>;
                if (collection != null && !collection.IsNullOrEmpty() &&
                    collection.Count() > _toSelectedIndex)
                {
                    SrcComparisonAddressingGrid.SelectedIndex = _toSelectedIndex;
                }
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up. Marking the event handled keeps inner controls from scrolling too.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        #endregion Handlers
    }
}
