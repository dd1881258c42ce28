using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using GalaSoft.MvvmLight;

using Grid;

using Melnoro.Logic.KP.Channels.AddressingTables;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
	/// <summary>
	/// ViewModel для конфигурирования таблиц адресации
	/// </summary>
	public class ChannelAddressingViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Связь АРМ
		/// </summary>
		private readonly AgentServer _agentServer;

		#region Constructor

		/// <summary>
		/// Конструктор ViewModel для конфигурирования таблиц адресации
		/// </summary>
		/// <param name="agent">АРМ</param>
		public ChannelAddressingViewModel(AgentServer agent)
		{
			// The agent may be null; every later member that reads _agentServer must guard for it,
			// except Channel, NameProtocol, IsNotFixedAddressingTable and AddressingType's getter,
			// which dereference without a check.
			_agentServer = agent;

			if (_agentServer?.Controller?.Addressing != null)
			{
				_agentServer.Controller.Addressing.TablesChanged += Addressing_TablesChanged;
			}

			// Subscribes to every existing table so a rename refreshes AddressingTableName; tables
			// added later are picked up in Addressing_TablesChanged, and Dispose must detach the
			// same set.
			if (_agentServer?.Controller?.Addressing != null && !_agentServer.Controller.Addressing.Tables.IsNullOrEmpty())
			{
				foreach (var table in _agentServer.Controller.Addressing.Tables)
				{
					table.PropertyChanged += Table_PropertyChanged;
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Имя канала
		/// </summary>
		public string ChannelNameID
		{
			get { return Channel == null ? string.Empty : Channel.NameID; }
		}

		/// <summary>
		/// Имя КП
		/// </summary>
		public string ChannelName
		{
			get { return Channel == null ? string.Empty : Channel.Name; }
			set
			{
				// With no agent the name cannot be stored, so no change notification is raised
				// either.
				if (_agentServer == null) return;
				_agentServer.Name = value;
				// Only ChannelNameID is notified here, not ChannelName.
				RaisePropertyChanged("ChannelNameID");
			}
		}

		/// <summary>
		/// Название интерфейса связи
		/// </summary>
		public string InterfaceName
		{
			get { return Channel == null ? string.Empty : Melnoro.IKPBasis.KP.KP_InterfaceConsts.GetName(Channel.SelectInterface); }
		}

		/// <summary>
		/// Название протокола
		/// </summary>
		public string NameProtocol
		{
			get { return Channel.NameProtocol; }
		}

		/// <summary>
		/// Список имен протоколов
		/// </summary>
		public IEnumerable<ChannelProtList> NameProtocolList
		{
			get { return _agentServer?.NameProtocolList; }
		}

		/// <summary>
		/// Выбранный AgentServer NameProtocolList
		/// </summary>
		public int NameProtocolListSelect
		{
			// Falls back to 0 when no agent is attached, so the binding still gets a valid index.
			get { return _agentServer?.NameProtocolListSelect ?? 0; }
			set
			{
				if (_agentServer == null) return;
				// Changing the protocol can change the addressing field and its table, so all
				// dependent properties are re-raised below.
				_agentServer.NameProtocolListSelect = value;
				RaisePropertyChanged("NameProtocolListSelect");
				RaisePropertyChanged("NameProtocol");
				RaisePropertyChanged("AddressingTableName");
				RaisePropertyChanged("IsNotFixedAddressingTable");
			}
		}

		/// <summary>
		/// Поле с таблицей адресации определено?
		/// </summary>
		public bool IsNotFixedAddressingTable
		{
			get { return Channel.AddressingType != null; }
		}

		/// <summary>
		/// Имя поля с таблицей адресации
		/// </summary>
		public string AddressingTableName
		{
			get
			{
				//Определена таблица адресации
				//Если таблица не пользовательская, но ее имя совпадает с именем пользовательской таблицы
				//Покажем полное имя (с номером таблицы)
				if (AddressingTable != null)
				{
					if (!AddressingTable.IsDefaultTable &&  //Если это пользовательская таблица
						ChannelsLogic.IsTableNameExistInDefaultTables(_agentServer, AddressingTable.Name)) //И ее имя существует в списке значений таблиц по умолчанию
						return AddressingTable.FullName;

					//Иначе также пользовательская таблица, но ее имя не совпадает с именами таблиц по умолчанию
					//Или таблица по умолчанию, нас интересует только имя, без номера таблицы адресации
					return AddressingTable.Name;
				}

				if (Channel == null) return string.Empty;

				//Вернем для типа фиксированной таблицы его имя
				if (Channel.AddressingType == null)
				{
					// A negative fixed value cannot be cast to a table kind, so an empty name is
					// returned instead.
					if (Channel.AddressingTypeFixedValue < 0) //Для некоторых протоколов AddressingTypeFixedValue отрицательное
						return string.Empty;
					return Melnoro.IKPBasis.KP.AddresingTable.GetName((Melnoro.IKPBasis.KP.KP_AddresingTable)Channel.AddressingTypeFixedValue);
				}

				// For a selectable field, the name comes from the enum value whose OPCValue
				// matches the current value; with no match the result is empty.
				var definition = Channel.AddressingType.Definition.ValueEnum;
				if (definition != null && definition.Values != null)
				{
					var descriptions = definition.Values.Where(ev => ev.OPCValue == Channel.AddressingTypeValue);
					if (!descriptions.IsNullOrEmpty())
						return descriptions.First().ValueDescription;
				}

				return String.Empty;
			}
		}

		/// <summary>
		/// Тип таблицы адресации
		/// </summary>
		public int AddressingType
		{
			get { return Channel.AddressingTypeValue; }
			set
			{
				// Setting without a channel does nothing and raises no events.
				if (Channel == null) return;
				Channel.AddressingTypeValue = value;
				RaisePropertyChanged("AddressingType");
				RaisePropertyChanged("AddressingTableName");
				// Lets the owning page rebuild its channel list after the table choice changes.
				RaiseAddressingTypeChanged();
			}
		}

		/// <summary>
		/// Словарь значений для типов таблицы адресации
		/// </summary>
		public IDictionary<int, string> AddressingTypeDictionary
		{
			get { return ChannelsLogic.GetAddressingTypeValues(_agentServer); }
		}

		/// <summary>
		/// Выбранная таблица адресации
		/// </summary>
		public TableAddressing AddressingTable
		{
			get
			{
				if (Channel == null) return null;

				var controller = Channel.Parent as Controller;
				if (controller == null) return null;

				// The table is looked up by the channel's AddressingTypeValue, so a renumbered
				// table is found only after channels are moved to the new number.
				return controller.Addressing.GetTable(Channel.AddressingTypeValue);
			}
		}

		#endregion

		#region AddressingTypeChanged

		/// <summary>
		/// Событие изменения типа таблицы адресации.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AddressingTypeChanged;

		/// <summary>
		/// Выбросить событие изменения типа таблицы адресации.
		/// </summary>
		private void RaiseAddressingTypeChanged()
		{
			// Copies the handler first so an unsubscribe between the check and the call cannot
			// null it; the args passed are null.
			var handler = AddressingTypeChanged;
			if (handler != null)
				handler(this, null);
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Уничтожение
		/// </summary>
		public void Dispose()
		{
			if (_agentServer?.Controller?.Addressing != null)
			{
				_agentServer.Controller.Addressing.TablesChanged -= Addressing_TablesChanged;
			}

			// Detaches from the tables present now; a table removed without a Delete event keeps
			// its subscription.
			if (_agentServer?.Controller?.Addressing != null && !_agentServer.Controller.Addressing.Tables.IsNullOrEmpty())
			{
				foreach (var table in _agentServer.Controller.Addressing.Tables)
				{
					table.PropertyChanged -= Table_PropertyChanged;
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Текущий выбранный канал
		/// </summary>
		private ChannelPU Channel
		{
			get { return _agentServer.Channel as ChannelPU; }
		}

		/// <summary>
		/// Обработчик события изменения состава таблиц адресации
		/// </summary>
		/// <param name="sender">Отправитель</param>
		/// <param name="e">Параметры события</param>
		private void Addressing_TablesChanged(object sender, AddressingTableEventArgs e)
		{
			switch (e.State)
			{
				case AddressingTableStates.Added:
					// Add checks for a null table, while Delete assumes one is supplied.
					if (e.TableAddressing != null) e.TableAddressing.PropertyChanged += Table_PropertyChanged;
					break;
				case AddressingTableStates.BeforeDelete:
					e.TableAddressing.PropertyChanged -= Table_PropertyChanged;
					break;
			}
		}

		/// <summary>
		/// Обработчик событий изменения в таблицах адресации
		/// </summary>
		/// <param name="sender">Отправитель</param>
		/// <param name="e">Параметр события</param>
		private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only renames matter, because only names feed the displayed text and the dictionary.
			if (e.PropertyName != "Name") return;

			//Если изменили имя какой-либо таблицы адресации
			if (sender is TableAddressing)
			{
				RaisePropertyChanged("AddressingTableName");
				RaisePropertyChanged("AddressingTypeDictionary");
			}
		}

		#endregion
	}
}
