/*
 * Builds a readout act as a spreadsheet: one row for each selected measurement channel and
 * consumer, with the consumer's contract, address, meter and the reading at the period end.
 * GetData takes connection points from the tree selection, or all connection points in the address
 * space when the selection gives none. It wraps each point in a ReportConnectionPoint and loads
 * its meter and subscriber. It then queries current-value and equal meterings for each channel
 * over the handler's period, has CreateSheetTop write the two header rows, and adds data rows
 * below them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Measures;
using NLog;
using Telerik.Windows.Documents.Spreadsheet.Model;
using ReportLibrary.Tree;

namespace ReportLibrary.Reports.NextGenPTKReports
{
    internal class MeteringReadout : ReportExtended
    {
        public MeteringReadout()
        {
            // The report is chosen per connection point through AdminFilter, belongs to the
            // NextGenPTK application only, and takes an interval-type parameter.
            this.ReportType = ReportsTypes.MeteringReadout;
            this.IsHaveSelectibleObjects = true;
            this.ObjectFilter = new AdminFilter();
            this.TargetObject = ObjectConsts.ConnectionPoint;
            this.AllowedApp = ReportsApp.NextGenPTK;
            this.IsHaveIntervalTypeParameter = true;
            // Twenty channel types are allowed: active and reactive energy, input and output, once
            // as totals and once each for tariffs 1T to 4T.
            this.AllowedMeteringTypes = new List<Grid.Measures.Type>
            {
                Grid.Measures.Type.ActiveInput,
                Grid.Measures.Type.ActiveOutput,
                Grid.Measures.Type.ReactiveInput,
                Grid.Measures.Type.ReactiveOutput,
                Grid.Measures.Type.ActiveInput1T,
                Grid.Measures.Type.ActiveOutput1T,
                Grid.Measures.Type.ReactiveInput1T,
                Grid.Measures.Type.ReactiveOutput1T,
                Grid.Measures.Type.ActiveInput2T,
                Grid.Measures.Type.ActiveOutput2T,
                Grid.Measures.Type.ReactiveInput2T,
                Grid.Measures.Type.ReactiveOutput2T,
                Grid.Measures.Type.ActiveInput3T,
                Grid.Measures.Type.ActiveOutput3T,
                Grid.Measures.Type.ReactiveInput3T,
                Grid.Measures.Type.ReactiveOutput3T,
                Grid.Measures.Type.ActiveInput4T,
                Grid.Measures.Type.ActiveOutput4T,
                Grid.Measures.Type.ReactiveInput4T,
                Grid.Measures.Type.ReactiveOutput4T
            };
            this.IsConsumptionCollapsed = true;
            this.IsCanSaved = true;
        }

        /// <summary>
        /// Both metering queries and the header use reportHandler.DateHandler for the period.
        /// reportHandler.MeterProfiles decides which channels are reported. Each channel gives one
        /// block of rows, and each consumer with a meter gives one row in that block.
        /// </summary>
        public override Workbook GetData(ReportHandler reportHandler)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + this.ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");
            var connectionPoints = new List<IObjectBase>();

            if (reportHandler.CheckedObjects != null)
            {
                connectionPoints = new List<IObjectBase>(ReportHelper.GetConnectionPointsFromSelect(reportHandler.CheckedObjects));
            }

            // An empty selection is handled like a missing one. If the checked objects hold no
            // connection points, the report falls back to every object of the connection point
            // type in the address space.
            if (connectionPoints.Count == 0 || reportHandler.CheckedObjects == null)
            {
                connectionPoints = new List<IObjectBase>(ReportStorage.ReportAddressSpace.ObjectsByDefinitionId((int)ObjectConsts.TYPE_CONNECTION_POINT));
            }

            LogManager.GetCurrentClassLogger().Trace("Полученно " + connectionPoints.Count + " объектов");

            var currentMeterings = new List<Grid.Metering>();
            var equalMeterings = new List<Grid.Metering>();

            var conpoints = new HashSet<ReportConnectionPoint>();
            foreach (var conpoint in connectionPoints)
            {
                conpoints.Add(new ReportConnectionPoint(conpoint));
            }

            // This runs for every point before any row is written, because the row loop reads each
            // point's Subscriber and its ConnectionPoint.Meter.
            foreach (var conpoint in conpoints)
            {
                conpoint.GetMeter();
                conpoint.GetSubscriber();
            }

            // Each entry carries the Type and IntervalType that drive both queries and the row
            // labels. When the result is null, no query runs and both metering lists stay empty.
            var resultCollection = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);

            if (resultCollection != null)
            {
                foreach (var channel in resultCollection)
                {
                    // There is one query per channel, and results from all channels go into one
                    // list. The row loop below tells them apart by type, interval type and object
                    // id.
                    currentMeterings.AddRange(
                        ReportHelper.GetMeterings(
                        conpoints.Select(conpoint => conpoint.ConnectionPointObject), new[] { channel.Type }, channel.IntervalType, Grid.Measures.ValueInterpretation.CurrentValue, reportHandler.DateHandler.StartTime, reportHandler.DateHandler.EndTime));
                    // The equal-interpretation query starts one second after the period start. For
                    // a period from 01.01 00:00:00 it asks from 01.01 00:00:01 up to the same end.
                    equalMeterings.AddRange(
                        ReportHelper.GetMeterings(
                        conpoints.Select(conpoint => conpoint.ConnectionPointObject), new[] { channel.Type }, channel.IntervalType, Grid.Measures.ValueInterpretation.Equal, reportHandler.DateHandler.StartTime.AddSeconds(1), reportHandler.DateHandler.EndTime));
                }
            }

            LogManager.GetCurrentClassLogger().Trace("Полученно " + currentMeterings.Count() + " измерений для показаний");
            LogManager.GetCurrentClassLogger().Trace("Полученно " + equalMeterings.Count() + " измерений для потреблений");

            var workbook = new Telerik.Windows.Documents.Spreadsheet.Model.Workbook();

            Worksheet sheet = workbook.Worksheets.Add();

            var format = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
            var format2 = new CellValueFormat(reportHandler.GetStringAccuracyFormat());

            CreateSheetTop(sheet, reportHandler);

            // CreateSheetTop fills rows 0 and 1, so the used range has two rows and the first data
            // row is index 2.
            var iterator = sheet.UsedCellRange.RowCount;

            // Rows are written only when both queries returned something. This also guarantees
            // resultCollection is not null in the loop below, since an empty result leaves both
            // lists empty.
            if (equalMeterings.Count != 0 && currentMeterings.Count != 0)
            {
                foreach (var channel in resultCollection)
                {
                    // Rows go in order channel first, then consumer. With 2 channels and 3
                    // consumers that have meters, rows 2 to 7 are filled.
                    foreach (var subscriber in conpoints.Select(conpoint => conpoint.Subscriber))
                    {
                        // Points without a subscriber, or whose subscriber's connection point has
                        // no meter, get no row and do not advance the row index.
                        if (subscriber != null && subscriber.ConnectionPoint.Meter != null)
                        {
                            // The leading = makes the cell a formula whose result is the quoted
                            // text, so the label is kept as text.
                            sheet.Cells[iterator, 0].SetValue("=\"" + channel.Type.Description() + "(" + channel.IntervalType.Description() + ")\"");
                            sheet.Cells[iterator, 1].SetValue(ValidCell(subscriber.Contract.Name));
                            sheet.Cells[iterator, 2].SetFormat(format2);
                            sheet.Cells[iterator, 2].SetValue(ValidCell(subscriber.Name));
                            sheet.Cells[iterator, 3].SetValue(ValidCell(subscriber.Settlement.Name));
                            sheet.Cells[iterator, 4].SetValue(ValidCell(subscriber.Street.Name));
                            sheet.Cells[iterator, 5].SetValue(ValidCell(subscriber.Building.Name));
                            sheet.Cells[iterator, 6].SetValue(ValidCell(subscriber.Flat.Name));
                            // When the meter has no object behind it, the type and number column
                            // stays empty.
                            if (subscriber.ConnectionPoint.Meter.MeterObject != null)
                            {
                                sheet.Cells[iterator, 8].SetValue("=\"" + subscriber.ConnectionPoint.Meter.MeterObject.Definition.Name + "(" + subscriber.ConnectionPoint.Meter.MeterNumber + ")\"");
                            }

                            // Only a reading whose TimeEnd equals the period end exactly counts.
                            // With a period ending 01.02 00:00, a reading ending 31.01 23:30 is
                            // ignored. If several readings match, the last one in query order
                            // wins.
                            var metering = currentMeterings.LastOrDefault(indication => indication.IdObject == subscriber.ConnectionPoint.ConnectionPointObject.Id && indication.ValueInterpretation == ValueInterpretation.CurrentValue && indication.IntervalType == channel.IntervalType && indication.Type == channel.Type && indication.TimeEnd == reportHandler.DateHandler.EndTime);
                            sheet.Cells[iterator, 13].SetFormat(format2);
                            // When there is no matching reading, or its Value is null, the cell
                            // gets 0.
                            sheet.Cells[iterator, 13].SetValue(metering != null ? metering.Value ?? 0 : 0);
                            sheet.Cells[iterator, 10].SetValue(ValidCell(subscriber.Name));
                            iterator++;
                        }
                    }
                }
            }

            // Column widths are fitted once, after all rows are written, so they cover the data as
            // well as the headers.
            sheet.AutoFit();

            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + sheet.Rows.Count.ToString() + " строк в таблице данных");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + this.ReportType.Description() + "\" оконченна");
            return workbook;
        }

        /// <summary>
        /// This writes row 0 with the period and creation time, and row 1 with eighteen column
        /// headers (columns 0 to 17). GetData depends on these exact two rows to find where data
        /// starts.
        /// </summary>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            sheet.SetName(handler);
            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));
            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue("по " + handler.GenerationTime.ToString("G"));

            sheet.Cells[1, 0].SetValue("Тип энергии");
            sheet.Cells[1, 1].SetValue("№ договора энергоснабжения");
            sheet.Cells[1, 2].SetValue("ФИО потребителя");
            sheet.Cells[1, 3].SetValue("Район");
            sheet.Cells[1, 4].SetValue("Улица");
            sheet.Cells[1, 5].SetValue("Здание");
            sheet.Cells[1, 6].SetValue("Квартира");
            sheet.Cells[1, 7].SetValue("Вкл / Откл");
            sheet.Cells[1, 8].SetValue("Тип, номер");
            sheet.Cells[1, 9].SetValue("Значность");
            sheet.Cells[1, 10].SetValue("Номер контрольной пломбы, знаков визуального контроля");
            sheet.Cells[1, 11].SetValue("Квартал, год поверки");
            sheet.Cells[1, 12].SetValue("Дата и показания предыдущего события");
            sheet.Cells[1, 13].SetValue("Текущие показания");
            sheet.Cells[1, 14].SetValue("Кол -во проживающих");
            sheet.Cells[1, 15].SetValue("Наличие ВПУ");
            sheet.Cells[1, 16].SetValue("Подпись потребителя");
            sheet.Cells[1, 17].SetValue("Примечание");

            sheet.SetBorders();
        }
    }
}
