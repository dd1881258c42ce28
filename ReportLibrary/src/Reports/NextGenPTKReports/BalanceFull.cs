/*
 * Builds an energy balance per balance group of the chosen substations. For each group and each
 * selected channel, it lists the plus meters and totals them in column B, then lists the minus
 * meters and totals them in column K, and derives the imbalance and its percentage with
 * spreadsheet formulas. GetData loads the meterings of all group agents once into
 * SubstationMeterings, and GetSumMetering sums them per meter and channel, so that field must be
 * set before any sum is taken. Formulas use 1-based A1 row numbers built from the 0-based
 * currentRow, which is why some references add 1 and others do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Measures = Grid.Measures;
using Telerik.Windows.Documents.Spreadsheet.Model;
using NLog;

namespace ReportLibrary.Reports.NextGenPTKReports
{
    public class BalanceFull : ReportExtended
    {
        #region Public Props


        /// <summary>
        /// Filled by GetData and read by both GetSumMetering overloads; holds the meterings of
        /// every meter in every balance group for the period.
        /// </summary>
        public IEnumerable<Metering> SubstationMeterings;

        #endregion

        #region Constructors

        public BalanceFull()
        {
            ReportType = ReportsTypes.BalanceFull;
            ObjectFilter = new Tree.EnergyFilter();
            IsHaveSelectibleObjects = true;
            TargetObject = ObjectConsts.Subdivision;
            AllowedApp = ReportsApp.NextGenPTK;
            IsHaveIntervalTypeParameter = true;
            // Limits the report to twenty types: discrete and interval-dosage "ForPower" values
            // for active, reactive and full energy.
            AllowedMeteringTypes = new List<Measures.Type>
            {
                Measures.Type.ActiveInsideImportDiscretForPower,
                Measures.Type.ActiveInsideExportDiscretForPower,
                Measures.Type.ActiveInsideImportIntervalDosageForPower,
                Measures.Type.ActiveInsideExportIntervalDosageForPower,
                Measures.Type.ActiveOutsideImportDiscretForPower,
                Measures.Type.ActiveOutsideExportDiscretForPower,
                Measures.Type.ActiveOutsideImportIntervalDosageForPower,
                Measures.Type.ActiveOutsideExportIntervalDosageForPower,
                Measures.Type.ReactiveInsideImportDiscretForPower,
                Measures.Type.ReactiveInsideExportDiscretForPower,
                Measures.Type.ReactiveInsideImportIntervalDosageForPower,
                Measures.Type.ReactiveInsideExportIntervalDosageForPower,
                Measures.Type.ReactiveOutsideImportDiscretForPower,
                Measures.Type.ReactiveOutsideExportDiscretForPower,
                Measures.Type.ReactiveOutsideImportIntervalDosageForPower,
                Measures.Type.ReactiveOutsideExportIntervalDosageForPower,
                Measures.Type.FullImportDiscretForPower,
                Measures.Type.FullExportDiscretForPower,
                Measures.Type.FullImportIntervalDosageForPower,
                Measures.Type.FullExportIntervalDosageForPower
            };
            IsIndicationCollapsed = true;
            IsCanSaved = true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Создает данные для выходного отчета.
        /// </summary>
        /// <param name="reportHandler">Данные полученные от пользовательского окна</param>
        /// <returns>Данные в формте Workbook для отображения в отчете</returns>
        public override Workbook GetData(ReportHandler reportHandler)
        {
            LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportType.Description() + "\"");
            LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");

            #region Получение подстанций

            // Checked objects are narrowed to TargetObject; if nothing remains or nothing is
            // checked, every Subdivision in the report address space is used.
            List<IObjectBase> substations = new List<IObjectBase>();
            if (reportHandler.CheckedObjects != null)
            {
                substations = new List<IObjectBase>(ReportHelper.GetTargetObjectsFromSelect(reportHandler.CheckedObjects, TargetObject));
            }
            if (substations.Count == 0 || reportHandler.CheckedObjects == null)
            {
                substations = new List<IObjectBase>(ReportStorage.ReportAddressSpace.ObjectsByDefinitionId(ObjectConsts.Subdivision));
            }

            #endregion

            #region Получение подстанций и их балансных групп

            // One balance group per substation group base; these drive both the metering query and
            // the sheet layout.
            List<ReportBalanceGroup> balanceGroups = new List<ReportBalanceGroup>(
                ReportBalanceGroup.GetFromGroupsBase(substations));

            #endregion

            #region Получение измерений для дальнейших расчетов

            LogManager.GetCurrentClassLogger().Trace("Полученно " + balanceGroups.Count + " объектов");

            // Meterings are requested from one second after the period start shown in the header
            // up to the period end.
            var substationStartTime = reportHandler.DateHandler.StartTime.AddSeconds(1);

            // A deferred flatten of every group's agents, enumerated when GetMeterings consumes
            // it.
            var distributionSectionMeterList = balanceGroups.SelectMany(balanceGroup => balanceGroup.GroupBase.GetAgentsFromBalanceGroup());
            var channelDescriptions = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
            SubstationMeterings = ReportHelper.GetMeterings(distributionSectionMeterList, channelDescriptions, substationStartTime, reportHandler.DateHandler.EndTime);

            #endregion


            #region Создание печатной таблицы

            var workBook = new Workbook();

            Worksheet sheet = workBook.Worksheets.Add();

            var formatValue = new CellValueFormat(reportHandler.GetStringAccuracyFormat());

            CreateSheetTop(sheet, reportHandler);   // Добавление верхней и левой границы таблиц
            // CreateSheetTop writes rows 0 and 2, so the first group starts right below the
            // heading row.
            int currentRow = sheet.UsedCellRange.RowCount;

            foreach (var balanceGroup in balanceGroups)
            {
                // The group name sits on the first row of its first channel block.
                sheet.Cells[currentRow, 0].SetValue(ValidCell(balanceGroup.Name));

                foreach (var channel in channelDescriptions)
                {
                    // The 1-based sheet row of the first plus meter, used in the SUM below.
                    int firstConsumerRow = currentRow + 1;
                    foreach (var meter in balanceGroup.PlusMeters)
                    {
                        // Address and subscriber columns stay empty for meters without a
                        // connection point or subscriber; channel, number and value are still
                        // written.
                        if (meter.ConnectionPoint != null && meter.ConnectionPoint.Subscriber != null)
                        {
                            sheet.Cells[currentRow, 3].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Contract.Name));
                            sheet.Cells[currentRow, 4].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Settlement.Name));
                            sheet.Cells[currentRow, 5].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Street.Name));
                            sheet.Cells[currentRow, 6].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Building.Name));
                            sheet.Cells[currentRow, 7].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Flat.Name));
                            sheet.Cells[currentRow, 9].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Name));
                        }

                        sheet.Cells[currentRow, 2].SetValue("=\"" + channel.Type.Description() + " (" + channel.IntervalType.Description() + ")\"");
                        // A formula string literal keeps the meter number as text.
                        sheet.Cells[currentRow, 8].SetValue("=\"" + meter.MeterNumber + "\"");
                        sheet.Cells[currentRow, 10].SetFormat(formatValue);
                        // Sum of this meter agent's meterings on this channel; 0 when none match.
                        sheet.Cells[currentRow, 10].SetValue(GetSumMetering(meter.Agent.Id, channel));
                        currentRow++;
                    }
                    // After the loop, the 0-based currentRow equals the 1-based row of the last
                    // plus meter, so K{first}:K{currentRow} covers exactly the plus rows, and the
                    // total goes in column B of that last row. Example: a block starting at
                    // 0-based row 3 with two plus meters fills Excel rows 4–5, and B5 gets
                    // =SUM(K4:K5).
                    sheet.Cells[currentRow - 1, 1].SetFormat(formatValue);
                    sheet.Cells[currentRow - 1, 1].SetValue("=SUM(K" + firstConsumerRow + ":K" + (currentRow) + ")");

                    // The same number as the 1-based row holding the B total (5 in the example),
                    // which the imbalance formulas reference; as a 0-based index it is also the
                    // first minus-meter row.
                    int firstNetworkCompanyRow = currentRow;

                    // Minus meters follow directly, with the same columns as the plus meters.
                    foreach (var meter in balanceGroup.MinusMeters)
                    {
                        if (meter.ConnectionPoint != null && meter.ConnectionPoint.Subscriber != null)
                        {
                            sheet.Cells[currentRow, 3].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Contract.Name));
                            sheet.Cells[currentRow, 4].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Settlement.Name));
                            sheet.Cells[currentRow, 5].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Street.Name));
                            sheet.Cells[currentRow, 6].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Building.Name));
                            sheet.Cells[currentRow, 7].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Flat.Name));
                            sheet.Cells[currentRow, 9].SetValue(ValidCell(meter.ConnectionPoint.Subscriber.Name));
                        }
                        sheet.Cells[currentRow, 2].SetValue("=\"" + channel.Type.Description() + " (" + channel.IntervalType.Description() + ")\"");
                        sheet.Cells[currentRow, 8].SetValue("=\"" + meter.MeterNumber + "\"");
                        sheet.Cells[currentRow, 10].SetFormat(formatValue);
                        sheet.Cells[currentRow, 10].SetValue(GetSumMetering(meter.Agent.Id, channel));
                        currentRow++;
                    }
                    // Total row for the minus meters: with three of them on Excel rows 6–8, this
                    // is Excel row 9, and K9 =SUM(K6:K8).
                    sheet.Cells[currentRow, 8].SetValue("=\" Итого \"");
                    sheet.Cells[currentRow, 10].SetFormat(formatValue);
                    sheet.Cells[currentRow, 10].SetValue("=SUM(K" + (firstNetworkCompanyRow + 1) + ":K" + currentRow + ")");

                    sheet.Cells[currentRow, 11].SetFormat(formatValue);
                    // Imbalance is the plus total minus the minus total, e.g. L9 =B5-K9; the next
                    // cell divides it by the plus total, M9 =L9/B5, shown as a percentage.
                    sheet.Cells[currentRow, 11].SetValue("=B" + firstNetworkCompanyRow + "-K" + (currentRow + 1));
                    sheet.Cells[currentRow, 12].SetFormat(new CellValueFormat("0.00%"));
                    sheet.Cells[currentRow, 12].SetValue("=L" + (currentRow + 1) + "/B" + (firstNetworkCompanyRow));

                    // The next channel starts directly after the total row; the extra increment
                    // after the channel loop leaves one blank row between groups.
                    currentRow++;
                }
                currentRow++;
            }
            #endregion

            sheet.AutoFit();
            LogManager.GetCurrentClassLogger().Trace("Подготовленно " + sheet.Rows.Count + " строк в таблице данных");


            LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportType.Description() + "\" оконченна");
            return workBook;
        }

        /// <summary>
        /// Возвращает сумму измерений для счетчика.
        /// </summary>
        /// <param name="id">id сущности для которой считается сумма</param>
        /// <param name="channel">Канал для которого нужно выполнить подсчет</param>
        /// <returns>Рассчетная сумма измерений</returns>
        public double GetSumMetering(Int32 id, ChannelDescription channel)
        {
            // Matches the object id and both the channel's Type and IntervalType; null values are
            // skipped, and no match gives 0.
            return SubstationMeterings
                .Where(metering => metering.IdObject == id && metering.IntervalType == channel.IntervalType && metering.Type == channel.Type)
                .Sum(metering => metering.Value) ?? 0;
        }

        /// <summary>
        /// Sums over a set of object ids and compares the whole channel with object.Equals, so the
        /// result depends on how a metering's Channel equals the given ChannelDescription, not on
        /// Type and IntervalType separately.
        /// </summary>
        public double GetSumMetering(IEnumerable<int> ids, ChannelDescription channel)
        {
            return SubstationMeterings
                .Where(metering => ids.Contains(metering.IdObject) && Equals(metering.Channel, channel))
                .Sum(metering => metering.Value) ?? 0;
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
            // Row 0 holds the period and generation time, row 1 is left empty, and row 2 holds the
            // thirteen headings GetData fills; its formulas use columns B, K, L and M.
            sheet.SetName(handler);

            sheet.Cells[0, 0].SetValue("Период:");
            sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
            sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));

            sheet.Cells[0, 4].SetValue("Дата создания:");
            sheet.Cells[0, 5].SetValue(handler.GenerationTime.ToString("G"));

            sheet.Cells[2, 0].SetValue("Наименование КТП");
            sheet.Cells[2, 1].SetValue("Расход по КТП, КВтч");
            sheet.Cells[2, 2].SetValue("Тип энергии");
            sheet.Cells[2, 3].SetValue("Номер лицевого счета");
            sheet.Cells[2, 4].SetValue("Населенный пункт");
            sheet.Cells[2, 5].SetValue("Улица");
            sheet.Cells[2, 6].SetValue("Дом");
            sheet.Cells[2, 7].SetValue("Квартира");
            sheet.Cells[2, 8].SetValue("SN счетчика");
            sheet.Cells[2, 9].SetValue("ФИО потребителя");
            sheet.Cells[2, 10].SetValue("Расход потребителя, КВтч");
            sheet.Cells[2, 11].SetValue("Небаланс, КВтч");
            sheet.Cells[2, 12].SetValue("% небаланса");
            sheet.SetBorders();
        }

        #endregion
    }
}
