/*
 * Builds a Telerik workbook for the addressing-tables report from a DataTable in which each row is
 * one address tagged with a table ID. A first pass groups the rows by parsed TableID into a
 * dictionary, keeping the first row's name and counting rows per ID. A summary sheet then lists
 * the tables in ascending ID order. For each table, a detail sheet is added and the whole input is
 * scanned again to copy that table's rows. Rows whose TableID does not parse as an int are skipped
 * in both passes, so each summary count matches the detail rows listed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Grid;
using NLog;
using ReportLibrary.Tree;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace ReportLibrary.Reports.Melnoro
{
    /// <summary>
    /// Представление таблиц адресаций и их содержимого для отчета "Таблицы адресаций"
    /// </summary>
    internal class TableAddressingRepresentation
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Количество включенных адресов
        /// </summary>
        public int NumberOfAddresses { get; set; }
    }

    /// <summary>
    /// Реализация отчета "Таблицы адресаций" <see cref="ReportsTypes.TableAddressing"/>
    /// </summary>
    internal class ReportAddressingTables : ReportExtended
    {
        /// <summary>
        /// Sentinel ID for a representation with no real table; the summary loop skips any entry
        /// that carries it.
        /// </summary>
        private const int UnknownTableID = -1;
        /// <summary>
        /// Column names read from each DataRow; the DataRow name indexer throws if the input table
        /// lacks one of these columns.
        /// </summary>
        private const string IOTypeParamName = "IO_Type";
        private const string IOSrcParamName = "IO_Src";
        private const string IONameParamName = "IO_Name";
        private const string IOOIDParamName = "IO_OID";
        private const string IOAddressParamName = "IO_Address";
        private const string TableIDParamName = "TableID";
        private const string TableFullNameParamName = "TableFullName";

        /// <summary>
        /// Registers the report type and application and uses CommunicationFilter, so the object
        /// tree offers agents and logical channels under the meters root.
        /// </summary>
        public ReportAddressingTables()
        {
            ReportType = ReportsTypes.TableAddressing;
            AllowedApp = ReportsApp.Melnoro;
            ObjectFilter = new CommunicationFilter();
        }

        /// <summary>
        /// Загрузка данных
        /// </summary>
        /// <param name="currentHandler"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public override Workbook GetData(ReportHandler currentHandler, DataTable table)
        {
            LogManager.GetCurrentClassLogger().Info(
                "Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info(
                  "Подготовка данных отчетом");

            // Worksheet dictionary
            var worksheets = new Dictionary<string, Worksheet>();

            // Addressing tables
            var allTables = new Dictionary<int, TableAddressingRepresentation>();

            // Book with worksheets
            var workbook = new Workbook();
            // The first sheet added is the summary sheet; detail sheets are appended after it, one
            // per table.
            var worksheet = workbook.Worksheets.Add();
            worksheets.Add("start", worksheet);

            // Widths for the ID, table name and address-count columns, in that order.
            worksheet.Columns[0].SetWidth(new ColumnWidth(120, true));
            worksheet.Columns[1].SetWidth(new ColumnWidth(300, true));
            worksheet.Columns[2].SetWidth(new ColumnWidth(150, true));

            // The header sits at row index 3, so rows 0–2 stay empty above it.
            worksheet.Cells[3, 0].SetHorizontalAlignment(RadHorizontalAlignment.Center);
            worksheet.Cells[3, 0].SetValue("Идентификатор");
            worksheet.Cells[3, 0].SetIsBold(true);

            worksheet.Cells[3, 1].SetHorizontalAlignment(RadHorizontalAlignment.Center);
            worksheet.Cells[3, 1].SetValue("Имя таблицы");
            worksheet.Cells[3, 1].SetIsBold(true);

            worksheet.Cells[3, 2].SetHorizontalAlignment(RadHorizontalAlignment.Center);
            worksheet.Cells[3, 2].SetValue("Количество адресов");
            worksheet.Cells[3, 2].SetIsBold(true);

            worksheet.SetBottomBorders(3);
            // The summary sheet's fixed title goes through ValidWorksheetsName; detail sheets are
            // named directly from their ID.
            worksheet.Name = ValidWorksheetsName("Таблицы адресаций", false);

            // A null or empty table leaves allTables empty, so the workbook has only the summary
            // headers.
            if ((table != null) && (table.Rows.Count > 0))
            {
                foreach (DataRow row in table.Rows)
                {
                    int tableID;
                    // A DBNull or non-numeric TableID becomes a string that fails TryParse, and
                    // the row is dropped without error.
                    if (int.TryParse(row[TableIDParamName].ToString(), out tableID))
                    {
                        TableAddressingRepresentation tableRepresentation;
                        // Only the first row seen for an ID creates the entry and supplies its
                        // name; later rows add to the count. For example, rows with IDs 5, 5, 7
                        // give {5: 2 addresses, 7: 1 address}.
                        if (!allTables.TryGetValue(tableID, out tableRepresentation))
                        {
                            tableRepresentation = new TableAddressingRepresentation
                                                      {ID = UnknownTableID, NumberOfAddresses = 0};
                            // The ID set here replaces the sentinel before the entry is stored.
                            tableRepresentation.ID = tableID;
                            tableRepresentation.Name = row[TableFullNameParamName].ToString();
                            allTables.Add(tableID, tableRepresentation);
                        }
                        tableRepresentation.NumberOfAddresses++;
                    }
                }
            }

            // Data rows start directly below the header row 3.
            int row0 = 4;
            if (!allTables.IsNullOrEmpty())
            {
                // Sorting by key fixes both the summary row order and the order of detail sheets,
                // for example 5 before 7.
                foreach (var table0 in allTables.OrderBy(p => p.Key))
                {
                    TableAddressingRepresentation pair = table0.Value;
                    if (pair.ID != UnknownTableID)
                    {
                        worksheet.SetBottomBorders(row0);
                        worksheet.Cells[row0, 0].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        worksheet.Cells[row0, 1].SetHorizontalAlignment(RadHorizontalAlignment.Left);
                        worksheet.Cells[row0, 2].SetHorizontalAlignment(RadHorizontalAlignment.Left);

                        worksheet.Cells[row0, 0].SetValue(pair.ID);
                        worksheet.Cells[row0, 1].SetValue(pair.Name);
                        // The post-increment writes the count on the current row and then advances
                        // to the next summary row.
                        worksheet.Cells[row0++, 2].SetValue(pair.NumberOfAddresses);

                        // Create worksheet for one table
                        Worksheet detailsSheet = workbook.Worksheets.Add();
                        // Sheet names come from the dictionary keys, and those keys are distinct.
                        detailsSheet.Name = string.Format("Таблица адресации №{0}", pair.ID);

                        // Fill top text
                        CellIndex upperLeft = new CellIndex(2, 0);
                        // The title is merged across row 2, columns 0–4, which matches the five
                        // detail columns below.
                        CellIndex lowerRight = new CellIndex(2, 4);
                        detailsSheet.Cells[upperLeft, lowerRight].Merge();

                        detailsSheet.Cells[2, 0].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        detailsSheet.Cells[2, 0].SetValue(pair.Name);
                        detailsSheet.Cells[2, 0].SetIsBold(true);

                        // Row 2 holds the table name, and the column headers follow on row 3.
                        detailsSheet.SetBottomBorders(2);
                        detailsSheet.Columns[0].SetWidth(new ColumnWidth(120, true));
                        detailsSheet.Columns[1].SetWidth(new ColumnWidth(150, true));
                        detailsSheet.Columns[2].SetWidth(new ColumnWidth(200, true));
                        detailsSheet.Columns[3].SetWidth(new ColumnWidth(80, true));
                        detailsSheet.Columns[4].SetWidth(new ColumnWidth(120, true));

                        detailsSheet.Cells[3, 0].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        detailsSheet.Cells[3, 0].SetValue("Тип измерения");
                        detailsSheet.Cells[3, 0].SetIsBold(true);

                        detailsSheet.Cells[3, 1].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        detailsSheet.Cells[3, 1].SetValue("Источник");
                        detailsSheet.Cells[3, 1].SetIsBold(true);

                        detailsSheet.Cells[3, 2].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        detailsSheet.Cells[3, 2].SetValue("Имя");
                        detailsSheet.Cells[3, 2].SetIsBold(true);

                        detailsSheet.Cells[3, 3].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        detailsSheet.Cells[3, 3].SetValue("OID");
                        detailsSheet.Cells[3, 3].SetIsBold(true);

                        detailsSheet.Cells[3, 4].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                        detailsSheet.Cells[3, 4].SetValue("Адрес");
                        detailsSheet.Cells[3, 4].SetIsBold(true);

                        detailsSheet.SetBottomBorders(3);

                        // Fill table of the workbook 
                        int row1 = 4;
                        // The full input is scanned again for every table, so the work grows with
                        // (number of tables × number of rows).
                        if ((table != null) && (table.Rows.Count > 0))
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                int ioTable;
                                // The same parse-and-match rule as the first pass decides which
                                // rows appear, so the listed rows equal NumberOfAddresses.
                                if (int.TryParse(row[TableIDParamName].ToString(), out ioTable) && (ioTable == pair.ID))
                                {
                                    detailsSheet.SetBottomBorders(row1);

                                    detailsSheet.Cells[row1, 0].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                                    detailsSheet.Cells[row1, 1].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                                    detailsSheet.Cells[row1, 2].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                                    detailsSheet.Cells[row1, 3].SetHorizontalAlignment(RadHorizontalAlignment.Center);
                                    detailsSheet.Cells[row1, 4].SetHorizontalAlignment(RadHorizontalAlignment.Left);

                                    // Values are written as text from ToString; a DBNull cell
                                    // becomes an empty string.
                                    detailsSheet.Cells[row1, 0].SetValue(row[IOTypeParamName].ToString());
                                    detailsSheet.Cells[row1, 1].SetValue(row[IOSrcParamName].ToString());
                                    detailsSheet.Cells[row1, 2].SetValue(row[IONameParamName].ToString());
                                    detailsSheet.Cells[row1, 3].SetValue((row[IOOIDParamName].ToString()));
                                    // row1 advances only when a matching row is written, so the
                                    // detail rows stay contiguous from row 4.
                                    detailsSheet.Cells[row1++, 4].SetValue(row[IOAddressParamName].ToString());
                                }
                            }
                        }
                    }
                }
            }

            // The row count logged comes from the summary sheet only.
            LogManager.GetCurrentClassLogger().Trace("Подготовлено " + worksheet.Rows.Count + " строк в таблице данных");
            LogManager.GetCurrentClassLogger().Info(
                "Подготовка данных для отчета \"" + ReportType.Description() + "\" окончена");
            return workbook;
        }
    }
}
