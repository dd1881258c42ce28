/*
 * Code-behind for a parameter grid with grouping, filtering and sorting events wired. The
 * constructor prepares InputDataGrid and its selection handler, drags are cancelled, and the
 * group, filter and sort handlers all have empty bodies.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Syncfusion.UI.Xaml.Grid;
using Melnoro.ViewModel;

#endregion

namespace Melnoro.View.Controls.InOutPut.PU.UspdInput
{
    /// <summary>
    /// PUE常规参数输入视图
    /// </summary>
    public partial class UspdInputTsCtsView
    {
        public UspdInputTsCtsView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel aborts the drag at its first continue query, so no row reaches a drop target.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        /// <summary>
        /// The group handlers leave their arguments untouched, so the grid expands and collapses
        /// groups with its default behaviour.
        /// </summary>
        private void InputDataGrid_OnGroupExpanding(object sender, GroupChangingEventArgs e)
        {
        }

        private void InputDataGrid_OnGroupExpanded(object sender, GroupChangedEventArgs e)
        {
        }

        private void InputDataGrid_GroupCollapsed(object sender, GroupChangedEventArgs e)
        {
        }

        private void InputDataGrid_OnGroupCollapsing(object sender, GroupChangingEventArgs e)
        {
        }

        /// <summary>
        /// The filter handlers likewise return GridFilterEventArgs as received, so filtering
        /// applies unchanged.
        /// </summary>
        private void InputDataGrid_OnFilterChanged(object sender, GridFilterEventArgs e)
        {
        }

        private void InputDataGrid_OnFilterChanging(object sender, GridFilterEventArgs e)
        {
        }

        /// <summary>
        /// The sort handlers change nothing, so sort column changes take effect as the grid makes
        /// them.
        /// </summary>
        private void InputDataGrid_OnSortColumnsChanged(object sender, GridSortColumnsChangedEventArgs e)
        {
        }

        private void InputDataGrid_OnSortColumnsChanging(object sender, GridSortColumnsChangingEventArgs e)
        {
        }

        /// <summary>
        /// The populating and populated handlers return at once, leaving the filter item list that
        /// the grid builds.
        /// </summary>
        private void InputDataGrid_OnFilterItemsPopulated(object sender, GridFilterItemsPopulatedEventArgs e)
        {
        }

        private void InputDataGrid_OnFilterItemsPopulating(object sender, GridFilterItemsPopulatingEventArgs e)
        {
        }
    }
}
