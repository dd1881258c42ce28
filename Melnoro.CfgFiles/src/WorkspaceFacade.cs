using System;
using Melnoro.Common.Maths;
using Melnoro.Logic.KP.Commands;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Controllers;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles
{
	/// <summary>
	/// Общий класс команд агентов
	/// </summary>
    public class AgentCommand
    {
		/// <summary>
		/// устройство (УСПД или КТС)
		/// </summary>
		public readonly Device Device;

		/// <summary>
		/// переменная
		/// </summary>
		/// <param name="device">устройство (УСПД или КТС)</param>
        public AgentCommand(Device device)
        {
            // Every command needs a device, so a null device is rejected here.
            if (device == null)
                throw new ArgumentNullException("device");

            Device = device;
        }
    }

	/// <summary>
	/// Общий класс команд агентов связанных с СЭЭ
	/// </summary>
    public class AgentCEECommand : AgentCommand
    {
        /// <summary>
        /// переменная
        /// </summary>
        /// <param name="agent">шлюз связи</param>
        public AgentCEECommand(AgentMeter agent) : base(agent.Device)
        {
            // A meter command is allowed only if the agent supports accounting, the agent's device
            // is a Meter, and accounting is enabled on that meter. Otherwise ArgumentException is
            // thrown.
            if (!agent.SupportAccounting())
                throw new ArgumentException(Strings.Properties.Resources.DeviceDoesNotSupportAccountingFunctions);

            var device = Device as Meter;

            if (device == null)
                throw new ArgumentException(Strings.Properties.Resources.DeviceIsNotElectricityMeter);

            if (!device.UseAccounting)
                throw new ArgumentException(Strings.Properties.Resources.DeviceDoesNotHaveAccountingEnabled);
        }
    }

	/// <summary>
	/// Команда агента по сбросу профиля
	/// </summary>
    public class AgentResetProfileCommand : AgentCEECommand
    {
		/// <summary>
		/// Тип сброса
		/// </summary>
		private readonly ProfileResetType _typeReset;

		/// <summary>
		/// переменная
		/// </summary>
		/// <param name="agent">шлюз связи</param>
		/// <param name="typeReset">Тип сброса</param>
        public AgentResetProfileCommand(AgentMeter agent, ProfileResetType typeReset)
            : base(agent)
        {
            _typeReset = typeReset;
        }

		/// <summary>
		/// Строковое представление команды
		/// </summary>
		/// <returns></returns>
        public override string ToString()
        {
            var device = Device as Meter;
            // If the meter has no CEE, there is no ID to send, so the command string is empty.
            if (device != null && device.CEE != null)
                return ControllerUtilsCommands.SPVISResetProfile(device.CEE.ID_CEE, (int)_typeReset);

            return String.Empty;
        }
    }

	/// <summary>
	/// Команда агента по синхронизации времени
	/// </summary>
    public class AgentSyncTimeCommand : AgentCEECommand
    {
		/// <summary>
		/// переменная
		/// </summary>
		/// <param name="agent">шлюз связи</param>
	    public AgentSyncTimeCommand(AgentMeter agent)
		    : base(agent)
	    {
	    }

		/// <summary>
		/// Строковое представление команды
		/// </summary>
		/// <returns></returns>
	    public override string ToString()
	    {
			var device = Device as Meter;
			if (device != null && device.CEE != null)
				return ControllerUtilsCommands.SPVISSyncTime(device.CEE.ID_CEE);

			return String.Empty;
	    }
    }

	/// <summary>
	/// Команда агента по сбросу книги событий
	/// </summary>
    public class AgentResetEventLogCommand : AgentCEECommand
    {
		/// <summary>
		/// переменная
		/// </summary>
		/// <param name="agent">шлюз связи</param>
	    public AgentResetEventLogCommand(AgentMeter agent) 
		    : base(agent)
	    {
	    }

		/// <summary>
		/// Строковое представление команды
		/// </summary>
		/// <returns></returns>
	    public override string ToString()
	    {
			var device = Device as Meter;
			if (device != null && device.CEE != null)
				return ControllerUtilsCommands.SPVISResetEventLog(device.CEE.ID_CEE);

			return String.Empty;
	    }
    }

	/// <summary>
	/// Команды агента контроллера
	/// </summary>
    public class GetCurrentDataCommand : AgentCommand
    {
		/// <summary>
		/// флаг изменения данных
		/// </summary>
		private readonly bool _changedData;

		/// <summary>
		/// переменная
		/// </summary>
		/// <param name="agent">шлюз связи</param>
		/// <param name="changedData">флаг того, что записан первый файл или прошло какое-то время, нужно передать все данные без учета изменений</param>
        public GetCurrentDataCommand(AgentController agent, bool changedData)
            : base(agent.Physical)
        {
            // A value of true asks for all data, not only the changes.
            _changedData = changedData;
        }

		/// <summary>
		/// Строковое представление команды
		/// </summary>
		/// <returns></returns>
        public override string ToString()
        {
            return ControllerUtilsCommands.MelnoroCollectCurrentData(_changedData);
        }
    }

	/// <summary>
	/// Команды агента контроллера
	/// </summary>
    public class GetCurrentDataSelectedCommand : AgentCommand
    {
		/// <summary>
		/// флаг изменения данных
		/// </summary>
		private readonly bool _changedData;

		/// <summary>
		/// канал
		/// </summary>
		private readonly int _channel;

		/// <summary>
		/// группа
		/// </summary>
		private readonly int _group;

		/// <summary>
		/// Признак того, что канал не указан
		/// </summary>
        public const int NonChannel = 0xFF;

		/// <summary>
		/// Признак того, что выбираем все группы
		/// </summary>
		public const int AllGroups = 0xFF;

	    /// <summary>
	    /// переменная
	    /// </summary>
	    /// <param name="agent">шлюз связи</param>
	    /// <param name="changedData">флаг того, что записан первый файл или прошло какое-то время, нужно передать все данные без учета изменений</param>
		public GetCurrentDataSelectedCommand(AgentController agent, bool changedData, int channel, int group)
            : base(agent.Physical)
        {
            _changedData = changedData;
			_channel = channel;
			_group = group;
        }

		/// <summary>
		/// Строковое представление команды
		/// </summary>
		/// <returns></returns>
	    public override string ToString()
	    {
			return ControllerUtilsCommands.MelnoroCollectCurrentData(_changedData, _channel, _group);
	    }
    }

	/// <summary>
	/// Команда телеуправления
	/// </summary>
	public class TelecontrolCommand : AgentCommand
	{
		/// <summary>
		/// Выход
		/// </summary>
		private readonly InputOutput _output;

		/// <summary>
		/// Признак того, нужно включить выход или выключить
		/// </summary>
        private readonly bool _enable;

		/// <summary>
		/// Имя пользователя
		/// </summary>
		private readonly string _userName;

		/// <summary>
		/// Имя машины пользователя
		/// </summary>
		private readonly string _machineName;

		/// <summary>
		/// Переменная
		/// </summary>
		/// <param name="device">устройство (УСПД или КТС)</param>
		/// <param name="output">выход</param>
		/// <param name="enable">Признак того, нужно включить выход или выключить</param>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="machineName">Имя машины пользователя</param>
		public TelecontrolCommand(Device device, InputOutput output, bool enable, string userName, string machineName)
			:base(device)
		{
			_output = output;
			_enable = enable;
			_userName = userName;
			_machineName = machineName;
		}

		/// <summary>
		/// Строковое представление команды
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// If there is no output, or it has no TU object, the command string is empty.
			if (_output == null)
				return String.Empty;

			var toi = _output.GetToiCommand();
			if (toi == null)
				return String.Empty;

			// этот метод находит для каждого вывода TOI нужного типа типа с линейкой 1 и 2
			var correctTypeToi = new TOI(toi.Module, toi.Devnum,
				TObjId.GetTypePin(toi.Module, (toi.Module == EModule.MFK43) ? EDGroup.DIN : EDGroup.TU, EDType.CmdBool, 0), toi.Pinnum);
			return ControllerUtilsCommands.MelnoroTUExecute(_userName, _machineName, correctTypeToi.ToStringNumericTObjId(), _enable);
		}
	}
}
