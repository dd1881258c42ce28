// Stand-in for Syncfusion WPF (SfDataGrid): the grid keeps its columns, source, selection (rows and
// cells), sort and group descriptions and raises the events the tree handles; it is not drawn here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionMode
    {
        None,
        Single,
        Multiple,
        Extended
    }

    public enum GridSelectionUnit
    {
        Row,
        Cell,
        Any
    }

    public class GridColumn : DependencyObject
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public double Width { get; set; } = double.NaN;
        public bool IsHidden { get; set; }
        public bool IsReadOnly { get; set; }
        public bool AllowEditing { get; set; } = true;
        public bool AllowFiltering { get; set; } = true;
        public bool AllowSorting { get; set; } = true;
        public bool AllowGrouping { get; set; } = true;
        public bool ShowHeaderToolTip { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate HeaderToolTipTemplate { get; set; }
        public BindingBase ValueBinding { get; set; }
        public HorizontalAlignment HorizontalHeaderContentAlignment { get; set; }
    }

    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }
    }

    public class Columns : ObservableCollection<GridColumn>
    {
        /// <summary>The column with this mapping name, or null.</summary>
        public GridColumn this[string mappingName]
        {
            get { return this.FirstOrDefault(c => c.MappingName == mappingName); }
        }
    }

    public class StackedColumn
    {
        public string HeaderText { get; set; }
        /// <summary>Mapping names of the columns under this header, comma separated.</summary>
        public string ChildColumns { get; set; }
    }

    public class StackedColumns : ObservableCollection<StackedColumn>
    {
    }

    public class StackedHeaderRow : DependencyObject
    {
        public string Name { get; set; }
        public StackedColumns StackedColumns { get; } = new StackedColumns();
    }

    public class StackedHeaderRows : ObservableCollection<StackedHeaderRow>
    {
    }

    public class GroupColumnDescription
    {
        public string ColumnName { get; set; }
    }

    public class GroupColumnDescriptions : ObservableCollection<GroupColumnDescription>
    {
    }

    public class SortColumnDescriptions : ObservableCollection<SortDescription>
    {
    }

    public class GridCellInfo
    {
        public GridCellInfo(GridColumn column, object rowData)
        {
            Column = column;
            RowData = rowData;
        }

        public GridColumn Column { get; }
        public object RowData { get; }
    }

    public class GridRowInfo
    {
        public GridRowInfo(int rowIndex, object rowData)
        {
            RowIndex = rowIndex;
            RowData = rowData;
        }

        public int RowIndex { get; }
        public object RowData { get; }
    }

    public class CurrentCellManager
    {
        private readonly SfGridBase _grid;

        internal CurrentCellManager(SfGridBase grid)
        {
            _grid = grid;
        }

        public bool IsEditing { get; internal set; }

        /// <summary>Ends the edit of the current cell; the bindings of the cell have written their values.</summary>
        public bool EndEdit(bool canCommit = true)
        {
            var wasEditing = IsEditing;
            IsEditing = false;
            return wasEditing;
        }
    }

    public class GridSelectionController
    {
        internal GridSelectionController(SfGridBase grid)
        {
            CurrentCellManager = new CurrentCellManager(grid);
        }

        public CurrentCellManager CurrentCellManager { get; }
    }

    public class SfGridBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(SfGridBase), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(SfGridBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SfGridBase),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object CurrentItem { get; protected set; }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Single;
        public GridSelectionUnit SelectionUnit { get; set; } = GridSelectionUnit.Row;
        public bool AllowEditing { get; set; }
        public bool AllowFiltering { get; set; }
        public bool AllowSorting { get; set; } = true;
        public bool AllowGrouping { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;

        internal IList<object> Rows()
        {
            return (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        }

        /// <summary>The index of the row that shows this item, or -1.</summary>
        public int ResolveToRowIndex(object rowData)
        {
            return Rows().IndexOf(rowData);
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (SfGridBase)d;
            var rows = grid.Rows();
            var index = (int)e.NewValue;
            grid.SelectedItem = index >= 0 && index < rows.Count ? rows[index] : null;
            grid.CurrentItem = grid.SelectedItem;
        }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class SfDataGrid : SfGridBase
    {
        private readonly List<GridCellInfo> _selectedCells = new List<GridCellInfo>();

        public SfDataGrid()
        {
            SelectionController = new GridSelectionController(this);
            View = new CollectionViewAdv(() => ItemsSource as IEnumerable);
        }

        public Columns Columns { get; } = new Columns();
        public SortComparers SortComparers { get; } = new SortComparers();
        public StackedHeaderRows StackedHeaderRows { get; } = new StackedHeaderRows();
        public GroupColumnDescriptions GroupColumnDescriptions { get; } = new GroupColumnDescriptions();
        public SortColumnDescriptions SortColumnDescriptions { get; } = new SortColumnDescriptions();
        public GridSelectionController SelectionController { get; }
        public CollectionViewAdv View { get; }
        public bool IsGroupDropAreaExpanded { get; set; }
        public ContextMenu HeaderContextMenu { get; set; }

        public event GridSelectionChangedEventHandler SelectionChanged;
        public event EventHandler<GridCopyPasteEventArgs> GridCopyContent;
        public event EventHandler<GridCopyPasteEventArgs> GridPasteContent;
        public event EventHandler<GridCopyPasteCellEventArgs> CopyGridCellContent;
        public event EventHandler<GridCopyPasteCellEventArgs> PasteGridCellContent;
        public event EventHandler<CurrentCellBeginEditEventArgs> CurrentCellBeginEdit;
        public event EventHandler<GridContextMenuEventArgs> GridContextMenuOpening;
        public event EventHandler<GridFilterEventArgs> FilterChanged;
        public event EventHandler<GridFilterEventArgs> FilterChanging;
        public event EventHandler<GridFilterItemsPopulatedEventArgs> FilterItemsPopulated;
        public event EventHandler<GridFilterItemsPopulatingEventArgs> FilterItemsPopulating;
        public event EventHandler<GroupChangedEventArgs> GroupCollapsed;
        public event EventHandler<GroupChangingEventArgs> GroupCollapsing;
        public event EventHandler<GroupChangedEventArgs> GroupExpanded;
        public event EventHandler<GroupChangingEventArgs> GroupExpanding;
        public event EventHandler<GridSortColumnsChangedEventArgs> SortColumnsChanged;
        public event EventHandler<GridSortColumnsChangingEventArgs> SortColumnsChanging;

        /// <summary>The selected cells, row by row.</summary>
        public List<GridCellInfo> GetSelectedCells()
        {
            return _selectedCells.ToList();
        }

        /// <summary>Selects the rectangle of cells from the start row and column to the end row and column.</summary>
        public void SelectCells(object startRowData, GridColumn startColumn, object endRowData, GridColumn endColumn)
        {
            var rows = Rows();
            int r1 = rows.IndexOf(startRowData), r2 = rows.IndexOf(endRowData);
            int c1 = Columns.IndexOf(startColumn), c2 = Columns.IndexOf(endColumn);
            if (r1 < 0 || r2 < 0 || c1 < 0 || c2 < 0) return;
            var added = new List<object>();
            for (var r = Math.Min(r1, r2); r <= Math.Max(r1, r2); r++)
                for (var c = Math.Min(c1, c2); c <= Math.Max(c1, c2); c++)
                {
                    var cell = new GridCellInfo(Columns[c], rows[r]);
                    _selectedCells.Add(cell);
                    added.Add(cell);
                }
            CurrentItem = rows[r1];
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(added, new List<object>()));
        }

        public void ClearSelections(bool exceptCurrentRow)
        {
            var removed = _selectedCells.Cast<object>().ToList();
            _selectedCells.Clear();
            SelectedItems.Clear();
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(new List<object>(), removed));
        }

        /// <summary>Drops every filter, sort and group description.</summary>
        public void ClearFilters()
        {
            var args = new GridFilterEventArgs(null);
            FilterChanging?.Invoke(this, args);
            FilterChanged?.Invoke(this, args);
        }
    }

    public class GridCopyPasteEventArgs : EventArgs
    {
        public GridCopyPasteEventArgs(object originalSender)
        {
            OriginalSender = originalSender;
        }

        public object OriginalSender { get; }
        public bool Handled { get; set; }
    }

    public class GridCopyPasteCellEventArgs : CancelEventArgs
    {
        public GridCopyPasteCellEventArgs(GridColumn column, object rowData, object clipBoardValue)
        {
            Column = column;
            RowData = rowData;
            ClipBoardValue = clipBoardValue;
        }

        public GridColumn Column { get; }
        public object RowData { get; }
        public object ClipBoardValue { get; set; }
        public bool Handled { get; set; }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class CurrentCellBeginEditEventArgs : CancelEventArgs
    {
        public CurrentCellBeginEditEventArgs(RowColumnIndex rowColumnIndex, GridColumn column)
        {
            RowColumnIndex = rowColumnIndex;
            Column = column;
        }

        public RowColumnIndex RowColumnIndex { get; }
        public GridColumn Column { get; }
    }

    public class GridContextMenuEventArgs : EventArgs
    {
        public GridContextMenuEventArgs(ContextMenu contextMenu, object rowData)
        {
            ContextMenu = contextMenu;
            RowData = rowData;
        }

        public ContextMenu ContextMenu { get; }
        public object RowData { get; }
        public bool Handled { get; set; }
    }

    public class GridFilterEventArgs : EventArgs
    {
        public GridFilterEventArgs(GridColumn column)
        {
            Column = column;
        }

        public GridColumn Column { get; }
        public bool Handled { get; set; }
    }

    public class GridFilterItemsPopulatedEventArgs : GridFilterEventArgs
    {
        public GridFilterItemsPopulatedEventArgs(GridColumn column) : base(column)
        {
        }
    }

    public class GridFilterItemsPopulatingEventArgs : GridFilterEventArgs
    {
        public GridFilterItemsPopulatingEventArgs(GridColumn column) : base(column)
        {
        }
    }

    public class GroupChangedEventArgs : EventArgs
    {
        public GroupChangedEventArgs(object group)
        {
            Group = group;
        }

        public object Group { get; }
    }

    public class GroupChangingEventArgs : CancelEventArgs
    {
        public GroupChangingEventArgs(object group)
        {
            Group = group;
        }

        public object Group { get; }
    }

    public class GridSortColumnsChangedEventArgs : EventArgs
    {
        public GridSortColumnsChangedEventArgs(IList<SortDescription> addedColumns, IList<SortDescription> removedColumns)
        {
            AddedColumns = addedColumns;
            RemovedColumns = removedColumns;
        }

        public IList<SortDescription> AddedColumns { get; }
        public IList<SortDescription> RemovedColumns { get; }
    }

    public class GridSortColumnsChangingEventArgs : CancelEventArgs
    {
        public GridSortColumnsChangingEventArgs(IList<SortDescription> addedColumns, IList<SortDescription> removedColumns)
        {
            AddedColumns = addedColumns;
            RemovedColumns = removedColumns;
        }

        public IList<SortDescription> AddedColumns { get; }
        public IList<SortDescription> RemovedColumns { get; }
    }
}

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            IsEmpty = false;
        }

        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public bool IsEmpty { get; private set; }

        public static RowColumnIndex Empty => new RowColumnIndex { IsEmpty = true };
    }
}

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    /// <summary>The panel of the grid's cells (a WPF Panel, so the mouse can be read against it); maps points of the grid to row and column indexes, from the grid's row and column sizes.</summary>
    public class VisualContainer : System.Windows.Controls.Panel
    {
        private readonly SfDataGrid _grid;

        internal VisualContainer(SfDataGrid grid)
        {
            _grid = grid;
        }

        public double RowHeight { get; set; } = 24;
        public double HeaderHeight { get; set; } = 24;

        /// <summary>The row (header is 0) and column under the point, or RowColumnIndex.Empty outside the grid.</summary>
        public RowColumnIndex PointToCellRowColumnIndex(Point point, bool allowOutSideLines)
        {
            if (point.X < 0 || point.Y < 0) return RowColumnIndex.Empty;
            var row = point.Y < HeaderHeight ? 0 : 1 + (int)((point.Y - HeaderHeight) / RowHeight);
            var x = 0d;
            var column = -1;
            var visible = _grid.Columns.Where(c => !c.IsHidden).ToList();
            for (var i = 0; i < visible.Count; i++)
            {
                var width = double.IsNaN(visible[i].Width) ? 100 : visible[i].Width;
                if (point.X < x + width)
                {
                    column = _grid.Columns.IndexOf(visible[i]);
                    break;
                }
                x += width;
            }
            if (column < 0 || (!allowOutSideLines && row > _grid.Rows().Count)) return RowColumnIndex.Empty;
            return new RowColumnIndex(row, column);
        }
    }

    public static class GridHelper
    {
        public static VisualContainer GetVisualContainer(this SfDataGrid grid)
        {
            return new VisualContainer(grid);
        }
    }
}
