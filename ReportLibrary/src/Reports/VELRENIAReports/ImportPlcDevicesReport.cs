/*
 * Builds a spreadsheet from a table of PLC device import results. Each table row gives one sheet
 * row with serial number, address and status. The status cell is filled green when the status is
 * "Добавлен" and dark red otherwise. CreateSheetTop writes the creation time in row 0 and the
 * column headers in row 1, and data rows follow from row 2. A null or empty table yields only the
 * header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Grid;
using NLog;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace ReportLibrary.Reports.VELRENIAReports
{
    /// <summary>
    /// The report is bound to the PLCimport type and the VELRENIA application, and its tree uses
    /// CommunicationFilter.
    /// </summary>
    internal class ImportPlcDevicesReport : ReportExtended
    {
        public ImportPlcDevicesReport()
        {
            this.ReportType = ReportsTypes.PLCimport;
            this.AllowedApp = ReportsApp.VELRENIA;
            this.ObjectFilter = new Tree.CommunicationFilter();
        }

        public override Workbook GetData(ReportHandler currentHandler, DataTable table)
        {
            var meterReading = new List<Metering>();
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + this.ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");
            var workbook = new Telerik.Windows.Documents.Spreadsheet.Model.Workbook();
            Worksheet actualMeteringsWorksheet = workbook.Worksheets.Add();
            this.CreateSheetTop(actualMeteringsWorksheet, currentHandler);
            // After the two header rows the used range counts 2, so the first device lands in row
            // index 2.
            var iterator = actualMeteringsWorksheet.UsedCellRange.RowCount;

            var redPatternFill = new PatternFill(PatternType.Solid, System.Windows.Media.Colors.DarkRed, System.Windows.Media.Colors.Transparent);
            var greenPatternFill = new PatternFill(PatternType.Solid, System.Windows.Media.Color.FromRgb(46, 204, 113), System.Windows.Media.Colors.Transparent);
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    // Each value is concatenated into a formula returning quoted text, so serials
                    // and addresses stay text. A DBNull value turns into an empty string.
                    actualMeteringsWorksheet.Cells[iterator, 0].SetValue("=\"" + row["Serial"] + "\"");
                    actualMeteringsWorksheet.Cells[iterator, 1].SetValue("=\"" + row["Address"] + "\"");
                    actualMeteringsWorksheet.Cells[iterator, 2].SetValue("=\"" + row["Status"] + "\"");
                    // A status that is not a string, such as DBNull, becomes null here and gets
                    // the red fill.
                    if ((row["Status"] as string) == "Добавлен")
                    {
                        actualMeteringsWorksheet.Cells[iterator, 2].SetFill(greenPatternFill);
                    }
                    else
                    {
                        actualMeteringsWorksheet.Cells[iterator, 2].SetFill(redPatternFill);
                    }

                    iterator++;
                }
            }

            actualMeteringsWorksheet.AutoFit();

            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + actualMeteringsWorksheet.Rows.Count.ToString() + " строк в таблице данных");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + this.ReportType.Description() + "\" оконченна");
            return workbook;
        }

        /// <summary>
        /// Row 0 gets the time the workbook is built, from DateTime.Now, not the handler's
        /// generation time. Row 1 gets headers for the three data columns.
        /// </summary>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            var customformat = new CellValueFormat("dd.mm.yyyy hh:mm:ss");

            sheet.SetName(handler);
            sheet.Cells[0, 0].SetValue("Создан:");
            sheet.Cells[0, 1].SetFormat(customformat);
            sheet.Cells[0, 1].SetValue(DateTime.Now);
            sheet.Cells[1, 0].SetValue("Серийный номер:");
            sheet.Cells[1, 1].SetValue("Адрес");
            sheet.Cells[1, 2].SetValue("Статус");
            sheet.SetBorders();
        }
    }
}
