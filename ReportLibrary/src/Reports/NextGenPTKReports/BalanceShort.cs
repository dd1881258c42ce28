/*
 * Builds the short balance report, with one row per balance group and channel holding totals over
 * the whole period instead of per timestamp. Groups, agents and meterings are obtained as in the
 * per-timestamp balance report. CreateSheetTop writes the header, and the data rows are appended
 * below it. The plus and minus sums are written as values, while the imbalance and its percentage
 * are spreadsheet formulas over those cells. Meterings keeps the loaded list after GetData
 * returns.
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
    /// Короткий отчет "Балансы точек учета" для NextGenPTK
    /// </summary>
    public class BalanceShort:ReportExtended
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
        public BalanceShort()
        {
            ReportType = ReportsTypes.BalanceShort;
            ObjectFilter = new EnergyFilter();
            TargetObject = ObjectConsts.CustomerBalanceGroup;
            IsHaveSelectibleObjects = true;
            AllowedApp = ReportsApp.NextGenPTK;
            IsHaveIntervalTypeParameter = true;
            // Metering types this report accepts, the same set as in the per-timestamp balance
            // report.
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

            // The selection is narrowed to balance groups; when nothing is selected, or no balance
            // group is among the selected objects, all balance groups in the address space are
            // used.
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

            // Meterings are requested from one second after the chosen start time up to the
            // unchanged end time.
            var start = reportHandler.DateHandler.StartTime.AddSeconds(1);
            var graphObjects = balanceGroups.SelectMany(balanceGroup => balanceGroup.GroupBase.GetAgentsFromBalanceGroup());

            var channels = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
            // ToList loads the meterings once; the list is scanned twice for every group and
            // channel pair below.
            Meterings = ReportHelper.GetMeterings(graphObjects, channels, start, reportHandler.DateHandler.EndTime).ToList();
            var workbook = new Workbook();
            var worksheet = workbook.Worksheets.Add();
            var format = new CellValueFormat(reportHandler.GetStringAccuracyFormat());
            CreateSheetTop(worksheet, reportHandler);
            // The first data row follows the header: with cells used in rows 0 to 2 this count is
            // 3.
            var row = worksheet.UsedCellRange.RowCount;
            // When meterings or channels are null, only the header is returned.
            if (Meterings != null)
                foreach (var balanceGroup in balanceGroups)
                    if (channels != null)
                        foreach (var channel in channels)
                        {
                            // Every group gets one row per channel even without meterings, in
                            // which case both sums are 0.
                            worksheet.Cells[row, 0].SetValue(ValidCell(balanceGroup.Name));
                            worksheet.Cells[row, 1].SetValue("=\"" + channel.Type.Description() + " (" + channel.IntervalType.Description() + ")\"");
                            worksheet.Cells[row, 2].SetFormat(format);
                            var plusIDs = balanceGroup.PlusMeters.Select(meter => meter.Agent.Id);
                            var minusIDs = balanceGroup.MinusMeters.Select(meter => meter.Agent.Id);
                            // The plus sum matches meterings by the channel's Type and
                            // IntervalType across the whole period; Sum skips null values and
                            // gives 0 when nothing matches.
                            worksheet.Cells[row, 2].SetValue(Meterings.Where(metering => plusIDs.Contains(metering.IdObject) 
                                &&  metering.Type == channel.Type && metering.IntervalType == channel.IntervalType).Sum(metering => metering.Value).GetValueOrDefault());
                            worksheet.Cells[row, 3].SetFormat(format);
                            // The minus sum matches meterings by channel equality and by the
                            // group's minus-side agent ids.
                            worksheet.Cells[row, 3].SetValue(Meterings.Where(metering => metering.Channel.Equals(channel) && minusIDs.Contains(metering.IdObject)).Sum(metering => metering.Value).GetValueOrDefault());
                            worksheet.Cells[row, 4].SetFormat(format);
                            // Formulas use 1-based sheet rows, so for row index 3 this cell holds
                            // =C4-D4 and column F holds =E4/C4, the imbalance as a share of the
                            // plus total.
                            worksheet.Cells[row, 4].SetValue("=C" + (row + 1) + "-D" + (row + 1));
                            worksheet.Cells[row, 5].SetFormat(new CellValueFormat("0.00%"));
                            worksheet.Cells[row, 5].SetValue("=E" + (row + 1) + "/C" + (row + 1));
                            row++;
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
            // Row 0 holds the period and the generation time, and row 2 holds the column headers
            // in the same order GetData fills them.
            ReportsExt.SetName(sheet, handler);
            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));
            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue(handler.GenerationTime.ToString("G"));
            sheet.Cells[2, 0].SetValue("Наименование КТП");
            sheet.Cells[2, 1].SetValue("Тип энергии");
            sheet.Cells[2, 2].SetValue("Расход по КТП, КВтч");
            sheet.Cells[2, 3].SetValue("Расход потребителя, КВтч");
            sheet.Cells[2, 4].SetValue("Небаланс, КВтч");
            sheet.Cells[2, 5].SetValue("% небаланса");
            ReportsExt.SetBorders(sheet);
        }
        #endregion
    }
}
