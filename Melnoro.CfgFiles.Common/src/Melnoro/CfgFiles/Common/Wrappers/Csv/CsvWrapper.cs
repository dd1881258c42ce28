using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Melnoro.CfgFiles.Common.Wrappers.Csv
{
    public class CsvWrapper
    {
        private readonly char _separator;
        /// <summary>
        /// Keyed first by header text, then by row number; a column exists here only once it holds
        /// at least one cell.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, string>> _cells;

        public CsvWrapper(char separator = ';')
        {
            _separator = separator;
            _cells = new Dictionary<string, Dictionary<int, string>>();
        }

        public void Clear()
        {
            _cells.Clear();
        }

        /// <summary>
        /// Returns the highest row number in any column, not the number of data rows; a header plus
        /// three data rows gives 4.
        /// </summary>
        public int CountRows()
        {
            if (_cells.Any())
            {
                return _cells.Max(cells => cells.Value.Keys.Max());
            }

            return 0;
        }

        public int CountRows(string column)
        {
            var cols = GetColumn(column);
            return cols == null ? 0 : cols.Keys.Max();
        }

        public string[] HeaderColumns()
        {
            return _cells.Keys.ToArray();
        }

        public T GetCellValue<T>(string row, string column, T defaultValue = default(T))
        {
            int iRow;
            // The text is parsed with int.TryParse, so " 3" gives row 3, while "abc" returns the
            // default without looking at the column.
            if (!int.TryParse(row, out iRow))
            {
                return defaultValue;
            }

            return GetCellValue(iRow, column, defaultValue);
        }

        public string GetCellValue(string row, string column, string defaultValue = null)
        {
            int iRow;
            if (!int.TryParse(row, out iRow))
            {
                return defaultValue;
            }

            return GetCellValue(iRow, column, defaultValue);
        }

        /// <summary>
        /// Empty or whitespace cells yield the default; enum columns hold a whole number or a
        /// member name, e.g. "2" becomes the enum member with value 2 (a missing cell gives the
        /// default's name). Other types use Convert.ChangeType with the current culture, so a
        /// value that cannot convert throws.
        /// </summary>
        public T GetCellValue<T>(int row, string column, T defaultValue = default(T), bool toUpperColumn = false)
        {
            // The default is passed as text, so for an enum a missing cell yields the default's
            // name, which is then parsed back below.
            var str = GetCellValue(row, column, defaultValue != null ? defaultValue.ToString() : null, toUpperColumn);
            if (String.IsNullOrWhiteSpace(str))
            {
                // The recursive call passes no uppercase flag, so the uppercased column is tried
                // only once.
                if (toUpperColumn)
                {
                    return GetCellValue(row, column.ToUpper(), defaultValue);
                }

                return defaultValue;
            }

            var type = typeof (T);
            if (type.IsEnum)
            {
                return (T) Enum.Parse(type, str);
            }

            return (T) Convert.ChangeType(str, typeof (T));
        }

        public string GetCellValue(int row, string column, string defaultValue = null, bool toUpperColumn = false)
        {
            var cols = GetColumn(column);

            // If the column is missing, or has no such row, the lookup is repeated once with the
            // column name in upper case.
            if (toUpperColumn)
            {
                if (cols == null || !cols.ContainsKey(row))
                {
                    return GetCellValue(row, column.ToUpper(), defaultValue);
                }

                return cols[row];
            }

            if (cols == null || !cols.ContainsKey(row))
            {
                return defaultValue;
            }

            return cols[row];
        }

        public void SetCellValue(int row, string column, string val)
        {
            // The first value for a new header creates its column; an existing row value is
            // overwritten.
            if (_cells.ContainsKey(column))
            {
                _cells[column][row] = val;
            }
            else
            {
                _cells[column] = new Dictionary<int, string> {{row, val}};
            }
        }

        public bool SaveFile(string filename, Predicate<int> filterLines)
        {
            var data = ToArray(filterLines);
            return ToFile(filename, data);
        }

        /// <summary>
        /// Returns false only when data is null, for example when ToArray found no column to write;
        /// a missing parent directory is created first.
        /// </summary>
        public static bool ToFile(string filename, byte[] data)
        {
            if (data == null)
            {
                return false;
            }

            var dir = Path.GetDirectoryName(filename);
            if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            File.WriteAllBytes(filename, data);
            return true;
        }

        /// <summary>
        /// The filter decides only which columns are written. A column is kept if any of its row
        /// numbers passes, and then all of its rows are written.
        /// </summary>
        public byte[] ToArray(Predicate<int> filterLines, bool maybeEmptyCsv = false)
        {
            var cols = new List<string>();
            var rows = new HashSet<int>();
            foreach (var cells in _cells)
            {
                if (cells.Value.Keys.Any(line => filterLines(line)))
                {
                    cols.Add(cells.Key);
                    foreach (var row in cells.Value.Keys)
                    {
                        // Row 1 is the header line, which takes the column names, so any cell
                        // stored at row 1 is not written.
                        if (row > 1)
                        {
                            rows.Add(row);
                        }
                    }
                }
            }

            if (!cols.Any() && !maybeEmptyCsv)
            {
                return null;
            }

            var lines = new Dictionary<int, string>();
            foreach (var c in cols)
            {
                FillLine(lines, 1, c);

                var remain = rows.ToList();
                foreach (var cell in _cells[c])
                {
                    if (cell.Key > 1)
                    {
                        remain.Remove(cell.Key);

                        var val = cell.Value;
                        // A value containing the separator is quoted so the reader does not split
                        // it; a value already starting or ending with a quote is left as is.
                        if (val.IndexOf(_separator) >= 0 && !val.StartsWith("\"") && !val.EndsWith("\""))
                        {
                            val = "\"" + val + "\"";
                        }

                        FillLine(lines, cell.Key, val);
                    }
                }

                // Rows used by other kept columns but missing here get an empty field, so this
                // column's position in the line is kept.
                foreach (var free in remain)
                {
                    FillLine(lines, free, String.Empty);
                }
            }

            // Lines are sorted by row number and each ends with "\n". Gaps in row numbers are not
            // written, so rows 2 and 5 reload as rows 2 and 3.
            var text = lines.OrderBy(pair => pair.Key).Select(pair => pair.Value).Aggregate(String.Empty, (s, s1) => s + s1 + "\n");
            return Encoding.GetEncoding(1251).GetBytes(text);
        }

        public bool LoadFile(string filename)
        {
            if (!File.Exists(filename))
            {
                Clear();
                return false;
            }

            var data = File.ReadAllBytes(filename);
            // The whole file is read into memory before parsing, and FromStream's result is
            // returned as is.
            return FromStream(new MemoryStream(data));
        }

        public bool FromStream(Stream stream)
        {
            Clear();

            var line = 0;
            using (var sr = new StreamReader(stream, Encoding.GetEncoding(1251)))
            {
                var row = sr.ReadLine();
                if (row != null)
                {
                    line++;

                    var col = 1;
                    // The header is split on every separator without quote handling, and its names
                    // are trimmed; data cells below are not trimmed.
                    var headerCols = row.Split(new[] {_separator}).ToDictionary(item => col++, item => item.Trim());

                    while ((row = sr.ReadLine()) != null)
                    {
                        line++;
                        var cells = Columns(row);

                        col = 1;
                        foreach (var cell in cells)
                        {
                            // Cells beyond the header count are dropped, and short lines simply
                            // leave the later columns without that row.
                            if (col <= headerCols.Keys.Max())
                            {
                                var header = headerCols[col++];
                                var cols = GetColumn(header);
                                if (cols == null)
                                {
                                    _cells[header] = cols = new Dictionary<int, string>();
                                }

                                cols[line] = cell;
                            }
                        }
                    }
                }
            }

            // A load succeeds only with a header and at least three data lines; anything shorter
            // clears the table and returns false.
            if (line > 3)
            {
                return true;
            }

            Clear();
            return false;
        }

        /// <summary>
        /// Splits one data line on the separator, except inside double quotes, which switch on each
        /// '"'. For example a;"b;c";d gives a, b;c and d.
        /// </summary>
        private string[] Columns(string selectRow)
        {
            var cols = new List<string>();
            var col = String.Empty;
            var quote = false;

            for (var i = 0; i < selectRow.Length; i++)
            {
                var symbol = selectRow[i];
                if (symbol == _separator)
                {
                    if (quote)
                    {
                        col += symbol.ToString();
                        continue;
                    }

                    // The outer quotes of a fully quoted field are removed, along with any extra
                    // quotes at either end; quotes inside the field are kept.
                    if (col.StartsWith("\"") && col.EndsWith("\""))
                    {
                        col = col.Trim('"');
                    }

                    cols.Add(col);
                    col = String.Empty;
                }
                else
                {
                    if (symbol == '"')
                    {
                        quote = !quote;
                    }

                    col += symbol.ToString();
                }
            }

            if (col.StartsWith("\"") && col.EndsWith("\""))
            {
                col = col.Trim('"');
            }

            // The last field is added even when empty, so an empty line yields one empty cell and
            // a trailing separator yields an extra empty field.
            cols.Add(col);
            return cols.ToArray();
        }

        private void FillLine(IDictionary<int, string> lines, int row, string val)
        {
            if (lines.ContainsKey(row))
            {
                // A row that already has text gets the separator before the new value, so the
                // first field has none.
                lines[row] += _separator + val;
            }
            else
            {
                lines[row] = val;
            }
        }

        private Dictionary<int, string> GetColumn(string column)
        {
            Dictionary<int, string> cols;
            return _cells.TryGetValue(column, out cols) ? cols : null;
        }
    }
}
