/*
 * Builds a spreadsheet of the balance for each customer balance group, split by channel and by
 * interval end time. GetData picks the balance groups and collects their agents. It then loads
 * meterings for the chosen channels over the report period into Meterings, and calls
 * CreateSheetTop to write the period and header rows. Data rows go below those rows: each row sums
 * the plus-side and minus-side meter values for one timestamp and leaves the imbalance and its
 * share to spreadsheet formulas. CreateSheetTop must run before the row counter is read, because
 * the data starts right after the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Measures = Grid.Measures;
using NLog;
using ReportLibrary.Tree;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace ReportLibrary.Reports.NextGenPTKReports
{
    /// <summary>
    /// Отчет "Балансы точек учета" для NextGenPTK
    /// </summary>
    class BalanceMeteringReport : ReportExtended
    {
        /// <summary>
        /// Измерения использованные для данного отчета
        /// Заполняется при генерации
        /// </summary>
        public IEnumerable<Metering> Meterings;
        #region Parameters
        /// <summary>
        /// Инициализация нового экземпляра мотчета
        /// </summary>
        public BalanceMeteringReport()
        {
            ReportType = ReportsTypes.BalanceMetering;
            ObjectFilter = new EnergyFilter();
            TargetObject = ObjectConsts.CustomerBalanceGroup;
            IsHaveSelectibleObjects = true;
            AllowedApp = ReportsApp.NextGenPTK;
            IsHaveIntervalTypeParameter = true;
            // Metering types this report accepts; the types cover active and reactive energy,
            // consumed power and, for active only, produced power, each in categories A to D.
            AllowedMeteringTypes = new List<Measures.Type>
            {
                Measures.Type.ActiveEnergyCategoryA,
                Measures.Type.ActiveEnergyCategoryB,
                Measures.Type.ActiveEnergyCategoryC,
                Measures.Type.ActiveEnergyCategoryD,

                Measures.Type.ActiveConsumedPowerCategoryA,
                Measures.Type.ActiveConsumedPowerCategoryB,
                Measures.Type.ActiveConsumedPowerCategoryC,
                Measures.Type.ActiveConsumedPowerCategoryD,

                Measures.Type.ActiveProductedPowerCategoryA,
                Measures.Type.ActiveProductedPowerCategoryB,
                Measures.Type.ActiveProductedPowerCategoryC,
                Measures.Type.ActiveProductedPowerCategoryD,

                Measures.Type.ReactiveEnergyCategoryA,
                Measures.Type.ReactiveEnergyCategoryB,
                Measures.Type.ReactiveEnergyCategoryC,
                Measures.Type.ReactiveEnergyCategoryD,

                Measures.Type.ReactiveConsumedPowerCategoryA,
                Measures.Type.ReactiveConsumedPowerCategoryB,
                Measures.Type.ReactiveConsumedPowerCategoryC,
                Measures.Type.ReactiveConsumedPowerCategoryD
            };
            IsIndicationCollapsed = true;
            IsCanSaved = true;
        }
        #endregion
        #region Creation sheet
        /// <summary>
        /// Получение данных отчета
        /// </summary>
        /// <returns>Книга Excel - содержит подготовленные данные</returns>
        public override Workbook GetData(ReportHandler reportHandler)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            var balanceGroupsBases = new List<IObjectBase>();

            // The selection is narrowed to balance groups; when nothing is selected, or the
            // selection holds no balance group, every balance group in the address space is used
            // instead.
            if (reportHandler.CheckedObjects != null)
            {
                balanceGroupsBases = new List<IObjectBase>(ReportHelper.GetTargetObjectsFromSelect(reportHandler.CheckedObjects, TargetObject));
            }
            if (balanceGroupsBases.Count == 0 || reportHandler.CheckedObjects == null)
            {
                balanceGroupsBases = new List<IObjectBase>(ReportStorage.ReportAddressSpace.ObjectsByDefinitionId(ObjectConsts.CustomerBalanceGroup));
            }

            var balanceGroups = new List<ReportBalanceGroup>(ReportBalanceGroup.GetFromGroupsBase(balanceGroupsBases));
            LogManager.GetCurrentClassLogger().Trace("Полученно " + balanceGroups.Count + " объектов");

            // The period passed to GetMeterings begins one second after the chosen start time,
            // while the end time is passed unchanged.
            var start = reportHandler.DateHandler.StartTime.AddSeconds(1);
            // Agents of all groups are merged into one lazy sequence, so meterings for every group
            // are loaded by a single GetMeterings call.
            var graphObjects = balanceGroups.SelectMany(balanceGroup => balanceGroup.GroupBase.GetAgentsFromBalanceGroup());
            LogManager.GetCurrentClassLogger().Trace("Полученно " + balanceGroups.Count + " объектов");

            var channels = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
            // ToList materialises the meterings once, because the loops below scan this list many
            // times; the list also stays on the instance after the call.
            Meterings = ReportHelper.GetMeterings(graphObjects, channels, start, reportHandler.DateHandler.EndTime).ToList();
            var workbook = new Workbook();
            var worksheet = workbook.Worksheets.Add();
            var dateTimeFormat = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
            var format = new CellValueFormat(reportHandler.GetStringAccuracyFormat());
            CreateSheetTop(worksheet, reportHandler);
            // Data rows start right below the header: with cells used in rows 0 to 2 the count is
            // 3, so the first data row has index 3.
            var row = worksheet.UsedCellRange.RowCount;
            // If meterings or channels are null, no data rows are written and only the header is
            // returned.
            if (Meterings != null)
                foreach (var balanceGroup in balanceGroups)
                    if (channels != null)
                        foreach (var channel in channels)
                        {
                            // Timestamps come from every metering on this channel, not only this
                            // group's, so each group gets a row for every timestamp seen on the
                            // channel, with 0 where its own meters have no value.
                            var dates = Meterings.Where(metering => metering.Channel.Equals(channel)).ToList().Select(metering => metering.TimeEnd)
                                .Distinct().OrderBy(date => date).ToList();
                            var plusIDs = balanceGroup.PlusMeters.Select(meter => meter.Agent.Id);
                            var minusIDs = balanceGroup.MinusMeters.Select(meter => meter.Agent.Id);
                            // Meterings are split by side once per channel, so the per-timestamp
                            // sums below scan only this group's values.
                            var plusMetering = Meterings.Where(metering => plusIDs.Contains(metering.IdObject) && metering.Channel.Equals(channel)).ToList();
                            var minusMetering = Meterings.Where(metering => metering.Channel.Equals(channel) && minusIDs.Contains(metering.IdObject)).ToList();
                            foreach (var dateTime in dates)
                            {
                                worksheet.Cells[row, 0].SetValue(ValidCell(balanceGroup.Name));
                                // The channel label is written as a formula that evaluates to
                                // text, for example ="<type> (<interval>)".
                                worksheet.Cells[row, 1].SetValue("=\"" + channel.Type.Description() + " (" + channel.IntervalType.Description() + ")\"");
                                worksheet.Cells[row, 2].SetFormat(dateTimeFormat);
                                // The cell holds the timestamp as text in the current culture's
                                // "G" format.
                                worksheet.Cells[row, 2].SetValue(dateTime.ToString("G"));
                                worksheet.Cells[row, 3].SetFormat(format);
                                // Enumerable.Sum over nullable values skips nulls and returns 0
                                // when nothing matches, so GetValueOrDefault yields a number in
                                // every case.
                                worksheet.Cells[row, 3].SetValue(plusMetering.Where(metering => metering.TimeEnd == dateTime).Sum(metering => metering.Value).GetValueOrDefault());
                                worksheet.Cells[row, 4].SetFormat(format);
                                worksheet.Cells[row, 4].SetValue(minusMetering.Where(metering => metering.TimeEnd == dateTime).Sum(metering => metering.Value).GetValueOrDefault());
                                worksheet.Cells[row, 5].SetFormat(format);
                                // Formulas use 1-based sheet rows, hence row + 1: for row index 3
                                // this cell holds =D4-E4, and column G holds =F4/D4, the imbalance
                                // as a share of the plus side.
                                worksheet.Cells[row, 5].SetValue("=D" + (row + 1) + "-E" + (row + 1));
                                worksheet.Cells[row, 6].SetFormat(new CellValueFormat("0.00%"));
                                worksheet.Cells[row, 6].SetValue("=F" + (row + 1) + "/D" + (row + 1));
                                row++;
                            }
                        }
            worksheet.AutoFit();
            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + worksheet.Rows.Count + " строк в таблице данных");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" оконченна");
            return workbook;
        }
        /// <summary>
        /// Создание верхней части листа отчета
        /// </summary>
        /// <param name="sheet">Лист в котором требуется создать верхнюю часть</param>
        /// <param name="handler">Обработчик параметров отчета</param>
        private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
        {
            // Row 0 holds the period and the generation time, row 1 stays empty and row 2 holds
            // the column headers; the columns written in GetData follow this header order.
            ReportsExt.SetName(sheet, handler);
            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));
            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue(handler.GenerationTime.ToString("G"));
            sheet.Cells[2, 0].SetValue("Наименование КТП");
            sheet.Cells[2, 1].SetValue("Тип энергии");
            sheet.Cells[2, 2].SetValue("Время");
            sheet.Cells[2, 3].SetValue("Расход по КТП, КВтч");
            sheet.Cells[2, 4].SetValue("Расход потребителя, КВтч");
            sheet.Cells[2, 5].SetValue("Небаланс, КВтч");
            sheet.Cells[2, 6].SetValue("% небаланса");
            ReportsExt.SetBorders(sheet);
        }
        #endregion
    }
}
