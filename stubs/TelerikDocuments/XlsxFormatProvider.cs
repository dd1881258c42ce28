// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx):
// writes the workbook as an Office Open XML spreadsheet through DocumentFormat.OpenXml: values, formulas, fonts,
// colours, fills, borders, alignment, number formats, merged cells and column widths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.Windows.Documents.Spreadsheet.Model;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    public class XlsxFormatProvider : IWorkbookFormatProvider
    {
        public IEnumerable<string> SupportedExtensions
        {
            get { return new[] { ".xlsx" }; }
        }

        public void Export(Workbook workbook, Stream output)
        {
            // The package is built in memory, then copied, so the output may be any writable stream.
            using (var buffer = new MemoryStream())
            {
                using (var document = SpreadsheetDocument.Create(buffer, SpreadsheetDocumentType.Workbook))
                {
                    var workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new X.Workbook();
                    var styles = new StyleTable();
                    var sheets = new X.Sheets();
                    uint sheetId = 1;
                    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var sheet in workbook.Worksheets)
                    {
                        var part = workbookPart.AddNewPart<WorksheetPart>();
                        part.Worksheet = WriteSheet(sheet, styles);
                        var name = sheet.Name;
                        for (var n = 2; !names.Add(name); n++)
                            name = sheet.Name + " (" + n + ")";
                        sheets.Append(new X.Sheet { Id = workbookPart.GetIdOfPart(part), SheetId = sheetId++, Name = name });
                    }
                    workbookPart.Workbook.Append(sheets);
                    var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                    stylesPart.Stylesheet = styles.ToStylesheet();
                    workbookPart.Workbook.Save();
                }
                buffer.Position = 0;
                buffer.CopyTo(output);
            }
        }

        /// <summary>Reads the sheets and their cell values (text, numbers, booleans, formulas with their results).</summary>
        public Workbook Import(Stream input)
        {
            var workbook = new Workbook();
            var buffer = new MemoryStream();
            input.CopyTo(buffer);
            buffer.Position = 0;
            using (var document = SpreadsheetDocument.Open(buffer, false))
            {
                var part = document.WorkbookPart;
                var shared = part.SharedStringTablePart == null ? new List<string>()
                    : part.SharedStringTablePart.SharedStringTable.Elements<X.SharedStringItem>().Select(s => s.InnerText).ToList();
                foreach (var sheetInfo in part.Workbook.Descendants<X.Sheet>())
                {
                    var sheet = workbook.Worksheets.Add();
                    sheet.Name = sheetInfo.Name;
                    var sheetPart = (WorksheetPart)part.GetPartById(sheetInfo.Id);
                    foreach (var cell in sheetPart.Worksheet.Descendants<X.Cell>())
                    {
                        var index = Index(cell.CellReference);
                        var target = sheet.GetOrAdd(index.RowIndex, index.ColumnIndex);
                        var text = cell.CellValue == null ? null : cell.CellValue.Text;
                        var type = cell.DataType == null ? X.CellValues.Number : cell.DataType.Value;
                        if (cell.CellFormula != null)
                            target.Formula = cell.CellFormula.Text;
                        if (type == X.CellValues.InlineString)
                            target.Value = cell.InlineString == null ? null : cell.InlineString.InnerText;
                        else if (type == X.CellValues.SharedString)
                            target.Value = shared[int.Parse(text, CultureInfo.InvariantCulture)];
                        else if (type == X.CellValues.Boolean)
                            target.Value = text == "1";
                        else if (type == X.CellValues.String)
                            target.Value = text;
                        else if (text != null)
                            target.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    }
                }
            }
            return workbook;
        }

        private static CellIndex Index(string reference)
        {
            int column = 0, i = 0;
            for (; i < reference.Length && char.IsLetter(reference[i]); i++)
                column = column * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
            return new CellIndex(int.Parse(reference.Substring(i), CultureInfo.InvariantCulture) - 1, column - 1);
        }

        private static X.Worksheet WriteSheet(Worksheet sheet, StyleTable styles)
        {
            var worksheet = new X.Worksheet();
            if (sheet.DefaultColumnWidth != null)
                worksheet.Append(new X.SheetFormatProperties { DefaultColumnWidth = PixelsToCharacters(sheet.DefaultColumnWidth.Value), DefaultRowHeight = 15 });
            var columns = WriteColumns(sheet);
            if (columns != null)
                worksheet.Append(columns);

            var data = new X.SheetData();
            foreach (var rowGroup in sheet.CellData.GroupBy(p => p.Key.RowIndex).OrderBy(g => g.Key))
            {
                var row = new X.Row { RowIndex = (uint)rowGroup.Key + 1 };
                foreach (var pair in rowGroup.OrderBy(p => p.Key.ColumnIndex))
                    row.Append(WriteCell(pair.Key, pair.Value, styles));
                data.Append(row);
            }
            worksheet.Append(data);

            if (sheet.IsProtected)
                worksheet.Append(new X.SheetProtection { Sheet = true });

            if (sheet.MergedRanges.Count > 0)
            {
                var merges = new X.MergeCells();
                foreach (var range in sheet.MergedRanges)
                    merges.Append(new X.MergeCell { Reference = Reference(range.FromIndex) + ":" + Reference(range.ToIndex) });
                worksheet.Append(merges);
            }
            return worksheet;
        }

        private static X.Columns WriteColumns(Worksheet sheet)
        {
            var widths = new SortedDictionary<int, double>();
            foreach (var pair in sheet.ColumnWidths)
                widths[pair.Key] = PixelsToCharacters(pair.Value.Value);
            foreach (var column in sheet.AutoFitColumns)
            {
                // The longest text of the column, in characters, plus a margin.
                var longest = sheet.CellData.Where(p => p.Key.ColumnIndex == column)
                    .Select(p => DisplayText(p.Value).Length).DefaultIfEmpty(0).Max();
                widths[column] = Math.Max(8.43, longest + 2);
            }
            if (widths.Count == 0)
                return null;
            var columns = new X.Columns();
            foreach (var pair in widths)
                columns.Append(new X.Column { Min = (uint)pair.Key + 1, Max = (uint)pair.Key + 1, Width = pair.Value, CustomWidth = true });
            return columns;
        }

        private static double PixelsToCharacters(double pixels)
        {
            // Calibri 11: 7 pixels a character and 5 pixels of padding.
            return Math.Round(Math.Max(0, pixels - 5) / 7 * 256) / 256;
        }

        private static string DisplayText(Cell cell)
        {
            if (cell.Value == null)
                return string.Empty;
            if (cell.Value is double)
                return ((double)cell.Value).ToString(CultureInfo.CurrentCulture);
            if (cell.Value is DateTime)
                return ((DateTime)cell.Value).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return cell.Value.ToString();
        }

        private static X.Cell WriteCell(CellIndex index, Cell cell, StyleTable styles)
        {
            var result = new X.Cell { CellReference = Reference(index) };
            var style = styles.IndexOf(cell);
            if (style != 0)
                result.StyleIndex = style;

            if (cell.Formula != null)
            {
                result.CellFormula = new X.CellFormula(cell.Formula);
                if (cell.Value is string)
                {
                    result.DataType = X.CellValues.String;
                    result.CellValue = new X.CellValue((string)cell.Value);
                }
                return result;
            }
            if (cell.Value is string)
            {
                result.DataType = X.CellValues.InlineString;
                result.InlineString = new X.InlineString(new X.Text((string)cell.Value) { Space = SpaceProcessingModeValues.Preserve });
            }
            else if (cell.Value is double)
            {
                result.CellValue = new X.CellValue(((double)cell.Value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (cell.Value is DateTime)
            {
                result.CellValue = new X.CellValue(((DateTime)cell.Value).ToOADate().ToString("R", CultureInfo.InvariantCulture));
            }
            else if (cell.Value is bool)
            {
                result.DataType = X.CellValues.Boolean;
                result.CellValue = new X.CellValue((bool)cell.Value ? "1" : "0");
            }
            return result;
        }

        internal static string Reference(CellIndex index)
        {
            var column = string.Empty;
            for (var c = index.ColumnIndex + 1; c > 0; c = (c - 1) / 26)
                column = (char)('A' + (c - 1) % 26) + column;
            return column + (index.RowIndex + 1).ToString(CultureInfo.InvariantCulture);
        }
    }
}
