using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Melnoro.CfgFiles.Common.Wrappers.Csv
{
    /// <summary>
    /// Читатель/Писатель файлов формата *.csv
    /// </summary>
    public class ParserCsv
    {
        /// <summary>
        /// The outer key is the column header. The inner key is the row: 0 is the type line, and 1
        /// and up are data rows.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, string>> _cells = new Dictionary<string, Dictionary<int, string>>();

        /// <summary>
        /// Очистить данные
        /// </summary>
        public void Clear()
        {
            _cells.Clear();
        }

        /// <summary> 
        /// Установить параметр ячейки
        /// </summary>
        /// <param name="column">Столбец</param>
        /// <param name="row">Строка</param>
        /// <param name="val">Параметр</param>
        public void SetCellValue(string column, int row, string val)
        {
            // Setting the same column and row again replaces the earlier value.
            if (_cells.ContainsKey(column))
                _cells[column][row] = val;
            else
                _cells[column] = new Dictionary<int, string> { { row, val } };
        }

        /// <summary> 
        /// Сохранить файл
        /// </summary>
        /// <param name="filename">Имя файла</param>
        public void SaveFile(string filename)
        {
            var cells = new Dictionary<int, string>();
            foreach (var col in _cells.Keys)
            {
                var rows = _cells[col];
                // Output line 1 holds the headers, line 2 the row-0 values (or "STR" when a column
                // has none), line 3 is empty, and data row n goes to line 3+n.
                FillLine(cells, 1, col);
                FillLine(cells, 2, rows.ContainsKey(0) ? rows[0] : "STR");
                FillLine(cells, 3, string.Empty);
                foreach (var rowKey in _cells.Values.SelectMany(r => r.Keys).Distinct())
                {
                    // Row keys below 1 other than 0 are never written.
                    if (rowKey > 0)
                        FillLine(cells, 3 + rowKey, rows.ContainsKey(rowKey) ? rows[rowKey] : string.Empty);
                }
            }

            // Lines are ordered by line number. A line number with no cell in any column is not
            // written at all, so the line after it moves up.
            var linese = cells.OrderBy(pair => pair.Key).Select(pair => pair.Value);

            // Writes Windows-1251 and overwrites any existing file.
            File.WriteAllLines(filename, linese, Encoding.GetEncoding(1251));
        }

        /// <summary> 
        /// Заполнить строки из словаря значений
        /// </summary>
        /// <param name="lines">Словарь с заполненными строками</param>
        /// <param name="row">Строка в которую будет записано значение</param>
        /// <param name="val">Значение</param>
        private static void FillLine(IDictionary<int, string> lines, int row, string val)
        {
            if (lines.ContainsKey(row))
                lines[row] = lines[row] + ";" + val;
            else
                lines[row] = val;
        }
    }
}
