/*
 * Builds a spreadsheet that, for each meter and each channel from the channel loader, shows the
 * first and last indication in the period, their difference, the summed consumption and a pulse
 * count derived from the meter's ratio properties. GetData resolves the meter list and then, for
 * each channel, fetches consumption and indication readings for all meters in two queries. It
 * splits those readings per meter and passes them to the MeterImpData constructor, which does all
 * the arithmetic. CreateSheetTop has to run before rows are written, because data rows start at
 * the sheet's used row count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Grid;
using Grid.Measures;
using NLog;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace ReportLibrary.Reports.NextGenPTKReports
{
    /// <summary>
    /// Report comparing, per meter and channel, readings at the start and end of the period with
    /// summed consumption, and deriving the pulse count from it.
    /// </summary>
    public class MeterImp : ReportExtended
    {
        /// <summary>
        /// Consumption readings (ConsumptionWithK) for every meter in the current channel.
        /// </summary>
        private List<Metering> _meteringsConsume ;
        /// <summary>
        /// Indication readings for every meter in the current channel, fetched with the same
        /// parameters but starting exactly at the period start.
        /// </summary>
        private List<Metering> _meteringsIndicate ;

        public List<MeterImpData> MeterImpDatas { get; set; }
        /// <summary>
        /// This initial list is replaced on each GetData call, so it only matters if the field is
        /// read before the first call.
        /// </summary>
        public List<IObjectBase> MeterList = new List<IObjectBase>(); 

        public MeterImp()
        {
            ReportType = ReportsTypes.MetersImpulse;
            ObjectFilter = new Tree.CommunicationFilter();
            IsHaveSelectibleObjects = true;
            IsHaveMeterTypeParameter = true;
            AllowedApp = ReportsApp.NextGenPTK;
            IsConsumptionCollapsed = true;

            AllowedIntervalTagId = TagID.GridProfile;
            AllowedMeteringTagId = TagID.GridMetering;

            IsCanSaved = true;
        }

        /// <summary>
        /// Rows are grouped by channel in the outer loop and by meter in the inner loop, so one
        /// meter appears once per channel. For example, 3 meters and 2 channels give 6 rows.
        /// </summary>
        public override Workbook GetData(ReportHandler reportHandler)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            MeterList = new List<IObjectBase>();

            // An empty resolved selection is treated like no selection, and the report then covers
            // all meters.
            if (reportHandler.CheckedObjects != null)
            {
                MeterList = new List<IObjectBase>(ReportHelper.GetAgentsFromSelect(reportHandler.CheckedObjects));
            }

            if (MeterList.Count == 0 || reportHandler.CheckedObjects == null)
            {
                MeterList = new List<IObjectBase>(ReportHelper.GetMeters());
            }

            LogManager.GetCurrentClassLogger().Trace("Полученно " + MeterList.Count + " объектов");

            MeterImpDatas = new List<MeterImpData>();

            ObservableCollection<ChannelDescription> channels = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
            // If the loader returns null, no rows are built and the workbook holds only the two
            // header rows.
            if (channels != null)
            {
                foreach (var channel in channels)
                {
                    // The consumption query starts one second after the period start, while the
                    // indication query below starts at the start itself.
                    var parameters = new MeteringsGetParameters()
                    {
                        BeginTime = reportHandler.DateHandler.StartTime.AddSeconds(1),
                        EndTime = reportHandler.DateHandler.EndTime,
                        ObjectList = MeterList,
                        IntervalType = channel.IntervalType,
                        ValueInterpretation = ValueInterpretation.ConsumptionWithK,
                        Type = channel.Type
                    };

                    // These fields are overwritten on every pass through the channel loop; each
                    // pass uses only its own channel's data.
                    _meteringsConsume = new List<Metering>(ReportHelper.GetMeterings(parameters));

                    LogManager.GetCurrentClassLogger().Trace("Полученно " + _meteringsConsume.Count().ToString() + " измерений потребления");

                    // The same parameters object is reused for the second query. This works
                    // because the consumption result was already copied into a List, so changing
                    // the object afterwards does not alter it.
                    parameters.ValueInterpretation = ValueInterpretation.Indication;
                    parameters.BeginTime = reportHandler.DateHandler.StartTime;

                    _meteringsIndicate = new List<Metering>(ReportHelper.GetMeterings(parameters));

                    LogManager.GetCurrentClassLogger().Trace("Полученно " + _meteringsIndicate.Count().ToString() + " измерений показаний");

                    // Every meter gets one row per channel, including meters with no data, whose
                    // readings then show as 0.
                    foreach (IObjectBase meter in MeterList)
                    {
            // Each channel pass scans both full lists once per meter, so the work grows with
            // meters times readings.
            var indicates = new List<Metering>(_meteringsIndicate.Where(metering => metering.IdObject == meter.Id));
            var consumes = new List<Metering>(_meteringsConsume.Where(metering => metering.IdObject == meter.Id));
                        MeterImpDatas.Add(new MeterImpData( meter, indicates, consumes, channel));
                    }
                }
            }

            var book = new Workbook();
            var sheet = book.Worksheets.Add();
            
            CellValueFormat format = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
            // Energy columns use the handler's accuracy format, and the pulse column uses a
            // whole-number format.
            CellValueFormat format1 = new CellValueFormat(reportHandler.GetStringAccuracyFormat());
            CellValueFormat format2 = new CellValueFormat("0");

            CreateSheetTop(sheet, reportHandler);

            // With the two rows from CreateSheetTop, the first data row is row index 2.
            var row = sheet.UsedCellRange.RowCount;
            foreach (MeterImpData meterImpData in MeterImpDatas)
            {
                // Text is written as a string formula so that all-digit serial numbers stay text.
                sheet.Cells[row, 0].SetValue("=\"" + meterImpData.MeterType + "\"");
                sheet.Cells[row, 1].SetValue("=\"" + meterImpData.MeterNumber + "\"");
                sheet.Cells[row, 2].SetValue("=\"" + meterImpData.MeteringType + "\"");
                sheet.Cells[row, 3].SetFormat(format1);
                // The constructor always sets the readings, difference and consumption, so
                // GetValueOrDefault only matters if those become null. In that case the cell shows
                // 0.
                sheet.Cells[row, 3].SetValue(meterImpData.IndicationStart.GetValueOrDefault());
                sheet.Cells[row, 4].SetFormat(format1);
                sheet.Cells[row, 4].SetValue(meterImpData.IndicationEnd.GetValueOrDefault());
                sheet.Cells[row, 5].SetFormat(format1);
                sheet.Cells[row, 5].SetValue(meterImpData.Difference.GetValueOrDefault());
                sheet.Cells[row, 6].SetFormat(format1);
                sheet.Cells[row, 6].SetValue(meterImpData.Consumption.GetValueOrDefault());
                sheet.Cells[row, 7].SetFormat(format2);
                // Impulse can be NaN or infinity when the meter's ratio or pulse-constant
                // properties are empty or zero; such a value is written to the cell unchanged.
                sheet.Cells[row, 7].SetValue(meterImpData.Impulse.GetValueOrDefault());

                row++;
            }

            ReportsExt.AutoFit(sheet);

            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + sheet.Rows.Count + " строк в таблице данных");

            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" оконченна");
            
            return book;
        }

        /// <summary>
        /// Writes the period and creation time in row 0 and the headings in row 1. The heading
        /// order here must match the column indexes used in GetData.
        /// </summary>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            ReportsExt.SetName(sheet, handler);

            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));

            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue("по " + handler.GenerationTime.ToString("G"));

            sheet.Cells[1, 0].SetValue("Модель");
            sheet.Cells[1, 1].SetValue("Номер счетчика");
            sheet.Cells[1, 2].SetValue("Тип энергии");
            sheet.Cells[1, 3].SetValue("Показания на начало периода, КВтч");
            sheet.Cells[1, 4].SetValue("Показания на конец периода, КВтч");
            sheet.Cells[1, 5].SetValue("Разность, КВтч");
            sheet.Cells[1, 6].SetValue("Потребление по счетчику, КВтч");
            sheet.Cells[1, 7].SetValue("Импульсы");

            ReportsExt.SetBorders(sheet);
        }
    }


    /// <summary>
    /// One report row: first and last reading, their difference, summed consumption and the pulse
    /// count.
    /// </summary>
    public class MeterImpData
    {
        public string MeterType { get; set; }
        public string MeterNumber { get; set; }
        public double? IndicationStart { get; set; }
        public double? IndicationEnd { get; set; }
        public double? Difference { get; set; }
        public double? Consumption { get; set; }
        public double? Impulse { get; set; }
        public string MeteringType;
        public MeterImpData PreviousData;
        public IObjectBase MeterBase;

        /// <summary>
        /// Expects indicate and consume to hold only this meter's readings for this channel; the
        /// constructor does no filtering of its own.
        /// </summary>
        public MeterImpData(IObjectBase meter, IEnumerable<Metering> indicate, IEnumerable<Metering> consume, ChannelDescription channel)
        {
            MeterBase = meter;
            MeterNumber = meter.Get<string>(PropertyType.SerialNumber);
            MeterType = meter.Definition.Name;
            // Materialising the readings lets the two OrderBy calls below sort the same list
            // without enumerating the source twice.
            indicate = indicate.ToList();
            // First and last reading by end time; with no readings both are 0, so the difference
            // is 0 too.
            var firstIndicate = indicate.OrderBy(metering => metering.TimeEnd).FirstOrDefault();
            IndicationStart = firstIndicate != null ? firstIndicate.Value : 0d;
            var lastIndicate = indicate.OrderBy(metering => metering.TimeEnd).LastOrDefault();
            IndicationEnd = lastIndicate != null ? lastIndicate.Value : 0d;
            Difference = IndicationEnd - IndicationStart;
            Consumption = double.NaN;
            // An empty consumption list sums to 0.
            Consumption = consume.Sum(metering => metering.Value);
            MeteringType = (channel.Type.Description()) + "(" + channel.IntervalType.Description() + ")";

            // An empty numerator or denominator is treated as 1, so a meter without a ratio gives
            // pulses equal to consumption times the pulse constant.
            string numeratorstr = meter.Get<string>(PropertyType.MeterNumerator);
            string denominatorstr = meter.Get<string>(PropertyType.MeterDenominator);

            if (numeratorstr == string.Empty)
            {
                numeratorstr = "1";
            }
            if (denominatorstr == string.Empty)
            {
                denominatorstr = "1";
            }

            double numerator = Convert.ToDouble(numeratorstr);
            double denominator = Convert.ToDouble(denominatorstr);
            string thstr = meter.Get<string>(PropertyType.ElectricityImpulseImpule);
            // An empty pulse constant becomes NaN, which carries through to Impulse, so the row
            // still appears and its pulse cell holds NaN.
            double th = thstr == string.Empty ? double.NaN : Convert.ToDouble(thstr);

            // Pulses = consumption / numerator / denominator × pulse constant, e.g. 120 / 2 / 1 ×
            // 1000 = 60000. A zero denominator or numerator gives infinity or NaN rather than an
            // exception.
            Impulse = Consumption / numerator / denominator * th;
        }
    }
}
