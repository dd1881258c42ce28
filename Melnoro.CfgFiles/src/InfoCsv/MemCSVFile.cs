using System.IO;
using System.Linq;
using System.Text;

namespace Melnoro.CfgFiles.InfoCsv
{
    /// <summary>
    /// In-memory table of text rows whose cells are split on ColumnDelimeter each time they are
    /// read; rows are stored joined, never as pre-split cells.
    /// </summary>
    public class MemCSVFile
    {
        /// <summary>
        /// Описывает строки в файле
        /// </summary>
        public string[] Rows { get; protected set; }
        /// <summary>
        /// Разделитель столбцов, по умолчанию ';'
        /// </summary>
        public readonly char ColumnDelimeter;

        #region Public methods

        public MemCSVFile()
        {
            Rows = new string[0];
            ColumnDelimeter = ';';
        }
        /// <summary>
        /// Очистить
        /// </summary>
        public void Clear()
        {
            Rows = new string[0];
        }
        /// <summary>
        /// Кол-во строк в файле
        /// </summary>
        /// <returns>кол-во строк (>=0)</returns>
        public int CountRows()
        {
            return Rows.Count();
        }
        /// <summary>
        /// Сохранить результат работы в файл
        /// </summary>
        /// <param name="filename">Имя файла для записи</param>
        public void SaveFile(string filename)
        {
            // Code page 1251 is used for both save and load, so a file written here reads back
            // with the same characters.
            File.WriteAllLines(filename, Rows, Encoding.GetEncoding(1251));
        }

        /// <summary>
        /// Открыть файл
        /// </summary>
        /// <param name="filename">полное имя файла</param>
        /// <returns>Успех операции</returns>
        public bool LoadFile(string filename)
        {
            // Returns false for an empty file even though it was read; Rows is then an empty
            // array, not null.
            Rows = File.ReadAllLines(filename, Encoding.GetEncoding(1251));
            //строки есть и файл прочитан - успех
            return Rows.Any();
        }
        /// <summary>
        /// Получить строку, если задана несуществующая строка-вернем null
        /// </summary>
        /// <param name="row"></param>
        public string GetRow(int row)
        {
            // Negative row numbers are not guarded and throw from the array index; only rows past
            // the end give null.
            return row < Rows.Count() ? Rows[row] : null;
        }
       
        /// <summary>
        /// Получить столбец, если задан несуществующий столбец-вернем пустую строку
        /// </summary>
        /// <param name="col"></param>
        public string GetCol(int col)
        {
            //компонуем строку по ';'-столбцы
            string colString = string.Empty;
            for (int r = 0; r < CountRows(); r++)
            {
                if (CountCols(r)>col)
                {
                    // Rows with too few columns are skipped, so the result is not aligned by row:
                    // for rows "a;b", "c", "d;e" and col 1 the result is "b;e".
                    colString += GetCellValue(r, col) + ColumnDelimeter;
                }
            }
            // TrimEnd removes every trailing delimiter, including those that belong to empty cells
            // at the end.
            return colString.TrimEnd(ColumnDelimeter);
        }
        /// <summary>
        /// Кол-во столбцов в строке файла, 0 если число строк меньше
        /// </summary>
        /// <param name="row">Номер строки в файле начиная с нуля</param>
        public int CountCols(int row)
        {
            var selectRow = GetRow(row);
            // An empty row splits into one empty cell, so it counts as one column, not zero.
            return selectRow != null ? Columns(selectRow).Count() : 0;
        }

        /// <summary>
        /// Параметры для строки
        /// </summary>
        protected string[] Columns(string selectRow)
        {
            return selectRow.Split(ColumnDelimeter);
        }
        /// <summary>
        /// Получить значение в файле
        /// </summary>
        /// <param name="row">строка в файле с 0</param>
        /// <param name="col"></param>
        /// <param name="def">если не найден результат то возвращается def</param>
        public string GetCellValue(int row, int col, string def = "")
        {
            string result = def;
            var selectRow = GetRow(row);
            if (selectRow != null)
            {
                var columns = Columns(selectRow);
                if (col < columns.Count())
                {
                    result = columns[col];
                }
            }
            return result;
        }
        /// <summary>
        /// Записать значение в нужное поле
        /// </summary>
        /// <param name="row">строка в файле с 0</param>
        /// <param name="col"></param>
        /// <param name="val"></param>
        public bool SetCellValue(int row, int col, string val)
        {
            var selectRow = GetRow(row);
            if (selectRow != null)
            {//запись в существующую строку
                var columns = Columns(selectRow).ToList();
                if (col < columns.Count())
                {//достаточно столбцов
                    columns[col] = val;
                }
                else
                {//не хватает столбцов
                    // Pads missing columns with empty cells so val lands at index col: setting col
                    // 3 in "a" gives "a;;;x".
                    for (int i = columns.Count(); i < col; i++)
                    {
                        columns.Add(string.Empty);
                    }
                    columns.Add(val);
                }
                //составляем строку
                string str = columns.Aggregate(string.Empty, (current, s) => current + s + ColumnDelimeter);
                // TrimEnd drops trailing empty cells, so writing an empty value to the last column
                // shortens the row.
                Rows[row] = str.TrimEnd(ColumnDelimeter);
                return true;
            }
            //попытка записи в несущ. строку->вставляем новую
            string newStr = string.Empty;
            // A missing row is always appended at the end whatever row number was asked for,
            // prefixed with col delimiters so val sits in column col.
            for (int i = 0; i < col; i++)
            {
                newStr += ColumnDelimeter;
            }
            newStr += val;
            var vr = Rows.ToList();
            vr.Add(newStr);
            Rows = vr.ToArray();
            return true;
        } 

        #endregion
    }
}
