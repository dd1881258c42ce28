namespace Melnoro.ViewModel.PageViewModels.Service
{
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using Dialogs;
	using Grid;
	using Melnoro.CfgFiles.Common.Addressing;
	using Melnoro.Model.KP;
	using Melnoro.Model.KP.Task;
	using Melnoro.Model.Models;
	using Melnoro.Model.Services;
	using Melnoro.Model.Services.Addressing;
	using Melnoro.ViewModel.DialogViewModels;
	using ReportLibrary;

	/// <summary>
	/// Отчеты сервиса: состав системы (паспорт), адреса объектов информации и информационные
	/// каналы выбранного контроллера. Данные отчета - таблица с колонками, которые читает отчет
	/// библиотеки отчетов (ReportLibrary).
	/// </summary>
	public partial class ServiceViewModel
	{
		private ICommand _reportSystemCompCommand;
		private ICommand _reportAddressCommand;
		private ICommand _reportMeasuresCommand;

		/// <summary> Отчет "Паспорт системы" </summary>
		public ICommand ReportSystemCompCommand => _reportSystemCompCommand ?? (_reportSystemCompCommand = new MelnoroCommand(ReportSystemComp, () => CanController(FuncAccessUser.ReadController)));

		/// <summary> Отчет "Адреса объектов информации" </summary>
		public ICommand ReportAddressCommand => _reportAddressCommand ?? (_reportAddressCommand = new MelnoroCommand(() => ReportAddressing(ReportsTypes.UsingAddress), () => CanController(FuncAccessUser.ReadController)));

		/// <summary> Отчет "Информационные каналы" </summary>
		public ICommand ReportMeasuresCommand => _reportMeasuresCommand ?? (_reportMeasuresCommand = new MelnoroCommand(() => ReportAddressing(ReportsTypes.Measures), () => CanController(FuncAccessUser.ReadController)));

		private void ReportSystemComp()
		{
			ShowReport(ReportsTypes.SystemPassort, SystemPassportTable(SelectedController));
		}

		/// <summary>
		/// Адресация контроллера по таблицам (AddressingComparisonService) становится отчетом.
		/// </summary>
		private void ReportAddressing(ReportsTypes type)
		{
			var controller = SelectedController;
			var service = new AddressingComparisonService(Locator, controller, null);
			var vm = new ServiceWorkProgressViewModel("Формирование адресации контроллера", ConnectionString(controller), service, false);
			var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config
			{
				AutoClosePropertyName = vm.AutoClosePropertyName,
				ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
				UseButtonOkAsCancel = true,
				CancelHandler = () => vm.StopService()
			});
			vm.Cleanup();
			if (result == MessageBoxResult.Cancel || service.KPAddressingData == null)
				return;
			ShowReport(type, AddressingTable(service.KPAddressingData));
		}

		private void ShowReport(ReportsTypes type, DataTable table)
		{
			var report = ReportStorage.CreateViewModel(ReportsApp.Melnoro, Locator.GetInstance<IAddressSpace>(), type, table);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, report, type.Description(), new Config { CanResizeWindow = true });
		}

		private static DataTable NewTable(params string[] columns)
		{
			var table = new DataTable();
			foreach (var column in columns)
				table.Columns.Add(column, typeof(string));
			return table;
		}

		/// <summary>
		/// Паспорт системы: первая строка - контроллер, затем по строке на счетчик ("meter") и на
		/// канал связи с центром ("server").
		/// </summary>
		internal static DataTable SystemPassportTable(Controller controller)
		{
			var table = NewTable("ControllerName", "ControllerType", "ControllerIP", "ControllerIPReserv", "ControllerMAC", "ControllerMACReserv",
				"IS_HotReserveActive", "IS_TYPE", "ModuleName", "ModuleChannel", "AddressDev", "ModuleType", "ModuleSerial", "TT", "TH", "CoeffIK",
				"ASDU", "TypeServ", "IP_Centr", "IP_Centr2", "IP_Port", "AdressModul_Subb");
			var agent = controller.Agent;
			var row = table.NewRow();
			row["ControllerName"] = controller.NameView;
			row["ControllerType"] = controller.NameType();
			row["ControllerIP"] = agent.Host;
			row["ControllerIPReserv"] = agent.HostMP2;
			row["ControllerMAC"] = agent.MACAddress;
			row["ControllerMACReserv"] = string.Empty;
			row["IS_HotReserveActive"] = controller.HotReserveActive ? "true" : "false";
			row["IS_TYPE"] = "controller";
			table.Rows.Add(row);

			foreach (var agentMeter in controller.Agents<AgentMeter>())
			{
				var meter = agentMeter.Device as Meter;
				row = table.NewRow();
				row["IS_TYPE"] = "meter";
				row["ModuleName"] = agentMeter.NameView;
				row["ModuleChannel"] = agentMeter.Parent?.NameView ?? string.Empty;
				row["ModuleType"] = meter?.NameType() ?? string.Empty;
				row["ModuleSerial"] = meter?.SerialNumber ?? string.Empty;
				row["TT"] = meter == null ? string.Empty : meter.KoefficientI.ToString(CultureInfo.CurrentCulture);
				row["TH"] = meter == null ? string.Empty : meter.KoefficientU.ToString(CultureInfo.CurrentCulture);
				table.Rows.Add(row);
			}

			foreach (var center in controller.Channels.Centers)
			{
				row = table.NewRow();
				row["IS_TYPE"] = "server";
				row["ModuleName"] = center.NameView;
				row["ModuleChannel"] = center.NameProtocol;
				row["TypeServ"] = center.NameType;
				row["IP_Centr"] = center.Host?.Value?.ToString() ?? string.Empty;
				row["IP_Centr2"] = center.Host2?.Value?.ToString() ?? string.Empty;
				table.Rows.Add(row);
			}
			return table;
		}

		/// <summary>
		/// Адресация по таблицам: строка начала таблицы (NameChannel), затем по строке на адрес;
		/// адрес, повторенный в таблице, отмечается (IS_COLOR = "yes").
		/// </summary>
		internal static DataTable AddressingTable(AddressingComparisonData data)
		{
			var table = NewTable("NameChannel", "IP_Centr", "IS_COLOR", "AdressObInf", "NameIO", "NoteIO", "InverseIO", "KoefIO", "Device", "Task");
			foreach (var block in data.BlockDatas ?? Enumerable.Empty<AddressingBlockData>())
			{
				var items = (block.AddressingDatas ?? new List<MeasurementAddressingData>()).Where(a => a.Address.HasValue).OrderBy(a => a.Address).ToList();
				var repeated = new HashSet<uint>(items.GroupBy(a => a.Address.Value).Where(g => g.Count() > 1).Select(g => g.Key));
				var first = true;
				foreach (var item in items.DefaultIfEmpty())
				{
					var row = table.NewRow();
					row["NameChannel"] = first ? (object)block.Name : System.DBNull.Value;
					row["IP_Centr"] = string.Empty;
					row["IS_COLOR"] = item != null && repeated.Contains(item.Address.Value) ? "yes" : "no";
					row["AdressObInf"] = item?.Address?.ToString() ?? string.Empty;
					row["NameIO"] = item?.Name ?? string.Empty;
					row["NoteIO"] = item?.Description ?? string.Empty;
					row["InverseIO"] = string.Empty;
					row["KoefIO"] = string.Empty;
					row["Device"] = item?.ModuleName ?? string.Empty;
					row["Task"] = item?.TOIStr ?? string.Empty;
					table.Rows.Add(row);
					first = false;
				}
			}
			return table;
		}
	}
}
