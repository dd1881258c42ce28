/*
 * Builds a spreadsheet report of time gaps and non-good readings in meter measurement data over a
 * chosen period. GetData picks the meters and loads their meterings for the selected channels in
 * one request. It then passes each meter, with the full metering list, to
 * LostMeteringsData.CheckMeterings, which filters per meter and channel and returns one row per
 * gap or flagged reading. GetData writes the header through CreateSheetTop and appends the rows
 * below it. The meter list, loaded meterings and result rows stay in public members after each
 * GetData call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Grid;
using Grid.Measures;
using NLog;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace ReportLibrary.Reports.NextGenPTKReports
{
    public class LostMeterings : ReportExtended
    {
        /// <summary>
        /// Rebuilt on every GetData call; holds every row written to the sheet, in the order they
        /// are written.
        /// </summary>
        public List<LostMeteringsData> LostMeteringDatas { get; set; }
        public List<IObjectBase> MeterList;
        public List<Metering> Meterings;

        /// <summary>
        /// Configures the report's metadata: which meter object types can be selected and which
        /// parameters the report accepts.
        /// </summary>
        public LostMeterings() 
        {
            ReportType = ReportsTypes.LostMeterings;
            ObjectFilter = new Tree.CommunicationFilter();
            IsHaveSelectibleObjects = true;
            TargetObjects = new List<ObjectConsts>()
            {
                ObjectConsts.MeterEmulated,
                ObjectConsts.Meter,
                ObjectConsts.MeterMex2000,
                ObjectConsts.MeterPrototype
            };
            AllowedApp = ReportsApp.NextGenPTK;
            IsHaveIntervalTypeParameter = true;
            IsHaveMeterTypeParameter = true;

            IsCanSaved = true;
        }

        public override Workbook GetData(ReportHandler reportHandler)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");
            MeterList = new List<IObjectBase>();

            // The meter set falls back to all meters when nothing is checked or when the checked
            // objects resolve to no meters. For example, if CheckedObjects is null,
            // ReportHelper.GetMeters supplies the list.
            if (reportHandler.CheckedObjects != null)
            {
                MeterList = new List<IObjectBase>(ReportHelper.GetAgentsFromSelect(reportHandler.CheckedObjects));
            }

            if (MeterList.Count == 0 || reportHandler.CheckedObjects == null)
            {
                MeterList = new List<IObjectBase>(ReportHelper.GetMeters());
            }

            LogManager.GetCurrentClassLogger().Trace("Полученно " + MeterList.Count + " объектов");

            LostMeteringDatas = new List<LostMeteringsData>();

            // CheckMeterings performs the same conversion from reportHandler.MeterProfiles, so the
            // channels it filters on match the channels requested here.
            var channels = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
            var req = new MeteringRequestParams(MeterList, channels)
            {
                TimeBegin = reportHandler.DateHandler.StartTime,
                TimeEnd = reportHandler.DateHandler.EndTime,
                TimeZoneId = ReportStorage.TimeZone
            };

            // A single query covers all meters and channels in the period. The result is
            // materialized so that each meter's pass in CheckMeterings can filter it again in
            // memory.
            Meterings = ReportStorage.MeteringsStorage.GetMeterings(req).ToList();

            LogManager.GetCurrentClassLogger().Trace("Полученно " + Meterings.Count().ToString() + " измерений");

            // Rows are grouped per meter, following the order of MeterList.
            foreach (IObjectBase objectBase in MeterList)
            {
                LostMeteringDatas.AddRange(LostMeteringsData.CheckMeterings(objectBase, Meterings,
                    reportHandler.DateHandler.StartTime, reportHandler.DateHandler.EndTime, reportHandler));
            }

            var book = new Workbook();
            var sheet = book.Worksheets.Add();
            
            // Date-time format applied to the interval start and end columns.
            CellValueFormat format = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
            CellValueFormat format1 = new CellValueFormat(reportHandler.GetStringAccuracyFormat());

            // Must run before UsedCellRange is read below, so that data rows start after the
            // header rows.
            CreateSheetTop(sheet, reportHandler);

            // First free row after the header.
            var row = sheet.UsedCellRange.RowCount;
            foreach (LostMeteringsData meteringDuplicateData in LostMeteringDatas)
            {
                // Each text value is written as a formula returning a string literal, such as
                // ="0123", so the cell holds text rather than a value the spreadsheet might parse
                // as a number.
                sheet.Cells[row, 0].SetValue("=\"" + meteringDuplicateData.MeterNumber + "\"");
                sheet.Cells[row, 1].SetValue("=\"" + meteringDuplicateData.MeterModel + "\"");
                // Combines energy type and interval type, giving "Energy(Interval)".
                sheet.Cells[row, 2].SetValue("=\"" + meteringDuplicateData.EnergyType + "(" + meteringDuplicateData.IntervalType + ")\"");
                sheet.Cells[row, 3].SetValue("=\"" + meteringDuplicateData.IntervalType + "\"");
                sheet.Cells[row, 4].SetFormat(format);
                // Every row built by CheckMeterings sets both LostTimeStart and LostTimeEnd, so
                // the default DateTime value is not reached for those rows.
                sheet.Cells[row, 4].SetValue(meteringDuplicateData.LostTimeStart.GetValueOrDefault());
                sheet.Cells[row, 5].SetFormat(format);
                sheet.Cells[row, 5].SetValue(meteringDuplicateData.LostTimeEnd.GetValueOrDefault());
                sheet.Cells[row, 6].SetValue("=\"" + meteringDuplicateData.Reason + "\"");

                row++;
            }

            ReportsExt.AutoFit(sheet);

            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + sheet.Rows.Count + " строк в таблице данных");

            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" оконченна");
            
            return book;
        }

        /// <summary>
        /// Writes row 0 with the period and creation time, and row 1 with the seven column titles.
        /// Those titles match columns 0 to 6 filled by GetData.
        /// </summary>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            ReportsExt.SetName(sheet, handler);

            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));

            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue("по " + handler.GenerationTime.ToString("G"));

            sheet.Cells[1, 0].SetValue("Номер счетчика");
            sheet.Cells[1, 1].SetValue("Модель");
            sheet.Cells[1, 2].SetValue("Тип энергии");
            sheet.Cells[1, 3].SetValue("Период усреднения");
            sheet.Cells[1, 4].SetValue("Начало интервала");
            sheet.Cells[1, 5].SetValue("Конец интервала");
            sheet.Cells[1, 6].SetValue("Причина");
            
            ReportsExt.SetBorders(sheet);
        }
    }

    /// <summary>
    /// One report row: a missing or flagged interval for one meter and channel, with the reason as
    /// text.
    /// </summary>
    public class LostMeteringsData
    {
        public string MeterNumber { get; set; }
        public string MeterModel { get; set; }
        public string EnergyType { get; set; }
        public string IntervalType { get; set; }
        public DateTime? LostTimeStart { get; set; }
        public DateTime? LostTimeEnd { get; set; }
        public string Reason { get; set; }

        /// <summary>
        /// Returns rows for one meter across every selected channel. For each channel it reports a
        /// leading gap, a trailing gap, gaps between neighbouring readings, and readings with a
        /// flagged status, in that order. The output is therefore not chronological within a
        /// channel.
        /// </summary>
        public static IEnumerable<LostMeteringsData> CheckMeterings(IObjectBase meter, List<Metering> meterings, DateTime timeStart, DateTime timeEnd, ReportHandler reportHandler)
        {
            var result = new List<LostMeteringsData>();

            // Meters of these two definitions produce no rows at all.
            if (meter.Definition.ID == (int) ObjectConsts.MeterEmulated || meter.Definition.ID == (int) ObjectConsts.MeterCommon)
            {
                return result;
            }

            var channels = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);

            foreach (var channel in channels)
            {
                var tempList = new List<LostMeteringsData>();
                // Keeps this meter's readings that match the channel on type, interval type and
                // value interpretation. Sorting by TimeBegin makes the first, last and adjacent
                // comparisons below meaningful.
                var meteringsFiltered = meterings.Where(metering => metering.IdObject == meter.Id
                    && metering.Type == channel.Type
                    && metering.IntervalType == channel.IntervalType
                    && metering.ValueInterpretation == channel.ValueInterpretation)
                    .OrderBy(metering => metering.TimeBegin).ToList();

                // When a channel has no readings at all, one row covers the whole requested period
                // and the channel is skipped.
                if (meteringsFiltered.Count == 0)
                {
                    result.Add(new LostMeteringsData()
                    {
                        MeterNumber = meter.Get<string>(PropertyType.SerialNumber),
                        MeterModel = meter.Definition.Name,
                        LostTimeStart = timeStart,
                        LostTimeEnd = timeEnd,
                        EnergyType = channel.Type.Description(),
                        IntervalType = channel.IntervalType.Description(),
                        Reason = "За выбраный период данные отсутствуют."
                    });

                    continue;
                }

                // Leading gap. With a period of 00:00–24:00 and a first reading starting at 01:00,
                // the row covers 00:00–01:00.
                if (meteringsFiltered.First().TimeBegin > timeStart)
                {
                    tempList.Add(new LostMeteringsData()
                    {
                        MeterNumber = meter.Get<string>(PropertyType.SerialNumber),
                        MeterModel = meter.Definition.Name,
                        LostTimeStart =
                             timeStart,
                        LostTimeEnd =
                             meteringsFiltered.First().TimeBegin,
                        EnergyType = channel.Type.Description(),
                        IntervalType = channel.IntervalType.Description(),
                        Reason = "Данные отсутствуют в базе"
                    });
                }

                // Trailing gap. If the last reading ends at 23:00 in a period ending at 24:00, the
                // row covers 23:00–24:00.
                if (meteringsFiltered.Last().TimeEnd < timeEnd)
                {
                    tempList.Add(new LostMeteringsData()
                    {
                        MeterNumber = meter.Get<string>(PropertyType.SerialNumber),
                        MeterModel = meter.Definition.Name,
                        LostTimeStart =
                             meteringsFiltered.Last().TimeEnd,
                        LostTimeEnd =
                             timeEnd,
                        EnergyType = channel.Type.Description(),
                        IntervalType = channel.IntervalType.Description(),
                        Reason = "Данные отсутствуют в базе"
                    });
                }

                // Compares each reading's end with the next reading's start. Because the test is
                // inequality, overlaps are reported as well as holes. For example, 10:00–10:30
                // followed by 11:00–11:30 yields a row for 10:30–11:00, while 10:00–10:45 followed
                // by 10:30–11:00 yields a row with start 10:45 and end 10:30.
                for (int i = 0; i < meteringsFiltered.Count() - 1; i++)
                {
                    if (meteringsFiltered[i].TimeEnd != meteringsFiltered[i + 1].TimeBegin)
                    {
                        tempList.Add(new LostMeteringsData()
                        {
                            MeterNumber = meter.Get<string>(PropertyType.SerialNumber),
                            MeterModel = meter.Definition.Name,
                            LostTimeStart =
                                 meteringsFiltered[i].TimeEnd,
                            LostTimeEnd =
                                 meteringsFiltered[i + 1].TimeBegin,
                            EnergyType = channel.Type.Description(),
                            IntervalType = channel.IntervalType.Description(),
                            Reason = "Данные отсутствуют в базе"
                        });
                    }
                }

                // Any status other than Good, GoodEdit or CloseOpen is reported. The reading's own
                // interval is used, and the status description becomes the reason.
                var meteringDuplicateDatas = meteringsFiltered
                        .Where(metering => metering.Status != Validity.Good
                        && metering.Status != Validity.GoodEdit
                        && metering.Status != Validity.CloseOpen);

                foreach (Metering metering in meteringDuplicateDatas)
                {
                    tempList.Add(new LostMeteringsData()
                    {
                        MeterNumber = meter.Get<string>(PropertyType.SerialNumber),
                        MeterModel = meter.Definition.Name,
                        LostTimeStart =
                             metering.TimeBegin,
                        LostTimeEnd =
                             metering.TimeEnd,
                        EnergyType = channel.Type.Description(),
                        IntervalType = channel.IntervalType.Description(),
                        Reason = metering.Status.Description()
                    });
                }

                // Rows collected for this channel are appended only after all four checks have
                // run.
                result.AddRange(tempList);
            }

            return result;
        }
    }
}
