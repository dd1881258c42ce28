// Stand-in for Syncfusion WPF (Syncfusion.Data): the sort comparer a grid uses for one property, and the
// records of a grid's collection view.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.Data
{
    public class SortComparer
    {
        public string PropertyName { get; set; }
        public IComparer<object> Comparer { get; set; }
    }

    public class SortComparers : ObservableCollection<SortComparer>
    {
    }

    public class RecordEntry
    {
        public RecordEntry(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }

    /// <summary>The rows of a grid, in the order of its source.</summary>
    public class CollectionViewAdv
    {
        private readonly System.Func<System.Collections.IEnumerable> _source;
        private int _initCount;

        public CollectionViewAdv(System.Func<System.Collections.IEnumerable> source)
        {
            _source = source;
        }

        public IReadOnlyList<RecordEntry> Records
        {
            get
            {
                var list = new List<RecordEntry>();
                var items = _source();
                if (items != null)
                    foreach (var item in items) list.Add(new RecordEntry(item));
                return list;
            }
        }

        public bool IsInDeferRefresh => _initCount > 0;

        public void BeginInit(bool deferRefresh)
        {
            _initCount++;
        }

        public void EndInit()
        {
            if (_initCount > 0) _initCount--;
        }
    }
}

namespace Syncfusion.Data
{
    /// <summary>A comparer told the direction the grid sorts in.</summary>
    public interface ISortDirection
    {
        System.ComponentModel.ListSortDirection SortDirection { get; set; }
    }
}
