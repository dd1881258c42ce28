/*
 * Builds a single-sheet workbook listing a device's configuration as name, OBIS and value rows.
 * GetData stores the input in Datas before calling CreateSheetTop, because the header reads the
 * device type and serial number from row index 1 of that table. The header takes rows 0–1, and
 * data rows follow from the first unused row.
 */
using Telerik.Windows.Documents.Spreadsheet.Model;
using System.Data;
using ReportLibrary.Tree;
using NLog;
using Grid;

namespace ReportLibrary.reports.VELRENIA.ReportDeviceConf
{
    public class ReportDeviceConf : ReportExtended 
    {
        /// <summary>
        /// Holds the last table passed to GetData; CreateSheetTop reads it, so it must be set
        /// first.
        /// </summary>
        public DataTable Datas;
        public ReportDeviceConf()
        {
            ReportType = ReportsTypes.DeviceConf;
            AllowedApp = ReportsApp.VELRENIA;
            ObjectFilter = new CommunicationFilter();
        }

        public override Workbook GetData(ReportHandler reportHandler, DataTable table)
        {
            NLog.LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            NLog.LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");
            Datas = table;
            var workbook = new Workbook();
            Worksheet worksheet = workbook.Worksheets.Add();
            CreateSheetTop(worksheet, reportHandler);
            // After the two header rows, UsedCellRange gives 2, so data starts at row index 2.
            var row0 = worksheet.UsedCellRange.RowCount;
            // A table needs more than one row before any data is written; when it has enough,
            // every row, including row 0, is listed.
            if (table != null && table.Rows.Count > 1)
            {
                foreach (DataRow data in table.Rows)
                {
                    worksheet.Cells[row0, 0].SetValue(ValidCell(data["Name"]));
                    // Wrapping the value as ="…" makes the spreadsheet treat it as a text formula,
                    // so OBIS codes are not read as numbers.
                    worksheet.Cells[row0, 1].SetValue("=\"" + data["Obis"] + "\"");
                    worksheet.Cells[row0, 2].SetValue("=\"" + data["Value"] + "\"");
                    row0++;
                }
            }
            worksheet.AutoFit();
            NLog.LogManager.GetCurrentClassLogger().Trace("Подготовленно " + worksheet.Rows.Count + " строк в таблице данных");
            NLog.LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" оконченна");
            return workbook;
        }

        void CreateSheetTop(Worksheet sheet,ReportHandler handler)
        {
            sheet.SetName(handler);
            sheet.Cells[0, 0].SetValue("Тип:");
            // The guard makes sure Rows[1] exists before the type is read from the second row.
            if (Datas != null && Datas.Rows.Count > 1)
            {
                sheet.Cells[0, 1].SetValue(Datas.Rows[1]["DeviceType"].ToString());
            }
            sheet.Cells[0, 3].SetValue("Серийный номер:");
            if (Datas != null && Datas.Rows.Count > 1)
            {
                // The serial number is written as a text formula so that leading zeros and long
                // digit strings stay as written.
                sheet.Cells[0, 4].SetValue("=\"" + Datas.Rows[1]["MeterNumber"] + "\"");
            }
            sheet.Cells[1, 0].SetValue("Название");
            sheet.Cells[1, 1].SetValue("OBIS");
            sheet.Cells[1, 2].SetValue("Значение");
            sheet.SetBorders();
        }
    }
}
