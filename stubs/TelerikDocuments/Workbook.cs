// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.Model): the workbook and its sheets.
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public enum SheetType
    {
        Worksheet
    }

    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
            Sheets = new SheetCollection(Worksheets);
        }

        public WorksheetCollection Worksheets { get; private set; }

        public SheetCollection Sheets { get; private set; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _items = new List<Worksheet>();

        internal WorksheetCollection(Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>Adds a sheet named "SheetN", N one past the sheets there are.</summary>
        public Worksheet Add()
        {
            var sheet = new Worksheet(_workbook, "Sheet" + (_items.Count + 1));
            _items.Add(sheet);
            return sheet;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public Worksheet this[int index]
        {
            get { return _items[index]; }
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SheetCollection : IEnumerable<Worksheet>
    {
        private readonly WorksheetCollection _worksheets;

        internal SheetCollection(WorksheetCollection worksheets)
        {
            _worksheets = worksheets;
        }

        public Worksheet Add(SheetType type)
        {
            return _worksheets.Add();
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
