using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using System.Windows.Input;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using Grid;

using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.Services;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels.Addressing.Components;

using MelnoroResources = Common.Strings.Properties.Resources;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
	/// <summary>
	/// Модель ViewModel для работы с таблицами адресации контроллера
	/// </summary>
	public class ControllerAddressingTablesConfigViewModel : PageViewModel, IDisposable
	{
		#region Fields

		/// <summary>
		/// Коллекция ViewModel для каналов связи
		/// </summary>
		private IEnumerable<ChannelAddressingViewModel> _communicationChannels;

		/// <summary>
		/// Команда добавления новой таблицы
		/// </summary>
		private ICommand _addNewTableCommand;

		/// <summary>
		/// Команда дублирования таблицы
		/// </summary>
		private ICommand _duplicateTableCommand;

		/// <summary>
		/// Команда удаления выбранной таблицы
		/// </summary>
		private ICommand _removeSelectedTableCommand;

		/// <summary>
		/// Команда перейти на страницу сопоставления выбранной таблицы
		/// </summary>
		private ICommand _settingUpSelectedTableCommand;

		/// <summary>
		/// Таблица адресации удаляется
		/// </summary>
		private bool _tableIsBeingDeleted = false;

		#endregion

		#region Construction

		/// <summary>
		/// Создает новый экземпляр класса ControllerAddressingTablesConfigViewModel
		/// </summary>
		public ControllerAddressingTablesConfigViewModel(Controller controller)
		{
			Controller = controller;

			Controller.Addressing.TablesChanged +=
				Addressing_TablesChanged;

			ReloadTables();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Контроллер.
		/// </summary>
		public Controller Controller { get; private set; }

		/// <summary>
		/// Таблицы адресации.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<TableAddressing> Tables { get; private set; }

		/// <summary>
		/// Каналы связи.
		/// </summary>
		public IEnumerable<ChannelAddressingViewModel> CommunicationChannels
		{
			get
			{
				return _communicationChannels;
			}
		}

		/// <summary>
		/// Выбранная таблица адресации
		/// </summary>
		public TableAddressing SelectedTable
		{
			get;
			set;
		}

		#endregion

		#region Channel Commands

		#region AddNewTableCommand

		/// <summary>
		/// Команда добавления новой таблицы
		/// </summary>
		public ICommand AddNewTableCommand
		{
			get
			{
				return _addNewTableCommand ??
					(_addNewTableCommand = new MelnoroCommand(AddTable, CanAddTable));
			}
		}

		#endregion

		#region DuplicateTableCommand

		/// <summary>
		/// Команда дублирования таблицы
		/// </summary>
		public ICommand DuplicateTableCommand
		{
			get
			{
				return _duplicateTableCommand ??
					(_duplicateTableCommand = new MelnoroCommand(DuplicateTable, CanDuplicateTable));
			}
		}

		#endregion

		#region SettingUpSelectedTableCommand

		/// <summary>
		/// Команда для перехода на страницу сопоставления выбранной таблицы
		/// </summary>
		public ICommand SettingUpSelectedTableCommand
		{
			get
			{
				return _settingUpSelectedTableCommand ??
					(_settingUpSelectedTableCommand = new MelnoroCommand(SettingUp, SelectedTableExist));
			}
		}

		#endregion

		#region RemoveSelectedTableCommand

		/// <summary>
		/// Команда удаления выбранной таблицы
		/// </summary>
		public ICommand RemoveSelectedTableCommand
		{
			get
			{
				return _removeSelectedTableCommand ??
					(_removeSelectedTableCommand = new MelnoroCommand(RemoveTable, SelectedTableExist));
			}
		}

		#endregion

		#endregion

		#region Override methods

		/// <summary>
		/// ID вида страницы.
		/// </summary>
		internal override PageID ID
		{
			get { return PageID.ControllerAddressingTablesConfig; }
		}

		/// <summary>
		/// Параметры коммуникации с сервером для данного окна.
		/// </summary>
		public override TagID Function
		{
			get { return TagID.Undefined; }
		}

		/// <summary>
		/// Наличие параметра функциональности (в виде отдельного параметра, т.е. без привязки к объекту).
		/// </summary>
		public override bool FunctionSupported(TagID tagID = TagID.Undefined)
		{
			return tagID == Function;
		}

		/// <summary>
		/// Указание перейти к просмотру свойств объекта.
		/// </summary>
		/// <param name="object">Объект для просмотра.</param>
		/// <param name="propertyType">Режим просмотра: настройки, аналогово или дискретные.</param>
		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		#endregion

		/// <summary>
		/// Перезагрузка доступных для выбора каналов связи.
		/// </summary>
		private void ReloadAddressingChannels()
		{
			// Old view models are unhooked before being dropped so they do not keep calling back
			// into this page.
			if (!_communicationChannels.IsNullOrEmpty())
			{
				foreach (var channel in _communicationChannels)
				{
					if (channel != null)
						channel.AddressingTypeChanged -= ChannelAddressing_AddressingTypeChanged;
				}
			}

			_communicationChannels = null;

			var newCommunicationChannels = new List<ChannelAddressingViewModel>();

			var agents = Controller.Agents<AgentServer>();

			if (!Controller.Channels.Centers.IsNullOrEmpty())
			{
				foreach (var center in Controller.Channels.Centers)
				{
					// Only centres that have a matching agent get a row; the rest are skipped.
					var agent = agents.FirstOrDefault(a => a.Channel == center);
					if (agent != null)
					{
						var newChannel = new ChannelAddressingViewModel(agent);
						if (newChannel != null)
							newChannel.AddressingTypeChanged += ChannelAddressing_AddressingTypeChanged;
						newCommunicationChannels.Add(newChannel);
					}
				}
			}

			_communicationChannels = newCommunicationChannels.ToList();
		}

		/// <summary>
		/// Очистка таблиц адресации
		/// </summary>
		private void ClearTables()
		{
			if (Tables.IsNullOrEmpty())
				return;

			foreach (var t in Tables.ToList())
			{
				t.IdentifierCanChanged -= Table_IdentifierChanged;
			}

			Tables.Clear();
		}

		/// <summary>
		/// Перезагрузка таблиц адресации
		/// </summary>
		private void ReloadTables()
		{
			// While RemoveTable runs, TablesChanged events from the model are ignored; RemoveTable
			// reloads once itself after the flag is cleared.
			if (_tableIsBeingDeleted)
				return;

			// Handlers are detached before the list is refilled so no table is subscribed twice.
			ClearTables();

			if (Tables == null)
				Tables = new System.Collections.ObjectModel.ObservableCollection<TableAddressing>();

			if (!Controller.Addressing.Tables.IsNullOrEmpty())
			{
				foreach (var t in Controller.Addressing.Tables)
				{
					t.IdentifierCanChanged += Table_IdentifierChanged;
					Tables.Add(t);
				}
			}

			ReloadAddressingChannels();

			RaisePropertyChanged(() => CommunicationChannels);
			RaisePropertyChanged(() => Tables);
		}

		/// <summary>
		/// Обработка события изменения типа таблицы адресации.
		/// </summary>
		/// <param name="sender">Отправитель.</param>
		/// <param name="e">Аргументы события.</param>
		private void ChannelAddressing_AddressingTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The list is rebuilt rather than patched, so every row view model is recreated on
			// each type change.
			ReloadAddressingChannels();
			RaisePropertyChanged(() => CommunicationChannels);
		}

		/// <summary>
		/// Обработчик события изменения идентификатора таблицы адресации
		/// </summary>
		/// <param name="sender">Отправитель</param>
		/// <param name="e">Параметр события</param>
		private void Table_IdentifierChanged(object sender, PropertyBaseCanChangedEventArg e)
		{
			// Only acts when the value actually differs.
			if (!e.ValueChanged)
				return;

			var table = sender as TableAddressing;
			if (table == null)
				return;

			//Новый и старый идентификаторы
			int oldIdentifier = System.Convert.ToInt32(e.OldValue);
			int newIdentifier = System.Convert.ToInt32(e.NewValue);

			var tables = Controller.Addressing.Tables;
			if (!tables.IsNullOrEmpty())
			{
				foreach (var t in tables)
				{
					// The change is vetoed if another table already has the number or the number
					// is outside the user-table range; for example, with tables 5 and 6, changing
					// 5 to 6 is refused.
					if ((t != table && newIdentifier == t.Identifier) ||
						!IKPBasis.KP.AddresingTable.IsUserTableID((uint)newIdentifier))
					{
						e.CanChanged = false;
						return;
					}
				}
			}

			//При изменении идентификатора таблицы адресации нужно этот идентификатор также примением к каналам связи.
			var centers = Controller.Channels.Centers;
			if (!centers.IsNullOrEmpty())
			{
				foreach (var center in centers)
				{
					if (center.AddressingTypeValue == oldIdentifier)
						center.AddressingType.Set(newIdentifier);
				}
			}

			ReloadAddressingChannels();
			RaisePropertyChanged(() => CommunicationChannels);
		}

		#region Channel Methods

		/// <summary>
		/// Существует возможность добавления таблиц
		/// </summary>
		private bool CanAddTable()
		{
			// The limit on table count comes from the controller definition's relation with object
			// ID 200507; without that relation no table can be added.
			var res = Controller.Object.Definition.AllRelations().Where(rel => rel.Object.ID == 200507);
			if (res.IsNullOrEmpty())
				return false;

			// With a limit of 4 and 4 tables listed, adding is refused.
			if (res.First().LimitCount <= Tables.Count())
				return false;

			return true;
		}

		/// <summary>
		/// Реализация добавления новой таблицы адресации.
		/// </summary>
		private void AddTable()
		{
			var slowOperation = new SlowOperationIndicatorViewModel("Добавление таблицы адресации",
				() =>
				{
					// Subscribed here because the new table may have been added after ReloadTables
					// ran.
					SelectedTable = Controller.Addressing.AddTable(true);
					SelectedTable.IdentifierCanChanged += Table_IdentifierChanged;
					RaisePropertyChanged(() => CommunicationChannels);
					return true;
				});

			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, slowOperation, 
				slowOperation.Title, System.Windows.MessageBoxButton.OK,
				new Dialogs.Config { AutoClosePropertyName = slowOperation.AutoClosePropertyName, 
					ConfirmButtonTitle = MelnoroResources.Cancel, UseButtonOkAsCancel = true });

			slowOperation.Cleanup();
		}

		/// <summary>
		/// Существует возможность дублирования таблиц
		/// </summary>
		private bool CanDuplicateTable()
		{
			// A duplicate counts toward the same limit as a new table.
			return CanAddTable() && SelectedTable != null;
		}

		/// <summary>
		/// Реализация дублирования выбранной таблицы.
		/// </summary>
		private void DuplicateTable()
		{
			if (SelectedTable == null)
				return;

			var slowOperation = new SlowOperationIndicatorViewModel("Дублирование таблицы адресации - " + SelectedTable.FullName,
				() =>
				{
					var duplicateTable = Controller.Addressing.DuplicateTable(SelectedTable, true);
					// A false result ends the operation without changing the selection.
					if (duplicateTable == null)
						return false;
					duplicateTable.IdentifierCanChanged += Table_IdentifierChanged;
					SelectedTable = duplicateTable;
					return true;
				});

			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, slowOperation, 
				slowOperation.Title, System.Windows.MessageBoxButton.OK,
				new Dialogs.Config { AutoClosePropertyName = slowOperation.AutoClosePropertyName, 
					ConfirmButtonTitle = MelnoroResources.Cancel, UseButtonOkAsCancel = true });

			slowOperation.Cleanup();
		}

		/// <summary>
		/// Реализация перехода на страницу сопоставления выбранной таблицы
		/// </summary>
		private void SettingUp()
		{
			// The matching page shows the tables chosen by its table filter: only the selected
			// table is left chosen there, and that page is opened.
			// Both are tabs of the "Data broadcast" page (DataBroadcastMainViewModel), which is the
			// window's tab.
			var broadcast = Service.GetInstance<ConfigViewModel>().Tabs.OfType<DataBroadcastMainViewModel>().FirstOrDefault();
			var page = broadcast?.Tabs.OfType<AddressingTablesConfigViewModel>().FirstOrDefault();
			if (page == null)
				return;
			// Reading AddressingTable rebuilds the table list together with its filter components.
			if (page.AddressingTable == null)
				return;
			foreach (var component in page.ComponentsTableAddressing ?? Enumerable.Empty<AddressingTableComponentViewModel>())
				component.Use = component.ID == SelectedTable.Identifier;
			broadcast.SelectedTab = page;
		}

		/// <summary>
		/// Проверка на указания SelectedTable
		/// </summary>
		private bool SelectedTableExist()
		{
			return SelectedTable != null;
		}

		/// <summary>
		/// Реализация удаления выбранной таблицы.
		/// </summary>
		private void RemoveTable()
		{
			if (SelectedTable == null)
				return;

			// Suppresses the reload that RemoveTable's TablesChanged would trigger, so the list is
			// not rebuilt while SelectedTable is still set.
			_tableIsBeingDeleted = true;

			// Unsubscribed before removal because ReloadTables only detaches tables still in its
			// list.
			SelectedTable.IdentifierCanChanged -= Table_IdentifierChanged;

			int identifier = SelectedTable.Identifier;

			Controller.Addressing.RemoveTable(identifier);

			SelectedTable = null;

			_tableIsBeingDeleted = false;

			ReloadTables();
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Таблицы адресации
			Controller.Addressing.TablesChanged -=
				Addressing_TablesChanged;
		}

		#endregion

		#region EventHandlers

		private void Addressing_TablesChanged(object sender, EventArgs e)
		{
			ReloadTables();
		}

		#endregion
	}
}
