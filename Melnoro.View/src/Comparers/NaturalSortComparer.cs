using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using Syncfusion.Data;

namespace Melnoro.View.Comparers
{
    /// <summary>
    /// Natural order of the texts of grid rows: runs of digits compare as numbers, so "K2" comes before
    /// "K10". A text with no digits at all is "not converted"; with invertNotConverted such texts stay
    /// after the others whichever way the grid sorts.
    /// </summary>
    public abstract class NaturalSortComparer : IComparer<object>, ISortDirection
    {
        private readonly bool _invertNotConverted;

        protected NaturalSortComparer(bool invertNotConverted)
        {
            _invertNotConverted = invertNotConverted;
        }

        public ListSortDirection SortDirection { get; set; }

        /// <summary>The text of the row that is compared, or null when the row is of another kind.</summary>
        protected abstract string GetText(object row);

        public int Compare(object x, object y)
        {
            var a = GetText(x) ?? string.Empty;
            var b = GetText(y) ?? string.Empty;
            var aConverted = HasDigits(a);
            var bConverted = HasDigits(b);
            if (aConverted != bConverted)
            {
                // Converted texts come first in ascending order; inverted for descending so the
                // not converted ones stay at the end.
                var result = aConverted ? -1 : 1;
                return _invertNotConverted && SortDirection == ListSortDirection.Descending ? -result : result;
            }
            return CompareNatural(a, b);
        }

        private static bool HasDigits(string text)
        {
            foreach (var c in text)
                if (char.IsDigit(c)) return true;
            return false;
        }

        /// <summary>Compares chunk by chunk: digit runs by value, other runs as text ignoring case.</summary>
        public static int CompareNatural(string a, string b)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    var si = i; while (i < a.Length && char.IsDigit(a[i])) i++;
                    var sj = j; while (j < b.Length && char.IsDigit(b[j])) j++;
                    var na = BigInteger.Parse(a.Substring(si, i - si));
                    var nb = BigInteger.Parse(b.Substring(sj, j - sj));
                    var c = na.CompareTo(nb);
                    if (c != 0) return c;
                }
                else
                {
                    var si = i; while (i < a.Length && !char.IsDigit(a[i])) i++;
                    var sj = j; while (j < b.Length && !char.IsDigit(b[j])) j++;
                    var c = string.Compare(a.Substring(si, i - si), b.Substring(sj, j - sj), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return c;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
