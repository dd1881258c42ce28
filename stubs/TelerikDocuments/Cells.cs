// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.Model): cell indexes, ranges and
// selections; a selection sets values and formats on every cell of its ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public struct CellIndex : IEquatable<CellIndex>
    {
        public CellIndex(int rowIndex, int columnIndex)
            : this()
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; private set; }

        public int ColumnIndex { get; private set; }

        public bool Equals(CellIndex other)
        {
            return RowIndex == other.RowIndex && ColumnIndex == other.ColumnIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is CellIndex && Equals((CellIndex)obj);
        }

        public override int GetHashCode()
        {
            return RowIndex * 16411 + ColumnIndex;
        }
    }

    public class CellRange
    {
        public CellRange(int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex)
            : this(new CellIndex(fromRowIndex, fromColumnIndex), new CellIndex(toRowIndex, toColumnIndex))
        {
        }

        public CellRange(CellIndex fromIndex, CellIndex toIndex)
        {
            FromIndex = new CellIndex(Math.Min(fromIndex.RowIndex, toIndex.RowIndex), Math.Min(fromIndex.ColumnIndex, toIndex.ColumnIndex));
            ToIndex = new CellIndex(Math.Max(fromIndex.RowIndex, toIndex.RowIndex), Math.Max(fromIndex.ColumnIndex, toIndex.ColumnIndex));
        }

        public CellIndex FromIndex { get; private set; }

        public CellIndex ToIndex { get; private set; }

        public int RowCount
        {
            get { return ToIndex.RowIndex - FromIndex.RowIndex + 1; }
        }

        public int ColumnCount
        {
            get { return ToIndex.ColumnIndex - FromIndex.ColumnIndex + 1; }
        }

        internal IEnumerable<CellIndex> Indexes
        {
            get
            {
                for (var r = FromIndex.RowIndex; r <= ToIndex.RowIndex; r++)
                    for (var c = FromIndex.ColumnIndex; c <= ToIndex.ColumnIndex; c++)
                        yield return new CellIndex(r, c);
            }
        }
    }

    public class Cells
    {
        private readonly Worksheet _worksheet;

        internal Cells(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public CellSelection this[int rowIndex, int columnIndex]
        {
            get { return this[new CellRange(rowIndex, columnIndex, rowIndex, columnIndex)]; }
        }

        public CellSelection this[int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex]
        {
            get { return this[new CellRange(fromRowIndex, fromColumnIndex, toRowIndex, toColumnIndex)]; }
        }

        public CellSelection this[CellIndex fromIndex, CellIndex toIndex]
        {
            get { return this[new CellRange(fromIndex, toIndex)]; }
        }

        public CellSelection this[CellRange range]
        {
            get { return new CellSelection(_worksheet, new[] { range }); }
        }

        public CellSelection this[IEnumerable<CellRange> ranges]
        {
            get { return new CellSelection(_worksheet, ranges.ToArray()); }
        }
    }

    public class RowSelection
    {
        internal RowSelection(Worksheet worksheet, IEnumerable<CellRange> ranges)
        {
            Worksheet = worksheet;
            CellRanges = ranges.ToArray();
        }

        public Worksheet Worksheet { get; private set; }

        public IEnumerable<CellRange> CellRanges { get; private set; }
    }

    public class CellSelection
    {
        private readonly Worksheet _worksheet;
        private readonly CellRange[] _ranges;

        internal CellSelection(Worksheet worksheet, CellRange[] ranges)
        {
            _worksheet = worksheet;
            _ranges = ranges;
        }

        public Worksheet Worksheet
        {
            get { return _worksheet; }
        }

        public IEnumerable<CellRange> CellRanges
        {
            get { return _ranges; }
        }

        private void ForEach(Action<Cell> action)
        {
            foreach (var index in _ranges.SelectMany(r => r.Indexes))
                action(_worksheet.GetOrAdd(index.RowIndex, index.ColumnIndex));
        }

        /// <summary>
        /// Takes the text as typed into a cell: "=..." is a formula, a number is stored as a number,
        /// anything else as text.
        /// </summary>
        public void SetValue(string value)
        {
            double number;
            if (value != null && value.StartsWith("=") && value.Length > 1)
                ForEach(c => { c.Formula = value.Substring(1); c.Value = FormulaLiteral(value.Substring(1)); });
            else if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                ForEach(c => { c.Formula = null; c.Value = number; });
            else
                ForEach(c => { c.Formula = null; c.Value = value; });
        }

        public void SetValue(double value)
        {
            ForEach(c => { c.Formula = null; c.Value = value; });
        }

        public void SetValue(DateTime value)
        {
            ForEach(c => { c.Formula = null; c.Value = value; });
        }

        public void SetValue(bool value)
        {
            ForEach(c => { c.Formula = null; c.Value = value; });
        }

        public void SetIsBold(bool value)
        {
            ForEach(c => c.IsBold = value);
        }

        public void SetFontSize(double value)
        {
            ForEach(c => c.FontSize = value);
        }

        public void SetFormat(CellValueFormat format)
        {
            ForEach(c => c.Format = format == null ? null : format.FormatString);
        }

        public void SetForeColor(ThemableColor color)
        {
            ForEach(c => c.ForeColor = color);
        }

        public void SetFill(IFill fill)
        {
            ForEach(c => c.Fill = fill);
        }

        public void SetHorizontalAlignment(RadHorizontalAlignment alignment)
        {
            ForEach(c => c.HorizontalAlignment = alignment);
        }

        /// <summary>
        /// Left, top, right and bottom go to the outer edges of each range, inside horizontal and
        /// vertical to the lines between its cells.
        /// </summary>
        public void SetBorders(CellBorders borders)
        {
            foreach (var range in _ranges)
            {
                foreach (var index in range.Indexes)
                {
                    var cell = _worksheet.GetOrAdd(index.RowIndex, index.ColumnIndex);
                    cell.Borders = new CellBorders(
                        index.ColumnIndex == range.FromIndex.ColumnIndex ? borders.Left : borders.InsideVertical,
                        index.RowIndex == range.FromIndex.RowIndex ? borders.Top : borders.InsideHorizontal,
                        index.ColumnIndex == range.ToIndex.ColumnIndex ? borders.Right : borders.InsideVertical,
                        index.RowIndex == range.ToIndex.RowIndex ? borders.Bottom : borders.InsideHorizontal,
                        borders.InsideHorizontal,
                        borders.InsideVertical,
                        borders.DiagonalUp,
                        borders.DiagonalDown);
                }
            }
        }

        /// <summary>The borders of the selection's first cell.</summary>
        public CellBorders GetBorders()
        {
            var first = _ranges.First().FromIndex;
            var cell = _worksheet.Find(first.RowIndex, first.ColumnIndex);
            var none = new CellBorder(CellBorderStyle.None, null);
            var b = cell == null ? null : cell.Borders;
            return b == null ? new CellBorders(none, none, none, none, none, none, none, none)
                : new CellBorders(b.Left, b.Top, b.Right, b.Bottom, b.InsideHorizontal, b.InsideVertical, b.DiagonalUp, b.DiagonalDown);
        }

        public void Merge()
        {
            foreach (var range in _ranges)
            {
                _worksheet.MergedRanges.RemoveAll(m => Overlaps(m, range));
                _worksheet.MergedRanges.Add(range);
            }
        }

        private static bool Overlaps(CellRange a, CellRange b)
        {
            return a.FromIndex.RowIndex <= b.ToIndex.RowIndex && b.FromIndex.RowIndex <= a.ToIndex.RowIndex
                && a.FromIndex.ColumnIndex <= b.ToIndex.ColumnIndex && b.FromIndex.ColumnIndex <= a.ToIndex.ColumnIndex;
        }

        /// <summary>The text of a formula that is one string literal ("abc", quotes doubled inside); else null.</summary>
        private static object FormulaLiteral(string formula)
        {
            if (formula.Length < 2 || formula[0] != '"' || formula[formula.Length - 1] != '"')
                return null;
            var inner = formula.Substring(1, formula.Length - 2);
            if (inner.Replace("\"\"", string.Empty).Contains("\""))
                return null;
            return inner.Replace("\"\"", "\"");
        }
    }
}
