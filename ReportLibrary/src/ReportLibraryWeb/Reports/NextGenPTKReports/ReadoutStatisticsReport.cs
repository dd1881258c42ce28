/*
 * Builds a spreadsheet of meter readout statistics for logical channels. GetData picks the
 * selected channels, or all logical channels if none are selected. For each channel it wraps its
 * meter agents in a ChannelStatistic and loads their last hourly profile meterings. It then writes
 * a summary block with total, active and answered counts per channel, followed by a detail table
 * with one row per meter and its subscriber address. A meter counts as answered when its latest
 * metering was inserted less than a day ago.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Measures;
using ReportLibrary;
using ReportLibrary.Tree;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace ReportLibraryWeb.Reports.NextGenPTKReports
{
    class ReadoutStatisticsReport : ReportExtended
    {
        /// <summary>
        /// Sets up the report: logical-channel filter, selectable objects, no interval-type or
        /// meter-type parameters, and saving allowed.
        /// </summary>
        public ReadoutStatisticsReport()
        {
            ReportType = ReportsTypes.MeteringReadoutStatistic;
            ObjectFilter = new LogicalChannelFilter();
            IsHaveSelectibleObjects = true;
            TargetObjects = new List<ObjectConsts>() { ObjectConsts.LogicalChannel, ObjectConsts.HistoryLogicalChannels };
            AllowedApp = ReportsApp.OffAll;
            IsHaveIntervalTypeParameter = false;
            IsHaveMeterTypeParameter = false;
            IsCanSaved = true;
        }

        /// <summary>
        /// Per-channel container holding the meters found under the channel and, once GetData fills
        /// them in, their latest meterings.
        /// </summary>
        private class ChannelStatistic
        {
            public List<ReportMeter> ChannelMeters;
            public IObjectBase ChannelBase;
            /// <summary>
            /// Stays unset after construction; GetData must assign it before CheckMeter or
            /// CountAnsweredMeters are called.
            /// </summary>
            public List<Metering> ChannelMeterings;
            public ChannelStatistic(IObjectBase channel)
            {
                ChannelBase = channel;
                ChannelMeters = new List<ReportMeter>(channel.Children(child => child.IsMeterAgent()).Select(meter => new ReportMeter(meter)));
            }

            public int CountActiveMeters()
            {
                return ChannelMeters.Count(meter => meter.IsActive);
            }

            /// <summary>
            /// Uses only the first metering whose IdObject matches the meter's agent id. A metering
            /// inserted 23 hours ago gives 0.96 days and counts as answered; one from 25 hours ago
            /// gives 1.04 and does not.
            /// </summary>
            public bool CheckMeter(ReportMeter meter)
            {
                var metering = ChannelMeterings.FirstOrDefault(_metering => _metering.IdObject == meter.Agent.Id);
                if (metering == null) return false;
                return (DateTime.Now - metering.TimeInsert).TotalDays < 1.0;
            }

            public int CountAnsweredMeters()
            {
                return ChannelMeters.Count(CheckMeter);
            }
        }

        public override Workbook GetData(ReportHandler reportHandler)
        {
            NLog.LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportsExt.Description(ReportType) + "\"");
            NLog.LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            List<IObjectBase> targetObjects = new List<IObjectBase>();

            if (reportHandler.CheckedObjects != null) targetObjects = new List<IObjectBase>(ReportHelper.GetTargetObjectsFromSelect(reportHandler.CheckedObjects, TargetObjects));

            // Falls back to every logical channel under the channels branch when nothing is
            // checked or when the selection contains no matching objects.
            if (targetObjects.Count == 0 || reportHandler.CheckedObjects == null)
            {
                targetObjects = new List<IObjectBase>(ReportStorage.ReportAddressSpace.Root(ObjectConsts.LogicalChannelsBranch).Children(child => child.IsLogicalChannel()));
            }

            NLog.LogManager.GetCurrentClassLogger().Trace("Полученно " + targetObjects.Count + " объектов");

            var channels = targetObjects.Select(channel => new ChannelStatistic(channel)).ToList();
            foreach (var channel in channels)
            {
                // Loads the last hourly profile meterings for all meters of the channel in one
                // call, as consumption with K applied.
                channel.ChannelMeterings = new List<Metering>(ReportHelper.GetLastMeterings(channel.ChannelMeters.Select(meter => meter.Agent), new [] { Grid.Measures.Type.Profile }, IntervalType.Hour, ValueInterpretation.ConsumptionWithK));
            }

            Workbook workbook = new Workbook();
            Worksheet workSheet = workbook.Worksheets.Add();

            CreateSheetTop(workSheet, reportHandler);

            // Summary rows start just below the rows already used by the sheet header.
            int currentRow = workSheet.UsedCellRange.RowCount;

            foreach (ChannelStatistic channelStatistic in channels)
            {
                workSheet.Cells[currentRow, 0].SetValue(ValidCell(channelStatistic.ChannelBase.Name));
                // Written as a formula that returns the number as text.
                workSheet.Cells[currentRow, 1].SetValue("=\"" + channelStatistic.ChannelMeters.Count + "\"");
                workSheet.Cells[currentRow, 2].SetValue("=\"" + channelStatistic.CountActiveMeters() + "\"");
                workSheet.Cells[currentRow, 3].SetValue("=\"" + channelStatistic.CountAnsweredMeters() + "\"");

                currentRow++;
            }
            // The detail table header goes directly under the last summary row.
            CreateTableTop(workSheet, currentRow);
            currentRow++;
            foreach (ChannelStatistic channelStatistic in channels)
            {
                workSheet.Cells[currentRow, 0].SetValue(ValidCell(channelStatistic.ChannelBase.Name));

                currentRow++;
                foreach (ReportMeter meter in channelStatistic.ChannelMeters)
                {
                    workSheet.Cells[currentRow, 1].SetValue("=\"" + meter.MeterNumber + "\"");
                    workSheet.Cells[currentRow, 2].SetValue("=\"" + (channelStatistic.CheckMeter(meter) ? "Да" : "Нет") + "\"");
                    // Meters without a connection point or subscriber get only number and answer
                    // columns; columns 3–8 stay empty.
                    if (meter.ConnectionPoint != null && meter.ConnectionPoint.Subscriber != null)
                    {
                        workSheet.Cells[currentRow, 3].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Contract.Name));
                        workSheet.Cells[currentRow, 4].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Settlement.Name));
                        workSheet.Cells[currentRow, 5].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Street.Name));
                        workSheet.Cells[currentRow, 6].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Building.Name));
                        workSheet.Cells[currentRow, 7].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Flat.Name));
                        workSheet.Cells[currentRow, 8].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Name));
                    }
                    currentRow++;
                }
            }

            workSheet.AutoFit();

            NLog.LogManager.GetCurrentClassLogger().Trace("Подготовленно " + workSheet.Rows.Count + " строк в таблице данных");
            NLog.LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportsExt.Description(ReportType) + "\" оконченна");
            return workbook;

        }

        /// <summary>
        /// Writes the nine detail column headers in the given row and draws borders around columns
        /// 0–8 of that row.
        /// </summary>
        private void CreateTableTop(Worksheet sheet, int currentRow)
        {
            sheet.Cells[currentRow, 0].SetValue("Имя канала");
            sheet.Cells[currentRow, 1].SetValue("Номер счетчика");
            sheet.Cells[currentRow, 2].SetValue("Отставание данных");
            sheet.Cells[currentRow, 3].SetValue("Лицевой счет");
            sheet.Cells[currentRow, 4].SetValue("Населенный пункт");
            sheet.Cells[currentRow, 5].SetValue("Улица");
            sheet.Cells[currentRow, 6].SetValue("Дом");
            sheet.Cells[currentRow, 7].SetValue("Квартира");
            sheet.Cells[currentRow, 8].SetValue("ФИО потребителя");
            var darkGray = new ThemableColor(System.Windows.Media.Colors.DimGray);
            var black = new ThemableColor(System.Windows.Media.Colors.Black);

            // Telerik order is left, top, right, bottom, inside horizontal, inside vertical,
            // diagonal up, diagonal down: medium black outer edges, thin dim-gray inner lines, no
            // diagonals.
            var border = new CellBorders(
                new CellBorder(CellBorderStyle.Medium, black), new CellBorder(CellBorderStyle.Medium, black), new CellBorder(CellBorderStyle.Medium, black), new CellBorder(CellBorderStyle.Medium, black),
                new CellBorder(CellBorderStyle.Thin, darkGray), new CellBorder(CellBorderStyle.Thin, darkGray), new CellBorder(CellBorderStyle.None, black), new CellBorder(CellBorderStyle.None, black)
            );
            sheet.Cells[currentRow, 0, currentRow, 8].SetBorders(border);
        }

        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            ReportsExt.SetName(sheet, handler);
            sheet.Cells[0, 4].SetValue("Дата создания:");
            // "G" prints the generation time as a short date with long time in the current
            // culture.
            sheet.Cells[0, 5].SetValue(handler.GenerationTime.ToString("G"));

            // Row 1 holds the headers for the four summary columns that GetData fills below it.
            sheet.Cells[1, 0].SetValue("Имя канала");
            sheet.Cells[1, 1].SetValue("Счетчиков всего");
            sheet.Cells[1, 2].SetValue("Активно");
            sheet.Cells[1, 3].SetValue("Из них ответило");
            ReportsExt.SetBorders(sheet);
        }
    }
}
