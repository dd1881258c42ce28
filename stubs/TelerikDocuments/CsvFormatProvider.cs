// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv):
// writes the first worksheet as comma-separated values (UTF-8), one line per row up to the last used cell.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv
{
    public class CsvFormatProvider : IWorkbookFormatProvider
    {
        public IEnumerable<string> SupportedExtensions
        {
            get { return new[] { ".csv" }; }
        }

        public void Export(Workbook workbook, Stream output)
        {
            var writer = new StreamWriter(output, new UTF8Encoding(true));
            if (workbook.Worksheets.Count > 0)
            {
                var sheet = workbook.Worksheets[0];
                if (sheet.CellData.Count > 0)
                {
                    var used = sheet.UsedCellRange;
                    for (var r = 0; r <= used.ToIndex.RowIndex; r++)
                    {
                        var line = new StringBuilder();
                        for (var c = 0; c <= used.ToIndex.ColumnIndex; c++)
                        {
                            if (c > 0)
                                line.Append(',');
                            line.Append(Quote(Text(sheet.Find(r, c))));
                        }
                        writer.Write(line.ToString());
                        writer.Write("\r\n");
                    }
                }
            }
            writer.Flush();
        }

        /// <summary>Reads the lines into the first worksheet; each field is taken as typed into a cell.</summary>
        public Workbook Import(Stream input)
        {
            var workbook = new Workbook();
            var sheet = workbook.Worksheets.Add();
            var text = new StreamReader(input, Encoding.UTF8).ReadToEnd();
            int row = 0, column = 0, i = 0;
            var field = new StringBuilder();
            var quoted = false;
            while (i <= text.Length)
            {
                var c = i < text.Length ? text[i] : '\n';
                i++;
                if (quoted)
                {
                    if (c == '"' && i < text.Length && text[i] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                    continue;
                }
                if (c == '"') { quoted = true; continue; }
                if (c == '\r') continue;
                if (c == ',' || c == '\n')
                {
                    if (field.Length > 0)
                        sheet.Cells[row, column].SetValue(field.ToString());
                    field.Clear();
                    column++;
                    if (c == '\n') { row++; column = 0; }
                    continue;
                }
                field.Append(c);
            }
            return workbook;
        }

        private static string Text(Cell cell)
        {
            if (cell == null)
                return string.Empty;
            if (cell.Value == null)
                return cell.Formula == null ? string.Empty : "=" + cell.Formula;
            if (cell.Value is double)
                return ((double)cell.Value).ToString("R", CultureInfo.InvariantCulture);
            if (cell.Value is DateTime)
                return ((DateTime)cell.Value).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            if (cell.Value is bool)
                return (bool)cell.Value ? "TRUE" : "FALSE";
            return cell.Value.ToString();
        }

        private static string Quote(string text)
        {
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
