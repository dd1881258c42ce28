using Melnoro.IKPBasis.GSM;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Messages;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
	/// <summary>
	/// ВьюМодель страницы конфигурации интерфейса GSM
	/// </summary>
	public class InterfaceGSMConfigViewModel : PageViewModel
	{
		#region Constants

		/// <summary>
		/// Очень хороший сигнал
		/// </summary>
		public const int VeryGoodSignal = -50;

		/// <summary>
		/// Очень плохой сигнал
		/// </summary>
		public const int VeryBadSignal = -115;

		/// <summary>
		/// Значение для максимума шкалы уровня сигнала GSM-модема
		/// </summary>
		public const int MaxValSignal = 65;

		/// <summary>
		/// Значение для минимума шкалы уровня сигнала GSM-модема
		/// </summary>
		public const int MinValSignal = 0;

		/// <summary>
		/// Нет сигнала
		/// </summary>
		private const int NotSignal = 0;

		/// <summary>
		/// Максимум шкалы для ProgressBar-а
		/// </summary>
		private const int MaxValProgress = 100;

		/// <summary>
		/// Миниимум шкалы для ProgressBar-а
		/// </summary>
		private const int MinValProgress = 0;

		#endregion Constants

		#region Constructor

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="controller">KP-VL</param>
		public InterfaceGSMConfigViewModel(ControllerKPR01M controller)
		{
			// Only the events subscribed below refresh the bound view. Signal level, SIM number,
			// the IP label and the remaining properties raise no notification from this class.
			// They refresh only when the whole page is re-read.
			Title = Resources.GSMModuleSettings;
			// Controller must be assigned before the subscriptions below. Every mode and activity
			// property reads through Controller.GSMModule, so a null controller throws here.
			Controller = controller;
			// A change to the server mode or any client mode can show or hide parameter groups.
			// All five share one handler, which re-raises every visibility flag.
			ServerMode.Changed += Mode_Changed;
			Client1Mode.Changed += Mode_Changed;
			Client2Mode.Changed += Mode_Changed;
			Client3Mode.Changed += Mode_Changed;
			Client4Mode.Changed += Mode_Changed;
			// GSMModuleEnabled is a plain getter over the model. Without this subscription, the
			// controls bound to it would keep their old enabled state after the Active property
			// changes.
			GSMModuleActive.Changed += GSMModuleActive_Changed;
		}

		/// <summary>
		/// Forwards a change of the Active property to the computed GSMModuleEnabled flag.
		/// </summary>
		private void GSMModuleActive_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			RaisePropertyChanged(() => GSMModuleEnabled);
		}

		/// <summary>
		/// Raises all six visibility flags whatever the sender. The handler does not check which
		/// mode changed, so one handler serves all five subscriptions.
		/// </summary>
		private void Mode_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			RaisePropertyChanged(() => ServerParametersVisibility);
			// Server IP fields depend on the same server mode as the server block. They show only
			// in AddressOnly mode, while the server block shows in any mode but Disabled.
			RaisePropertyChanged(() => ServerIPParametersVisibility);
			RaisePropertyChanged(() => Client1ParametersVisibility);
			RaisePropertyChanged(() => Client2ParametersVisibility);
			RaisePropertyChanged(() => Client3ParametersVisibility);
			RaisePropertyChanged(() => Client4ParametersVisibility);
		}

		#endregion Constructor

		#region PageViewModel

		/// <summary>
		/// The page is reachable through TagID.CommunicationModes only. NavigateTo ignores its
		/// arguments, so navigation to a specific object or property has no effect on this page.
		/// </summary>
		internal override PageID ID { get { return PageID.InterfaceGSMConfig; } }
		/// <summary>
		/// The default tagID of 0 matches only when Function is 0. Here Function is
		/// CommunicationModes, so a call without an argument returns false.
		/// </summary>
		public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }
		public override TagID Function { get { return TagID.CommunicationModes; } }
		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }

		#endregion PageViewModel

		#region Property

		/// <summary>
		/// GSM-контроллер включен
		/// </summary>
		public bool GSMModuleEnabled { get { return Controller.GSMModule.Active; } }

		/// <summary>
		/// Вычисленное значение уровня GSM-модема от 0 до 100 для ProgressBar-а
		/// </summary>
		public int ValueSignalLevelProgress { get { return HaveSignalLevelInfo ? ValueSignalLevel - VeryBadSignal : NotSignal; } }

		/// <summary>
		/// Значение уровня GSM-модема от -50 до -115
		/// </summary>
		public int ValueSignalLevel { get { return Controller.GSMModule.SignalLevel < 0 && Controller.GSMModule.SignalLevel > VeryGoodSignal ? VeryGoodSignal : Controller.GSMModule.SignalLevel; } }

		/// <summary>
		/// Есть информации о уровне сигнала GSM-модема
		/// </summary>
		public bool HaveSignalLevelInfo { get { return ValueSignalLevel < 0; } }

		/// <summary>
		/// Нет информации об уровне сигнала GSM-модема
		/// </summary>
		public bool NoDataSignalLevelInfo { get { return !HaveSignalLevelInfo; } }

		/// <summary>
		/// Включение работы GSM-контроллера
		/// </summary>
		public IPropertyBase GSMModuleActive { get { return Controller.GSMModule.Properties.Active; } }

		/// <summary>
		/// IP-адреса SIM-карт
		/// </summary>
		public IPropertyBase IPAddressSIM { get { return Controller.GSMModule.Properties.IPAddressSIM; } }

		/// <summary>
		/// Версия программного обеспечения модуля
		/// </summary>
		public IPropertyBase SoftwareVersion { get { return Controller.GSMModule.Properties.SoftwareVersion; } }

		/// <summary>
		/// IMEI модема
		/// </summary>
		public IPropertyBase IMEI { get { return Controller.GSMModule.Properties.IMEI; } }

		/// <summary>
		/// Таймаут на рестарт при бездействии
		/// </summary>
		public IPropertyBase TimeoutIdleRestart { get { return Controller.GSMModule.Properties.TimeoutIdleRestart; } }

		/// <summary>
		/// Имя точки для доступа USSD в сеть для 1 SIM-карты
		/// </summary>
		public IPropertyBase Sim1APN { get { return Controller.GSMModule.SIM1.Properties.APN; } }

		/// <summary>
		/// Имя пользователя для доступа USSD в сеть для 1 SIM-карты
		/// </summary>
		public IPropertyBase Sim1UserName { get { return Controller.GSMModule.SIM1.Properties.UserName; } }

		/// <summary>
		/// Пароль пользователя для доступа USSD в сеть для 1 SIM-карты
		/// </summary>
		public IPropertyBase Sim1Password { get { return Controller.GSMModule.SIM1.Properties.Password; } }

		/// <summary>
		/// Имя точки для доступа USSD в сеть для 2 SIM-карты
		/// </summary>
		public IPropertyBase Sim2APN { get { return Controller.GSMModule.SIM2.Properties.APN; } }

		/// <summary>
		/// Имя пользователя для доступа USSD в сеть для 2 SIM-карты
		/// </summary>
		public IPropertyBase Sim2UserName { get { return Controller.GSMModule.SIM2.Properties.UserName; } }

		/// <summary>
		/// Пароль пользователя для доступа USSD в сеть для 2 SIM-карты
		/// </summary>
		public IPropertyBase Sim2Password { get { return Controller.GSMModule.SIM2.Properties.Password; } }

		/// <summary>
		/// Режимы работы TCP/IP-сервера
		/// </summary>
		public IPropertyBase ServerMode { get { return Controller.GSMModule.Server.Properties.Mode; } }

		/// <summary>
		/// Первый разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress1 { get { return Controller.GSMModule.Server.Properties.IPAddress; } }

		/// <summary>
		/// Второй разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress2 { get { return Controller.GSMModule.Server.Properties.IPAddress2; } }

		/// <summary>
		/// Третий разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress3 { get { return Controller.GSMModule.Server.Properties.IPAddress3; } }

		/// <summary>
		/// Четвертый разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress4 { get { return Controller.GSMModule.Server.Properties.IPAddress4; } }

		/// <summary>
		/// Пятый разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress5 { get { return Controller.GSMModule.Server.Properties.IPAddress5; } }

		/// <summary>
		/// Шестой разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress6 { get { return Controller.GSMModule.Server.Properties.IPAddress6; } }

		/// <summary>
		/// Седьмой разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress7 { get { return Controller.GSMModule.Server.Properties.IPAddress7; } }

		/// <summary>
		/// Восьмой разрешенный IP-адрес подключения
		/// </summary>
		public IPropertyBase ServerIPAddress8 { get { return Controller.GSMModule.Server.Properties.IPAddress8; } }

		/// <summary>
		/// Первый порт подключения к серверу (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase ServerTCPIPPort1 { get { return Controller.GSMModule.Server.Properties.TCPIPPort; } }

		/// <summary>
		/// Второй порт подключения к серверу (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase ServerTCPIPPort2 { get { return Controller.GSMModule.Server.Properties.TCPIPPort2; } }

		/// <summary>
		/// Третий порт подключения к серверу (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase ServerTCPIPPort3 { get { return Controller.GSMModule.Server.Properties.TCPIPPort3; } }

		/// <summary>
		/// Четвертый порт подключения к серверу (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase ServerTCPIPPort4 { get { return Controller.GSMModule.Server.Properties.TCPIPPort4; } }

		/// <summary>
		/// Режимы работы 1 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client1Mode { get { return Controller.GSMModule.Client1.Properties.Mode; } }

		/// <summary>
		/// IP-адрес удалённого TCP/IP-сервера для 1 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client1IPAddress { get { return Controller.GSMModule.Client1.Properties.IPAddress; } }

		/// <summary>
		/// Удалённый порт TCP/IP-сервера для 1 TCP/IP-клиента (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase Client1TCPIPPort { get { return Controller.GSMModule.Client1.Properties.TCPIPPort; } }

		/// <summary>
		/// Режимы работы 2 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client2Mode { get { return Controller.GSMModule.Client2.Properties.Mode; } }

		/// <summary>
		/// IP-адрес удалённого TCP/IP-сервера для 2 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client2IPAddress { get { return Controller.GSMModule.Client2.Properties.IPAddress; } }

		/// <summary>
		/// Удалённый порт TCP/IP-сервера для 2 TCP/IP-клиента (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase Client2TCPIPPort { get { return Controller.GSMModule.Client2.Properties.TCPIPPort; } }

		/// <summary>
		/// Режимы работы 3 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client3Mode { get { return Controller.GSMModule.Client3.Properties.Mode; } }

		/// <summary>
		/// IP-адрес удалённого TCP/IP-сервера для 3 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client3IPAddress { get { return Controller.GSMModule.Client3.Properties.IPAddress; } }

		/// <summary>
		/// Удалённый порт TCP/IP-сервера для 3 TCP/IP-клиента (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase Client3TCPIPPort { get { return Controller.GSMModule.Client3.Properties.TCPIPPort; } }

		/// <summary>
		/// Режимы работы 4 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client4Mode { get { return Controller.GSMModule.Client4.Properties.Mode; } }

		/// <summary>
		/// IP-адрес удалённого TCP/IP-сервера для 4 TCP/IP-клиента
		/// </summary>
		public IPropertyBase Client4IPAddress { get { return Controller.GSMModule.Client4.Properties.IPAddress; } }

		/// <summary>
		/// Удалённый порт TCP/IP-сервера для 4 TCP/IP-клиента (длина значения определяется моделью и версией КП в зависимости от списка значений)
		/// </summary>
		public IPropertyBase Client4TCPIPPort { get { return Controller.GSMModule.Client4.Properties.TCPIPPort; } }

		/// <summary>
		/// Видимость параметров сервера (режим сервера не Выключен)
		/// </summary>
		public bool ServerParametersVisibility { get { return Controller.GSMModule.Server.Mode != global::Melnoro.IKPBasis.GSM.ServerMode.Disabled; } }

		/// <summary>
		/// Видимость параметров IP-адреса(ов) сервера
		/// </summary>
		public bool ServerIPParametersVisibility { get { return Controller.GSMModule.Server.Mode == global::Melnoro.IKPBasis.GSM.ServerMode.AddressOnly; } }

		/// <summary>
		/// Видимость параметров 1 TCP/IP-клиента
		/// </summary>
		public bool Client1ParametersVisibility { get { return Controller.GSMModule.Client1.Mode != ClientMode.Disabled; } }

		/// <summary>
		/// Видимость параметров 2 TCP/IP-клиента
		/// </summary>
		public bool Client2ParametersVisibility { get { return Controller.GSMModule.Client2.Mode != ClientMode.Disabled; } }

		/// <summary>
		/// Видимость параметров 3 TCP/IP-клиента
		/// </summary>
		public bool Client3ParametersVisibility { get { return Controller.GSMModule.Client3.Mode != ClientMode.Disabled; } }

		/// <summary>
		/// Видимость параметров 4 TCP/IP-клиента
		/// </summary>
		public bool Client4ParametersVisibility { get { return Controller.GSMModule.Client4.Mode != ClientMode.Disabled; } }

		/// <summary>
		/// Представленный (выбранный) контроллер
		/// </summary>
		public ControllerKPR01M Controller { get; private set; }

		/// <summary>
		/// Заголовок для текущего IP-адреса SIM-карты
		/// </summary>
		public string IPAddressSIMLabel { get { return string.Format(Resources.IPAddressSIM, NumberSIM); }}

		/// <summary>
		/// Номер текущей SIM-карты
		/// </summary>
		public string NumberSIM { get { return Controller.GSMModule.NumberSIM == 0 ? Resources.NotRegistered : Controller.GSMModule.NumberSIM.ToString(); } }

		#endregion Property
	}
}
