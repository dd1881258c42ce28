/*
 * Builds a one-sheet workbook with a start reading, an end reading and total consumption for each
 * subscriber and energy channel over the report period. GetData takes connection points from the
 * user's selection, or from all objects with definition id 600035 when there is none. It loads
 * each point's meter and subscriber, then queries absolute readings and relative consumption
 * values for each selected channel. CreateSheetTop writes the header into rows 0 and 1. Data rows
 * are then appended channel by channel, one per point that has both a subscriber and a meter.
 */
using Grid;
using Grid.Measures;
using NLog;
using ReportLibrary.Tree;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Type = Grid.Measures.Type;

namespace ReportLibrary.Reports.NextGenPTKReports
{
	public class ConsumerActReport : ReportExtended
	{
		/// <summary>
		/// Sets the report's catalogue properties; the list below holds every metering type this
		/// report offers for selection.
		/// </summary>
		public ConsumerActReport()
		{
			ReportType = ReportsTypes.ConsumersAct;
			IsHaveSelectibleObjects = true;
			ObjectFilter = new AdminFilter();
			TargetObject = ObjectConsts.LODevice;
			AllowedApp = ReportsApp.NextGenPTK;
			IsHaveIntervalTypeParameter = true;
			AllowedMeteringTypes = new List<Type>
			{
				Type.ActiveE1P, 
				Type.ActiveE2P, 
				Type.ActiveE3P,
				Type.ActiveE4P,
				Type.ReactiveE1P,
				Type.ReactiveE1U,
				Type.ReactiveE1N,
				Type.ActiveP1P,
				Type.ReactiveE2P,
				Type.ReactiveE2U,
				Type.ReactiveE2N,
				Type.ActiveP2P,
				Type.ReactiveE3P,
				Type.ReactiveE3U,
				Type.ReactiveE3N,
				Type.ActiveP3P,
				Type.ReactiveE4P,
				Type.ReactiveE4U,
				Type.ReactiveE4N,
				Type.ActiveP4P
			};
			IsConsumptionCollapsed = true;
			IsCanSaved = true;
		}

		public override Workbook GetData(ReportHandler reportHandler)
		{
			LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportsExt.Description(ReportType) + "\"");
			LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");
			List<IObjectBase> list = new List<IObjectBase>();
			// An empty selection and a missing selection both fall back to the definition-id
			// lookup, so the report runs on the whole address space unless the user picked
			// something that resolves to at least one point.
			if (reportHandler.CheckedObjects != null)
			{
				list = new List<IObjectBase>(ReportHelper.GetConnectionPointsFromSelect(reportHandler.CheckedObjects));
			}
			if (list.Count == 0 || reportHandler.CheckedObjects == null)
			{
				list = new List<IObjectBase>(ReportStorage.ReportAddressSpace.ObjectsByDefinitionId(600035));
			}
			LogManager.GetCurrentClassLogger().Trace("Полученно " + list.Count + " объектов");
			List<Metering> list2 = new List<Metering>();
			List<Metering> list3 = new List<Metering>();
			// Points go into a HashSet so that each one is processed once, to the extent that
			// ReportConnectionPoint equality treats repeated source objects as equal.
			HashSet<ReportConnectionPoint> hashSet = new HashSet<ReportConnectionPoint>();
			foreach (IObjectBase objectBase in list)
			{
				hashSet.Add(new ReportConnectionPoint(objectBase));
			}
			// GetMeter and GetSubscriber must run before the row loop, which reads Subscriber and
			// ConnectionPoint.Meter and skips points where either stays null.
			foreach (ReportConnectionPoint reportConnectionPoint in hashSet)
			{
				reportConnectionPoint.GetMeter();
				reportConnectionPoint.GetSubscriber();
			}
			ObservableCollection<ChannelDescription> observableCollection = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
			if (observableCollection != null)
			{
				// Each channel issues two queries over all points. Absolute readings start at
				// StartTime itself, so the value stamped exactly at the period start can serve as
				// the opening reading. Relative values start one second later.
				foreach (ChannelDescription channelDescription in observableCollection)
				{
					list2.AddRange(ReportHelper.GetMeterings((from conpoint in hashSet
					select conpoint.ConnectionPointObject), new Type[]
					{
						channelDescription.Type
					}, channelDescription.IntervalType, ValueInterpretation.Absolute, reportHandler.DateHandler.StartTime, reportHandler.DateHandler.EndTime));
					list3.AddRange(ReportHelper.GetMeterings((from conpoint in hashSet
					select conpoint.ConnectionPointObject), new Type[]
					{
						channelDescription.Type
					}, channelDescription.IntervalType, ValueInterpretation.Relative, reportHandler.DateHandler.StartTime.AddSeconds(1.0), reportHandler.DateHandler.EndTime));
				}
			}
			LogManager.GetCurrentClassLogger().Trace("Полученно " + list2.Count<Metering>() + " измерений для показаний");
			LogManager.GetCurrentClassLogger().Trace("Полученно " + list3.Count<Metering>() + " измерений для потреблений");
			Workbook workbook = new Workbook();
			Worksheet worksheet = workbook.Worksheets.Add();
			CellValueFormat format = new CellValueFormat("dd.mm.yyyy hh:mm:ss");
			CellValueFormat format2 = new CellValueFormat(reportHandler.GetStringAccuracyFormat());
			CreateSheetTop(worksheet, reportHandler);
			// The header occupies rows 0 and 1, so data normally begins at row 2.
			int num = worksheet.UsedCellRange.RowCount;
			// Both lists are filled only inside the non-null branch above, so passing this check
			// also means observableCollection is not null.
			if (list3.Count != 0 && list2.Count != 0)
			{
				foreach (ChannelDescription channel in observableCollection)
				{
					foreach (ReportSubscriber subscriber in from conpoint in hashSet
					select conpoint.Subscriber)
					{
						if (subscriber != null && subscriber.ConnectionPoint.Meter != null)
						{
							worksheet.Cells[num, 0].SetValue(ValidCell(subscriber.Contract.Name));
							worksheet.Cells[num, 1].SetValue("=\"" + ReportsExt.Description(channel.Type) + "(" + ReportsExt.Description(channel.IntervalType) + ")\"");
							// The opening reading must end exactly at StartTime and the closing
							// one exactly at EndTime. A missing reading is written as 0.0 rather
							// than left blank.
							Metering startMetering = list2.FirstOrDefault((Metering indication) => indication.IdObject == subscriber.ConnectionPoint.ConnectionPointObject.Id && indication.ValueInterpretation == ValueInterpretation.Absolute && indication.IntervalType == channel.IntervalType && indication.Type == channel.Type && indication.TimeEnd == reportHandler.DateHandler.StartTime);
							worksheet.Cells[num, 2].SetFormat(format2);
							worksheet.Cells[num, 2].SetValue((startMetering != null) ? startMetering.Value.GetValueOrDefault() : 0.0);
							Metering endMetering = list2.LastOrDefault((Metering indication) => indication.IdObject == subscriber.ConnectionPoint.ConnectionPointObject.Id && indication.ValueInterpretation == ValueInterpretation.Absolute && indication.IntervalType == channel.IntervalType && indication.Type == channel.Type && indication.TimeEnd == reportHandler.DateHandler.EndTime);
							worksheet.Cells[num, 3].SetFormat(format2);
							worksheet.Cells[num, 3].SetValue((endMetering != null) ? endMetering.Value.GetValueOrDefault() : 0.0);
							// Consumption is the sum of every relative value for this point and
							// channel. Null values are skipped and an empty match sums to 0; for
							// example, values 1.5, null and 2.0 give 3.5.
							worksheet.Cells[num, 4].SetValue((from metering in list3
							where metering.IdObject == subscriber.ConnectionPoint.ConnectionPointObject.Id && metering.IntervalType == channel.IntervalType && metering.Type == channel.Type
							select metering).Sum((Metering metering) => metering.Value).GetValueOrDefault());
							if (subscriber.ConnectionPoint.Meter.Agent != null)
							{
								// The =\"...\" form stores the value as a text formula, so it
								// displays as text. "1" is passed as the fallback coefficient, and
								// the cell stays empty when the meter has no agent.
								worksheet.Cells[num, 5].SetValue("=\"" + subscriber.ConnectionPoint.Meter.Agent.Get<string>(PropertyConsts.Skzi_MTransformCoefId, "1") + "\"");
							}
							worksheet.Cells[num, 6].SetValue(ValidCell(subscriber.Settlement.Name));
							worksheet.Cells[num, 7].SetValue(ValidCell(subscriber.Street.Name));
							worksheet.Cells[num, 8].SetValue(subscriber.Building.Name);
							worksheet.Cells[num, 9].SetValue(ValidCell(subscriber.Flat.Name));
							worksheet.Cells[num, 10].SetValue("=\"" + subscriber.ConnectionPoint.Meter.MeterNumber + "\"");
							worksheet.Cells[num, 11].SetValue(subscriber.Name);
							num++;
						}
					}
				}
			}
			ReportsExt.AutoFit(worksheet);
			LogManager.GetCurrentClassLogger().Trace("Подготовленно " + worksheet.Rows.Count + " строк в таблице данных");
			LogManager.GetCurrentClassLogger().Info("Подготовка данных для отчета \"" + ReportsExt.Description(ReportType) + "\" оконченна");
			return workbook;
		}

		/// <summary>
		/// Row 0 holds the period bounds and the creation time. Row 1 holds twelve headers whose
		/// order matches the columns GetData fills in each data row.
		/// </summary>
		private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
		{
			ReportsExt.SetName(sheet, handler);
			sheet.Cells[0, 1].SetValue("Период:");
			sheet.Cells[0, 2].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
			sheet.Cells[0, 3].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));
			sheet.Cells[0, 4].SetValue("Дата создания:");
			sheet.Cells[0, 5].SetValue("по " + handler.GenerationTime.ToString("G"));
			sheet.Cells[1, 0].SetValue("Лицевой счет");
			sheet.Cells[1, 1].SetValue("Тип энергии");
			sheet.Cells[1, 2].SetValue("Показания на начало, КВтч");
			sheet.Cells[1, 3].SetValue("Показания на конец, КВтч");
			sheet.Cells[1, 4].SetValue("Расход, КВтч");
			sheet.Cells[1, 5].SetValue("Коэффициент трансформации");
			sheet.Cells[1, 6].SetValue("Населенный пункт");
			sheet.Cells[1, 7].SetValue("Улица");
			sheet.Cells[1, 8].SetValue("Дом");
			sheet.Cells[1, 9].SetValue("Квартира");
			sheet.Cells[1, 10].SetValue("Номер счетчика");
			sheet.Cells[1, 11].SetValue("ФИО потребителя");
			ReportsExt.SetBorders(sheet);
		}
	}
}
