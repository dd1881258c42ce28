/*
 * Builds a one-sheet workbook that lists every relative consumption value in the period for each
 * subscriber and energy channel. Each value is paired with the absolute reading stamped at the
 * same time. GetData takes connection points from the selection, or from all objects with
 * definition id 600035 when there is none. It loads meters and subscribers, then fetches absolute
 * and relative meterings for each selected channel. CreateSheetTop writes the period and the
 * column headers into rows 0 and 1. Data rows follow, grouped by channel, then subscriber, then
 * metering.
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
	public class ConsumersReport : ReportExtended
	{
		/// <summary>
		/// Sets the report's catalogue properties. The metering types are the same twenty that
		/// ConsumerActReport accepts, added in a different order.
		/// </summary>
		public ConsumersReport()
		{
			ReportType = ReportsTypes.Consumers;
			IsHaveSelectibleObjects = true;
			ObjectFilter = new AdminFilter();
			TargetObject = ObjectConsts.LODevice;
			AllowedApp = ReportsApp.NextGenPTK;
			IsHaveIntervalTypeParameter = true;
			List<Type> list = new List<Type>();
			list.Add(Type.ActiveE1P);
			list.Add(Type.ActiveE2P);
			list.Add(Type.ActiveE3P);
			list.Add(Type.ActiveE4P);
			list.Add(Type.ReactiveE1P);
			list.Add(Type.ReactiveE2P);
			list.Add(Type.ReactiveE3P);
			list.Add(Type.ReactiveE4P);
			list.Add(Type.ReactiveE1U);
			list.Add(Type.ReactiveE2U);
			list.Add(Type.ReactiveE3U);
			list.Add(Type.ReactiveE4U);
			list.Add(Type.ReactiveE1N);
			list.Add(Type.ReactiveE2N);
			list.Add(Type.ReactiveE3N);
			list.Add(Type.ReactiveE4N);
			list.Add(Type.ActiveP1P);
			list.Add(Type.ActiveP2P);
			list.Add(Type.ActiveP3P);
			list.Add(Type.ActiveP4P);
			AllowedMeteringTypes = list;
			IsConsumptionCollapsed = true;
			IsCanSaved = true;
		}

		/// <summary>
		/// One row is written per relative value rather than per subscriber, so a subscriber can
		/// fill many rows per channel. When nothing is found, the sheet keeps only its header rows.
		/// </summary>
		public override Workbook GetData(ReportHandler reportHandler)
		{
			LogManager.GetCurrentClassLogger().Info("Отчет \"" + ReportsExt.Description(ReportType) + "\"");
			LogManager.GetCurrentClassLogger().Info("Подготовка данных отчетом");
			List<IObjectBase> list = new List<IObjectBase>();
			if (reportHandler.CheckedObjects != null)
			{
				list = new List<IObjectBase>(ReportHelper.GetConnectionPointsFromSelect(reportHandler.CheckedObjects));
			}
			// An empty selection and a missing selection both fall back to the definition-id
			// lookup.
			if (list.Count == 0 || reportHandler.CheckedObjects == null)
			{
				list = new List<IObjectBase>(ReportStorage.ReportAddressSpace.ObjectsByDefinitionId(600035));
			}
			LogManager.GetCurrentClassLogger().Trace("Полученно " + list.Count + " объектов");
			List<Metering> list2 = new List<Metering>();
			List<Metering> list3 = new List<Metering>();
			// The HashSet processes each point once, to the extent that ReportConnectionPoint
			// equality treats repeated source objects as equal.
			HashSet<ReportConnectionPoint> hashSet = new HashSet<ReportConnectionPoint>();
			foreach (IObjectBase objectBase in list)
			{
				hashSet.Add(new ReportConnectionPoint(objectBase));
			}
			// These calls must precede the row loop, which reads Subscriber and
			// ConnectionPoint.Meter.
			foreach (ReportConnectionPoint reportConnectionPoint in hashSet)
			{
				reportConnectionPoint.GetMeter();
				reportConnectionPoint.GetSubscriber();
			}
			ObservableCollection<ChannelDescription> observableCollection = ReportMeteringChannelLoader.ConvertCheckedOrAllToChannelDescriptions(reportHandler.MeterProfiles);
			// Both queries start one second after StartTime. Readings and consumption values are
			// later matched on identical TimeEnd, so both must cover the same window.
			DateTime dateTime = reportHandler.DateHandler.StartTime.AddSeconds(1.0);
			if (observableCollection != null)
			{
				foreach (ChannelDescription channelDescription in observableCollection)
				{
					list2.AddRange(ReportHelper.GetMeterings((from conpoint in hashSet
					select conpoint.ConnectionPointObject), new Type[]
					{
						channelDescription.Type
					}, channelDescription.IntervalType, ValueInterpretation.Absolute, dateTime, reportHandler.DateHandler.EndTime));
					list3.AddRange(ReportHelper.GetMeterings((from conpoint in hashSet
					select conpoint.ConnectionPointObject), new Type[]
					{
						channelDescription.Type
					}, channelDescription.IntervalType, ValueInterpretation.Relative, dateTime, reportHandler.DateHandler.EndTime));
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
			// Rows are written only when both lists have values; each channel, subscriber and
			// metering combination adds one row.
			if (list3.Count != 0 && list2.Count != 0 && observableCollection != null)
			{
				foreach (ChannelDescription channel in observableCollection)
				{
					foreach (ReportSubscriber subscriber in from conpoint in hashSet
					select conpoint.Subscriber)
					{
						// A null subscriber and a subscriber without a meter are filtered out.
						if (subscriber != null && subscriber.ConnectionPoint.Meter != null)
						{
							// ToList collects this subscriber's matches for the channel before any
							// cell is written. Rows keep the order in which GetMeterings returned
							// the values.
							foreach (Metering metering in (from consumption in list3
							where consumption.IdObject == subscriber.ConnectionPoint.ConnectionPointObject.Id && consumption.ValueInterpretation == ValueInterpretation.Relative && consumption.IntervalType == channel.IntervalType && consumption.Type == channel.Type
							select consumption).ToList<Metering>())
							{
								worksheet.Cells[num, 0].SetValue(ValidCell(subscriber.Contract.Name));
								worksheet.Cells[num, 1].SetValue(ValidCell(subscriber.Settlement.Name));
								worksheet.Cells[num, 2].SetValue(ValidCell(subscriber.Street.Name));
								worksheet.Cells[num, 3].SetValue(subscriber.Building.Name);
								worksheet.Cells[num, 4].SetValue(ValidCell(subscriber.Flat.Name));
								worksheet.Cells[num, 5].SetValue("=\"" + subscriber.ConnectionPoint.Meter.MeterNumber + "\"");
								worksheet.Cells[num, 6].SetValue(subscriber.Name);
								worksheet.Cells[num, 7].SetValue("=\"" + ReportsExt.Description(channel.Type) + "(" + ReportsExt.Description(channel.IntervalType) + ")\"");
								worksheet.Cells[num, 8].SetFormat(format);
								// The time is written as a text formula built from
								// DateTime.ToString() in the current culture.
								worksheet.Cells[num, 8].SetValue("=\"" + metering.TimeEnd.ToString() + "\"");
								worksheet.Cells[num, 9].SetFormat(format2);
								// The first absolute reading with the same TimeEnd is used. If
								// there is none, the cell stays empty.
								Metering indicationValue = (from indication in list2
								where indication.IdObject == subscriber.ConnectionPoint.ConnectionPointObject.Id && indication.ValueInterpretation == ValueInterpretation.Absolute && indication.IntervalType == channel.IntervalType && indication.Type == channel.Type && indication.TimeEnd == metering.TimeEnd
								select indication).FirstOrDefault<Metering>();
								if (indicationValue != null)
								{
									// The value is concatenated into text, so a null Value gives
									// empty quotes. Decimals follow the current culture; for
									// example, 12.5 may appear as 12,5.
									worksheet.Cells[num, 9].SetValue("=\"" + indicationValue.Value + "\"");
								}
								worksheet.Cells[num, 10].SetFormat(format2);
								worksheet.Cells[num, 10].SetValue("=\"" + metering.Value + "\"");
								if (subscriber.ConnectionPoint.Meter.Agent != null)
								{
									// "1" is passed as the fallback coefficient, and the cell
									// stays empty when the meter has no agent.
									worksheet.Cells[num, 11].SetValue("=\"" + subscriber.ConnectionPoint.Meter.Agent.Get<string>(PropertyConsts.Skzi_MTransformCoefId, "1") + "\"");
								}
								num++;
							}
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
		/// Row 0 holds the period bounds and the creation time. Row 1 holds twelve headers in the
		/// same column order that GetData fills.
		/// </summary>
		private void CreateSheetTop(Worksheet sheet, ReportHandler handler)
		{
			ReportsExt.SetName(sheet, handler);
			sheet.Cells[0, 0].SetValue("Период:");
			sheet.Cells[0, 1].SetValue("c " + handler.DateHandler.StartTime.ToString("G"));
			sheet.Cells[0, 2].SetValue("по " + handler.DateHandler.EndTime.ToString("G"));
			sheet.Cells[0, 4].SetValue("Дата создания:");
			sheet.Cells[0, 5].SetValue("по " + handler.GenerationTime.ToString("G"));
			sheet.Cells[1, 0].SetValue("Номер лицевого счета");
			sheet.Cells[1, 1].SetValue("Населенный пункт");
			sheet.Cells[1, 2].SetValue("Улица");
			sheet.Cells[1, 3].SetValue("Дом");
			sheet.Cells[1, 4].SetValue("Квартира");
			sheet.Cells[1, 5].SetValue("Номер счетчика");
			sheet.Cells[1, 6].SetValue("ФИО потребителя");
			sheet.Cells[1, 7].SetValue("Тип энергии");
			sheet.Cells[1, 8].SetValue("Время");
			sheet.Cells[1, 9].SetValue("Показания на конец периода, КВтч");
			sheet.Cells[1, 10].SetValue("Расход электроэнергии по счетчику, КВтч");
			sheet.Cells[1, 11].SetValue("Коэффициент трансформации");
			ReportsExt.SetBorders(sheet);
		}
	}
}
