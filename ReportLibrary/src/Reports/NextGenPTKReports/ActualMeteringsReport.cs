/*
 * Lists the meterings of the chosen meters for a period on one worksheet. GetData resolves the
 * meters: the checked tree objects, or every meter when nothing usable is checked. It turns the
 * selected profiles into channel descriptions and loads all meterings for the handler's period in
 * one call. Below the header block from CreateSheetTop it writes one row per metering, grouped by
 * meter in MeterList order, with a meter's name and serial only on its first row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Grid;
using Telerik.Windows.Documents.Spreadsheet.Model;
using NLog;

namespace ReportLibrary.Reports.NextGenPTKReports
{
    public class ActualMeteringsReport : ReportExtended
    {
        #region Public Props

        /// <summary>
        /// Reset and refilled on every GetData call; holds the meters the sheet is built from.
        /// </summary>
        public List<IObjectBase> MeterList = new List<IObjectBase>();

        #endregion

        #region Constructors

        /// <summary>
        /// Enables object selection and the meter-type parameter, and marks the report as saveable
        /// for the NextGenPTK app.
        /// </summary>
        public ActualMeteringsReport()
        {
            ReportType = ReportsTypes.ActualMeterings;
            ObjectFilter = new Tree.CommunicationFilter();
            IsHaveSelectibleObjects = true;
            IsHaveMeterTypeParameter = true;
            AllowedApp = ReportsApp.NextGenPTK;
            IsConsumptionCollapsed = false;
            IsCanSaved = true;
        }

        #endregion

        #region GetData()

        /// <summary>
        /// Возвращает объект Workbook с данными отчета
        /// </summary>
        /// <param name="reportHandler">Данные выбранные пользователем</param>
        /// <returns>Workbook с данными</returns>
        public override Workbook GetData(ReportHandler reportHandler)
        {
            var metering = new List<Metering>();

            LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            // Cleared first, so a previous call's list never carries over.
            MeterList = new List<IObjectBase>();

            if (reportHandler.CheckedObjects != null)
            {
                MeterList =
                    new List<IObjectBase>(ReportHelper.GetAgentsFromSelect(reportHandler.CheckedObjects));
            }
            // Falls back to all meters when nothing is checked or the selection yields no agents.
            if (MeterList.Count == 0 || reportHandler.CheckedObjects == null)
            {
                MeterList = new List<IObjectBase>(ReportHelper.GetMeters());
            }
            LogManager.GetCurrentClassLogger().Trace("Полученно " + MeterList.Count + " объектов");

            // When this is null no meterings are requested, and the sheet lists meters with empty
            // metering columns.
            ObservableCollection<ChannelDescription> channelDescriptions = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);

            if (channelDescriptions != null)
            {

                #region Получение меток времени

                var dateHandler = reportHandler.DateHandler;
                var startTime = dateHandler.StartTime;
                var stopTime = dateHandler.EndTime;

                #endregion

                // Meterings for all meters and channels are fetched together and matched to meters
                // below by IdObject.
                metering.AddRange(ReportHelper.GetMeterings(MeterList, channelDescriptions, startTime, stopTime));
            }
            LogManager.GetCurrentClassLogger().Trace("Полученно " + metering.Count() + " измерений");

            var ret = new Workbook();

            var sheet = ret.Worksheets.Add();

            var formatDate = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
            var formatValue = new CellValueFormat(reportHandler.GetStringAccuracyFormat());

            CreateSheetTop(sheet, reportHandler);   // Добавление верхней и левой границы таблиц
            // CreateSheetTop fills rows 0 and 1, so data starts on the first row after them.
            int currentRow = sheet.UsedCellRange.RowCount;

            if (MeterList.Any())
            {
                foreach (var meter in MeterList)
                {
                    // Null entries get no row at all.
                    if (meter != null)
                    {
                        sheet.Cells[currentRow, 0].SetValue(meter.Definition.Name);
                        // Written as a formula string literal so the serial is stored as text,
                        // keeping leading zeros and long digit runs intact.
                        sheet.Cells[currentRow, 1].SetValue("=\"" + meter.Get<String>(PropertyTypes.ExternalSerialNumberGuid, string.Empty) + "\"");
                        // A meter with no meterings keeps its own row with its name and serial
                        // only; currentRow advances past it.
                        var meters = metering.Where(metering1 => metering1.IdObject == meter.Id).ToList();
                        // Each metering takes its own row in columns 2–5; the first shares the
                        // meter's name row, so a meter with three meterings spans three rows. The
                        // whole metering list is scanned once per meter.
                        foreach (var meterReport in meters)
                        {
                            sheet.Cells[currentRow, 2].SetValue(meterReport.Type.Description() + "(" + meterReport.IntervalType.Description() + ")");
                            sheet.Cells[currentRow, 3].SetFormat(formatDate);
                            sheet.Cells[currentRow, 3].SetValue(meterReport.TimeEnd);
                            sheet.Cells[currentRow, 4].SetFormat(formatDate);
                            sheet.Cells[currentRow, 4].SetValue(meterReport.TimeInsert);
                            sheet.Cells[currentRow, 5].SetFormat(formatValue);
                            sheet.Cells[currentRow, 5].SetValue(meterReport.Value.ToString());
                            currentRow++;
                        }
                        if (meters.Count == 0)
                        {
                            currentRow++;
                        }
                    }
                }

            }

            sheet.AutoFit();
            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + sheet.Rows.Count + " строк в таблице данных");

            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" оконченна");
            return ret;
        }

        #endregion

        #region Add Sheet Top

        /// <summary>
        /// Дополняет левую верхнюю часть таблицы индикации.
        /// </summary>
        /// <param name="sheet">Страница с таблицей</param>
        /// <param name="handler">Ответ пользователя</param>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            // Row 0 holds the period bounds and the generation time; row 1 holds the six headings
            // whose columns GetData fills.
            sheet.SetName(handler);

            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));

            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue("по " + handler.GenerationTime.ToString("G"));

      
            sheet.Cells[1, 0].SetValue("Тип счетчика");
            sheet.Cells[1, 1].SetValue("Номер счетчика");
            sheet.Cells[1, 2].SetValue("Тип измерения");
            sheet.Cells[1, 3].SetValue("Время среза");
            sheet.Cells[1, 4].SetValue("Время вставки");
            sheet.Cells[1, 5].SetValue("Значение");

            sheet.SetBorders();
        }

        #endregion
    }
}
