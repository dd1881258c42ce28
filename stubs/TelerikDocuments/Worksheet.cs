// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.Model): a worksheet keeps its cells,
// merged ranges, column widths and protection.
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Spreadsheet.Model.Protection;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Worksheet
    {
        private string _protectionPassword;

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            CellData = new Dictionary<CellIndex, Cell>();
            MergedRanges = new List<CellRange>();
            ColumnWidths = new Dictionary<int, ColumnWidth>();
            AutoFitColumns = new HashSet<int>();
            Cells = new Cells(this);
            Columns = new ColumnCollection(this);
            Rows = new RowCollection(this);
        }

        public Workbook Workbook { get; private set; }

        public string Name { get; set; }

        public Cells Cells { get; private set; }

        public ColumnCollection Columns { get; private set; }

        public RowCollection Rows { get; private set; }

        internal Dictionary<CellIndex, Cell> CellData { get; private set; }

        internal List<CellRange> MergedRanges { get; private set; }

        internal Dictionary<int, ColumnWidth> ColumnWidths { get; private set; }

        internal HashSet<int> AutoFitColumns { get; private set; }

        /// <summary>The width of every column that has none of its own; null keeps the format's default.</summary>
        public ColumnWidth DefaultColumnWidth { get; set; }

        /// <summary>The range from the first to the last row and column that hold a value or a format; (0,0) when none.</summary>
        public CellRange UsedCellRange
        {
            get
            {
                if (CellData.Count == 0)
                    return new CellRange(0, 0, 0, 0);
                return new CellRange(CellData.Keys.Min(i => i.RowIndex), CellData.Keys.Min(i => i.ColumnIndex),
                    CellData.Keys.Max(i => i.RowIndex), CellData.Keys.Max(i => i.ColumnIndex));
            }
        }

        public bool IsProtected
        {
            get { return _protectionPassword != null; }
        }

        public void Protect(string password, WorksheetProtectionOptions options)
        {
            _protectionPassword = password ?? string.Empty;
        }

        /// <summary>Lifts the protection only with the password it was set with.</summary>
        public bool Unprotect(string password)
        {
            if (_protectionPassword == null)
                return true;
            if (_protectionPassword != (password ?? string.Empty))
                return false;
            _protectionPassword = null;
            return true;
        }

        internal Cell GetOrAdd(int row, int column)
        {
            var index = new CellIndex(row, column);
            Cell cell;
            if (!CellData.TryGetValue(index, out cell))
            {
                cell = new Cell();
                CellData.Add(index, cell);
            }
            return cell;
        }

        internal Cell Find(int row, int column)
        {
            Cell cell;
            CellData.TryGetValue(new CellIndex(row, column), out cell);
            return cell;
        }
    }

    /// <summary>What one cell holds: a value (string, double, DateTime, bool), a formula, and its format.</summary>
    internal class Cell
    {
        public object Value;
        public string Formula;
        public bool IsBold;
        public double? FontSize;
        public string Format;
        public ThemableColor ForeColor;
        public IFill Fill;
        public RadHorizontalAlignment? HorizontalAlignment;
        public CellBorders Borders;

        public bool HasValue
        {
            get { return Value != null || Formula != null; }
        }
    }

    public class ColumnCollection
    {
        private readonly Worksheet _worksheet;

        internal ColumnCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public ColumnSelection this[int index]
        {
            get { return new ColumnSelection(_worksheet, index); }
        }
    }

    public class ColumnSelection
    {
        private readonly Worksheet _worksheet;
        private readonly int _index;

        internal ColumnSelection(Worksheet worksheet, int index)
        {
            _worksheet = worksheet;
            _index = index;
        }

        public void SetWidth(ColumnWidth width)
        {
            _worksheet.ColumnWidths[_index] = width;
            _worksheet.AutoFitColumns.Remove(_index);
        }

        /// <summary>Marks the column to be sized to its content when the workbook is written.</summary>
        public void AutoFitWidth()
        {
            _worksheet.ColumnWidths.Remove(_index);
            _worksheet.AutoFitColumns.Add(_index);
        }
    }

    public class RowCollection
    {
        private readonly Worksheet _worksheet;

        internal RowCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>The number of rows up to the last used one.</summary>
        public int Count
        {
            get { return _worksheet.CellData.Count == 0 ? 0 : _worksheet.UsedCellRange.ToIndex.RowIndex + 1; }
        }
    }

    /// <summary>Width in pixels; isCustom marks a width the user set.</summary>
    public class ColumnWidth
    {
        public ColumnWidth(double value, bool isCustom)
        {
            Value = value;
            IsCustom = isCustom;
        }

        public double Value { get; private set; }

        public bool IsCustom { get; private set; }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.Model.Protection
{
    public class WorksheetProtectionOptions
    {
        public static readonly WorksheetProtectionOptions Default = new WorksheetProtectionOptions();
    }
}
