/*
 * Exposes one controller's connection settings to a dialog and reads most values straight through
 * to the controller's agent. Boolean flags are derived from the controller type, protocol, OPC
 * channel and kit number, and they decide which groups of fields apply. IEC-only properties go
 * through a second reference to the same agent, which stays null unless the agent is an
 * AgentControllerIEC. A change of the IEC TCP/IP port re-raises the IEC address flags. The
 * change-IP command asks the user to confirm before it sends the host. FullIPMaskInfo stores a
 * subnet mask as one byte and derives its text forms from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Grid;
using Melnoro.IKPBasis.Interfaces.Network;
using CommonServiceLocator;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.Main;
using Melnoro.ViewModel.Utils;
using Melnoro.Model.Models;

namespace Melnoro.ViewModel.DialogViewModels.NetworkSettings
{
    /// <summary>
    /// Расширенные параметры подключения модели представления
    /// </summary>
    public class ExtendedConnectionSettingsViewModel : AutoCloseOperationViewModel
    {
        #region private fields

        /// <summary>
        /// Объект контроллера
        /// </summary>
        private readonly Controller _kp;

        /// <summary>
        /// Объект агента контроллера
        /// </summary>
        private readonly AgentController _agent;

        /// <summary>
        /// Объект агента контроллера для МП04М1
        /// </summary>
        private readonly AgentControllerIEC _agentIEC;

        /// <summary>
        /// Тип связи с контроллером
        /// </summary>
        private readonly KitNumber _kit;

        /// <summary>
        /// Команда отображения пароля контроллера
        /// </summary>
        private ICommand _changeVisibilityPasswordCommand;

        /// <summary>
        /// Команда смены IP контроллера
        /// </summary>
        private ICommand _changeIpSelectedCommand;

        #endregion private fields

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="kp">Объект контроллера</param>
        /// <param name="kit">Номер КИТ-а</param>
        public ExtendedConnectionSettingsViewModel(Controller kp, KitNumber kit)
        {
            // kp must be non-null, because its Agent is read at once, and most properties below
            // dereference _agent without a null check.
            _kp = kp;
            _agent = _kp.Agent;
            // For any other agent type _agentIEC stays null, and the IEC properties below then
            // return null or false through their ?. and AddressIEC checks.
            var agentIEC = _agent as AgentControllerIEC;
            if (agentIEC != null)
                _agentIEC = agentIEC;

            _kit = kit;

            // TCPIPPort is non-null only for an IEC agent with a TCP/IP port parameter, so the
            // handler is attached only then. IsFixedAddressIEC compares that port to 2400, and the
            // handler keeps the address flags in step with it.
            if (TCPIPPort != null)
                TCPIPPort.Changed += TCPIPPort_Changed;
        }

        #region Методы, используемые для работы фунционала команд меню

        #region Работа с паролями

        /// <summary>
        /// Тип протокола связи с контроллером.
        /// </summary>
        public KP_Connect TypeProtocol
        {
            get { return _agent.TypeProtocol; }
        }

        /// <summary>
        /// Пароль контроллера.
        /// </summary>
        public IPropertyBase Password
        {
            get
            {
                // The reserve password belongs to the second device of the kit. SecondIpVisible is
                // true only for an Ethernet link on the second kit, so every other case, serial
                // and OPC included, uses the main password.
                return SecondIpVisible
                    ? _agent.PasswordReserveProp
                    : _agent.PasswordProp;
            }
        }

        /// <summary>
        /// Команда для скрытия или отображения пароля устройства.
        /// </summary>
        public ICommand ChangeVisibilityPasswordCommand
        {
            get
            {
                // Created on the first read and reused afterwards, so the view always binds the
                // same command instance.
                return _changeVisibilityPasswordCommand ??
                       (_changeVisibilityPasswordCommand =
                           new MelnoroCommand(ChangeVisibilityPassword));
            }
        }

        /// <summary>
        /// Выполнение команды скрытия или отображения пароля.
        /// </summary>
        private void ChangeVisibilityPassword()
        {
            // ViewPassword has a private auto-setter that does not notify, so the change is raised
            // here by hand.
            ViewPassword = !ViewPassword;
            RaisePropertyChanged(() => ViewPassword);
        }

        /// <summary>
        /// Признак, который отображает видимость или скрытие пароля контроллера.
        /// </summary>
        public bool ViewPassword { get; private set; }

        /// <summary>
        /// Признак видимости пароля контроллера.
        /// </summary>
        public bool PasswordEditVisible
        {
            get
            {
                // Editing needs both a password property on the agent and admin rights from the
                // access-level service, which is resolved on every read. A user without admin
                // rights gets false even when a password exists.
                return Password != null &&
                       Service.GetInstance<IAccessLevel>()
                              .AllowedFunction(FuncAccessUser.Admin);
            }
        }

        #endregion Работа с паролями

        /// <summary>
        /// Признак Ethernet-соединения.
        /// </summary>
        public bool IsEthernetConnection
        {
            // This is true when the link is not IEC-101, or when it is TCP, and it is never true
            // for an OPC channel. So only an IEC-101 link that is not TCP, and any OPC link, count
            // as non-Ethernet.
            get { return (!IsIEC101Connection || IsTCPConnection) && !IsOPCConnection; }
        }

        public bool FirstIpVisible
        {
            // This and SecondIpVisible pick whose host fields apply. Both are false for a
            // non-Ethernet link.
            get { return IsEthernetConnection && _kit.IsFirst(); }
        }

        public bool SecondIpVisible
        {
            get { return IsEthernetConnection && _kit.IsSecond(); }
        }

        public IEnumerable<IpEntryViewModel> AvailableHosts
        {
            get
            {
                // Without a physical layer the result is null. Otherwise the Select is deferred,
                // so each enumeration builds new IpEntryViewModel objects from the first device's
                // current host list.
                if (_agent?.Physical == null)
                    return null;
                return _agent.Physical
                    .AvailableHostsBy(KitNumber.FirstDevice)
                    .Select(ip => new IpEntryViewModel(ip));
            }
        }

        public IEnumerable<IpEntryViewModel> AvailableReserveHosts
        {
            get
            {
                if (_agent?.Physical == null)
                    return null;
                return _agent.Physical.AvailableHostsBy(KitNumber.SecondDevice)
                             .Select(ip => new IpEntryViewModel(ip));
            }
        }

        public IEnumerable<string> AvailablePChosts
        {
            // Queried again on every read, so each request reflects the PC's current network
            // interfaces.
            get { return NetworkInterfaceExtensions.AvailablePCHosts(); }
        }

        public void UpdateAvailablesHosts()
        {
            // Nothing is cached, so raising the change makes the view read the property again and
            // get a fresh list.
            RaisePropertyChanged(() => AvailableHosts);
        }

        public void UpdateAvailableReserveHosts()
        {
            RaisePropertyChanged(() => AvailableReserveHosts);
        }

        /// <summary>
        /// Признак доступного, типа соединения с контроллером (IEC101 и/или IEC104)
        /// </summary>
        public bool SupportIECConnectionType
        {
            get
            {
                // && binds tighter than ||, so this reads as: a KPR controller, or an MP
                // controller running on Linux. Any other type supports neither IEC-101 nor IEC-104
                // here.
                return _agent.IsKPRControllerType() ||
                       _agent.IsMPControllerType() && _agent.OnLinux();
            }
        }

        /// <summary>
        /// Признак фиксированного адреса IEC-101.
        /// True - адрес зафиксирован.
        /// False - адрес доступен для конфигурирования.
        /// </summary>
        public bool IsFixedAddressIEC
        {
            get
            {
                // AddressIEC is non-null only when _agentIEC is non-null, so that check also
                // guards the two _agentIEC calls after it. The address counts as fixed only for an
                // MP controller whose TCP/IP port is 2400; any other port leaves it editable.
                return SupportIECConnectionType && AddressIEC != null &&
                       _agentIEC.IsMPControllerType() &&
                       _agentIEC.TCPIPPort == 2400;
            }
        }

        public int FixedAddressIEC
        {
            // The value computed by ControllerConsts for the IEC agent. It is re-raised together
            // with the flags whenever the port changes.
            get { return ControllerConsts.AddressIEC(_agentIEC); }
        }

        /// <summary>
        /// Признак доступности для конфигурирования адреса IEC-101.
        /// </summary>
        public bool VisibilityAddressIEC
        {
            // When IEC is supported and an address property exists, exactly one of this flag and
            // IsFixedAddressIEC is true.
            get { return SupportIECConnectionType && AddressIEC != null && !IsFixedAddressIEC; }
        }

        /// <summary>
        /// Объект адреса IEC-101.
        /// </summary>
        public IPropertyBase AddressIEC
        {
            // Null when the agent is not an IEC agent or has no IEC address parameter. The address
            // flags test this to decide whether an address exists at all.
            get { return _agentIEC?.AddressIECParam?.SourceProperty; }
        }

        /// <summary>
        /// Признак типа подключения IEC-101.
        /// </summary>
        public bool IsIEC101Connection
        {
            // IEC support is checked first, so a controller without IEC support is never reported
            // as IEC-101, whatever its protocol value.
            get { return SupportIECConnectionType && TypeProtocol == KP_Connect.IEC870_101; }
        }

        /// <summary>
        /// Объект номера последовательного порта ПК.
        /// </summary>
        public IPropertyBase SerialPortNumber
        {
            get
            {
                // Null unless the agent is an IEC agent with this parameter and the link is
                // IEC-101. For IEC-104 or Ethernet links, bindings receive null.
                return _agentIEC?.SerialPortNumber != null && IsIEC101Connection
                           ? _agentIEC.SerialPortNumber.SourceProperty
                           : null;
            }
        }

        /// <summary>
        /// Объект скорости передачи данных.
        /// </summary>
        public IPropertyBase BaudRate
        {
            get
            {
                // Same rule as SerialPortNumber: null outside IEC-101 or without the parameter.
                return _agentIEC?.BaudRate != null && IsIEC101Connection
                           ? _agentIEC.BaudRate.SourceProperty
                           : null;
            }
        }

        /// <summary>
        /// Объект типа четности.
        /// </summary>
        public IPropertyBase Parity
        {
            get
            {
                return _agentIEC?.Parity != null && IsIEC101Connection
                           ? _agentIEC.Parity.SourceProperty
                           : null;
            }
        }

        /// <summary>
        /// Признак типа подключения IEC-104.
        /// </summary>
        public bool IsIEC104Connection
        {
            get { return SupportIECConnectionType && TypeProtocol == KP_Connect.IEC870_104; }
        }

        /// <summary>
        /// Объект номера TCP/IP-порта.
        /// </summary>
        public IPropertyBase TCPIPPort
        {
            get { return _agentIEC?.TCPIPPortParam?.SourceProperty; }
        }

        /// <summary>
        /// Команда по смене IP контроллера.
        /// </summary>
        public ICommand ChangeIpCommand
        {
            get { return _changeIpSelectedCommand ?? (_changeIpSelectedCommand = new MelnoroCommand(ChangeIpAction)); }
        }

        /// <summary>
        /// Признак типа подключения - Не TCP-соединение.
        /// </summary>
        public bool IsNotTCPConnection
        {
            // True when neither the TCP/IP-mode fields nor OPC apply. For example, a KPR
            // controller without an OPC channel gives true.
            get { return !IsVisibleModeTCPConnection && !IsOPCConnection; }
        }

        /// <summary>
        /// Признак типа подключения - TCP-соединение.
        /// </summary>
        public bool IsTCPConnection
        {
            // Decided only by controller type: CP and USPD controllers count as TCP unless they
            // have an OPC channel.
            get { return (_agent.IsCPControllerType()
                || _agent.IsUSPDControllerType()) && !IsOPCConnection; }
        }

        /// <summary>
        /// Признак видимости TCP/TP-свойств.
        /// </summary>
        public bool IsVisibleModeTCPConnection
        {
            get
            {
                ControllerMP04 controller;
                // Because && short-circuits, the out value is read only when IsMPControllerType
                // returns true. So the KP103 software check applies only to MP04 controllers.
                return (IsTCPConnection ||
                        (_agent.IsMPControllerType(out controller) &&
                         controller.SoftwareType == KP_Software.KP103)) && !IsOPCConnection;
            }
        }

        /// <summary>
        /// Включает возможность смены IP контроллера.
        /// </summary>
        public bool EnableChangeIP
        {
            // Both the agent's own ModeChangeIP switch and a TCP/IP-mode controller are required.
            get { return _agent.ModeChangeIP && IsVisibleModeTCPConnection; }
        }

        /// <summary>
        /// Физический адрес контроллера (КП-103).
        /// </summary>
        public IPropertyBase MAC
        {
            get { return _agent?.MACAddressProp; }
        }

        /// <summary>
        /// Префикс подсети.
        /// </summary>
        public IPropertyBase MaskSubnet
        {
            get { return _agent.MaskSubnetProp; }
        }

        /// <summary>
        /// Хост КП-103
        /// </summary>
        public string HostString
        {
            get { return _agent.Host; }
            set
            {
                // Null, empty or whitespace input is dropped and the previous host stays, so
                // clearing the field does not clear the agent's host.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                _agent.Host = value;
            }
        }

        private void ChangeIpAction()
        {
            // The command uses this overload, which sends whatever host is currently set on the
            // agent.
            ChangeIpAction(HostString);
        }

        private void ChangeIpAction(string newHost)
        {
            // Any answer other than Yes, including the default No, returns here before anything is
            // sent.
            if (DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ChangeIpControllerConfirmation,
                                                   Melnoro.Strings.Properties.Resources.ChangeIpController,
                                                   MessageBoxButton.YesNo,
                                                   MessageBoxImage.Question,
                                                   MessageBoxResult.No)
                != MessageBoxResult.Yes)
                return;

            // If the controller list has this agent selected as the reserve, the IP is applied to
            // the reserve controller; otherwise it is applied to the main controller.
            var typeKit = Service.GetInstance<ControllersListViewModel>()
                                        .IsSelectedReserveController(_agent)
                              ? KP_HotReserveType.Reserve
                              : KP_HotReserveType.MainController;

            // The boolean result selects both the success or failure text and the icon of the
            // message below.
            var result = ControllerUtilsViewModels.SetIPController(_agent, typeKit, newHost);

            DialogServiceExtentions.MessageBox(result
                                              ? Melnoro.Strings.Properties.Resources.PingSuccess
                                              : Melnoro.Strings.Properties.Resources.PingFail,
                                              Melnoro.Strings.Properties.Resources.ChangeIpController,
                                              MessageBoxButton.OK,
                                              result
                                                  ? MessageBoxImage.Information
                                                  : MessageBoxImage.Error,
                                              MessageBoxResult.None);
        }

        /// <summary>
        /// Признак OPC-соединения.
        /// </summary>
        public bool IsOPCConnection
        {
            // Most connection flags exclude this case, so an OPC controller reports no Ethernet,
            // TCP or TCP/IP-mode connection, and IsNotTCPConnection is false as well.
            get { return _agent.IsControllerWithOPCChannel(); }
        }

        /// <summary>
        /// Признак включения поддержки сжатия файлов по ZIP-чексуммам.
        /// </summary>
        public IPropertyBase UseCompression
        {
            get { return _agent.UseFileZipProp; }
        }

        /// <summary>
        /// Признак включения поддержки проверки файлов по CRC.
        /// </summary>
        public IPropertyBase UseControlCRC
        {
            get { return _agent.UseFileCRCProp; }
        }

        /// <summary>
        /// Провайдер сервиса.
        /// </summary>
        protected IServiceLocator Service
        {
            // Taken from the global locator on every access, not stored.
            get { return ServiceLocator.Current; }
        }

        /// <summary>
        /// Обработка события возникающего при изменении TCP/IP-порта.
        /// </summary>
        /// <param name="sender">Объект отправителя события.</param>
        /// <param name="e">Аргументы события.</param>
        private void TCPIPPort_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // The port decides IsFixedAddressIEC (port 2400 on an MP controller), so every port
            // change must re-raise the address flags. Otherwise the view keeps the old fixed or
            // editable state.
            RefreshAddressIECData();
        }

        /// <summary>
        /// Обновление данных адреса IEC.
        /// </summary>
        private void RefreshAddressIECData()
        {
            RaisePropertyChanged(() => IsFixedAddressIEC);
            RaisePropertyChanged(() => VisibilityAddressIEC);
            RaisePropertyChanged(() => FixedAddressIEC);
        }
        #endregion Методы, используемые для работы фунционала команд меню
    }

    /// <summary>
    /// Only ShortMask is stored. FunctionNetwork computes the three text forms from it on every
    /// read, so they always agree with each other.
    /// </summary>
    public struct FullIPMaskInfo
    {
        /// <summary>
        /// Chains to this() so the struct's fields are zeroed before the auto-property setter runs.
        /// The full mask string is converted to the short byte by FunctionNetwork.
        /// </summary>
        public FullIPMaskInfo(string mask) : this()
        {
            ShortMask = FunctionNetwork.ShortNetmaskValueFromFullIpAddress(mask);
        }

        /// <summary>
        /// The byte is stored as given, with no range check.
        /// </summary>
        public FullIPMaskInfo(byte mask) : this()
        {
            ShortMask = mask;
        }

        public byte ShortMask { private set; get; }

        public string ShortMaskView
        {
            get { return FunctionNetwork.ShortMaskToString(ShortMask); }
        }

        public string FullMask
        {
            get { return FunctionNetwork.ToLongNetmask(ShortMask); }
        }

        public string FullMaskView
        {
            get { return FunctionNetwork.ShortMaskToFullViewString(ShortMask); }
        }
    }
}
