#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using Common.Strings;

using Dialogs;

using GalaSoft.MvvmLight;

using Grid;

using lib60870;

using CommonServiceLocator;

using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Audit;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels.NetworkSettings;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Nets;
using Melnoro.ViewModel.Properties;
using Melnoro.ViewModel.Utils;

using ConfigReaderWriter = Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter;

#endregion

namespace Melnoro.ViewModel.DialogViewModels.HotStandby
{
    /// <summary>
    /// Dialog state for a pair of hot-standby controllers. The first kit maps to the Main reserve
    /// type and the second to the Server type. Each kit has its own read-only status and its own
    /// switch commands (activity, role, service mode), and the dialog also edits the shared
    /// hot-standby config. Every switch runs through a modal progress dialog. On QNX controllers
    /// the agent talks to the unit directly instead.
    /// </summary>
    public class HotStandbySettingsViewModel : AutoCloseOperationViewModel, IDisposable
    {
        #region Поля

        private const string TitleTemplate = "{0} ({1})";

        private const string DeviceFullNameTemplate = "{0} {1}:{2} ({3})";

        private const string OperationFullNameTemplate = "\"{0}\" - {1}";

        private const bool DefaultServiceModeAction = true;

        private const bool DefaultSetRoleAction = false;

        private const int NumberValidTcpIpPort = 4;

        private const int CustomParamIdentifyResult = 3961;

        private const int CustomParamCommonStatus = 8744;

        private const int CustomParamHotStandbyStatus = 8746;

        private const int CustomParamSelectByState = 8748;

        private const int CustomParamServiceModeEnable = 8749;

        private readonly Controller _kp;

        private readonly AgentController _agent;

        private readonly AgentControllerIEC _agentIEC;

        private readonly KitNumber _kit;

        private readonly string _help_full_name;

        private ObservableCollection<HotReserveMainConfigViewModel> _hotReserveMainConfig;

        private ICommand _openHelpCommand;

        private ICommand _closeWindowCommand;

        private ICommand _firstControllerOpenNetworkSettingsCommand;

        private ICommand _secondControllerOpenNetworkSettingsCommand;

        private ICommand _firstControllerHotStandbyStatusQueryCommand;

        private ICommand _secondControllerHotStandbyStatusQueryCommand;

        private ICommand _firstControllerApplyHotStandbyActivityNextActionCommand;

        private ICommand _secondControllerApplyHotStandbyActivityNextActionCommand;

        private ICommand _firstControllerApplySetRoleNextActionCommand;

        private ICommand _secondControllerApplySetRoleNextActionCommand;

        private ICommand _firstControllerApplyServiceModeNextActionCommand;

        private ICommand _secondControllerApplyServiceModeNextActionCommand;

        #endregion

        #region Конструкторы, инициализация и диспоузинг

        /// <summary>
        ///     Инициализация <see cref="HotStandbySettingsViewModel" />
        /// </summary>
        /// <param name="kp">Контроллер в состоянии ГР к которого необходимо вывести настройки ГР</param>
        public HotStandbySettingsViewModel(Controller kp)
        {
            _kp = kp;
            _agent = _kp.Agent;

            if (_agent is AgentControllerIEC agentIEC)
            {
                _agentIEC = agentIEC;
            }

            // The kit is fixed once at construction.
            _kit = _agent.SelectedKit();

            // With no agent the title gets an empty device name.
            var name = _agent == null ? string.Empty : _agent.GetNameString(false, true, false);

            Title = string.Format(TitleTemplate, Resources.HotStandbySettings, name);
            // The help path is the 32-bit Program Files folder combined with the documentation
            // folder and the file name from the settings.
            _help_full_name = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Settings.Default.DocMelnoroPath,
                Settings.Default.HelpFileName);

            // Init subscribes, so Cleanup or Dispose must run to detach the handlers.
            Init();
        }

        /// <summary>
        ///     Освобождение ViewModel
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            // Dispose only unsubscribes. Calling it again leaves nothing attached.
            Dispose();
        }

        /// <summary>
        ///     Освобождение ViewModel
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
        }

        /// <summary>
        ///     Подписка
        /// </summary>
        private void Subscribe()
        {
            // Rebuilds the settings view after every completed config read.
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);

            // Only the properties that exist are subscribed. Unsubscribe checks the same five, so
            // every handler attached here is detached there, provided the config stays the same.
            if (HotReserveConfig?.Properties.RS232 != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.RS232).Changed += HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.ControlPU != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.ControlPU).Changed += HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.IP_MP1 != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.IP_MP1).Changed += HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.IP_MP2 != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.IP_MP2).Changed += HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.TCPIPPort != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.TCPIPPort).Changed += HotReserveSettings_Changed;
            }
        }

        /// <summary>
        ///     Отписка
        /// </summary>
        private void Unsubscribe()
        {
            // Drops the messenger registration made in Subscribe.
            MessengerInstance.Unregister<ReadCompletedMessage>(this);

            if (HotReserveConfig?.Properties.RS232 != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.RS232).Changed -= HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.ControlPU != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.ControlPU).Changed -= HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.IP_MP1 != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.IP_MP1).Changed -= HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.IP_MP2 != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.IP_MP2).Changed -= HotReserveSettings_Changed;
            }

            if (HotReserveConfig?.Properties.TCPIPPort != null)
            {
                ((IPropertyBaseEvents)HotReserveConfig.Properties.TCPIPPort).Changed -= HotReserveSettings_Changed;
            }
        }

        /// <summary>
        ///     Инициализации
        /// </summary>
        private void Init()
        {
            // Subscribing happens before the states are set, so any config change during
            // initialization already refreshes the view.
            Subscribe();

            // Инициализация состояний ГР.
            FirstControllerStateByRS232OfHotStandby = (ConnectionAvailability)(-1);
            // The value -1 marks a link state that has not been queried yet. The status queries
            // restore it whenever no hot-standby status comes back.
            FirstControllerStateByLANOfHotStandby = (ConnectionAvailability)(-1);
            SecondControllerStateByRS232OfHotStandby = (ConnectionAvailability)(-1);
            SecondControllerStateByLANOfHotStandby = (ConnectionAvailability)(-1);

            // Конфигурация ГР
            if (HotReserveConfig != null)
            {
                var hotReservesMainConfig = HotReserveConfig.ChildrenOfType<HotReserveMainConfig>();
                // An existing collection is cleared instead of being replaced, so views bound to
                // it keep the same instance.
                if (_hotReserveMainConfig != null)
                {
                    _hotReserveMainConfig.Clear();
                }
                else
                {
                    _hotReserveMainConfig = new ObservableCollection<HotReserveMainConfigViewModel>();
                }

                if (!hotReservesMainConfig.IsNullOrEmpty())
                {
                    // Source configs are shown ordered by Identifier. An empty or null list leaves
                    // the collection empty.
                    foreach (var hotReserveMainConfig in
                             hotReservesMainConfig.OrderBy(c => c.Identifier))
                    {
                        _hotReserveMainConfig.Add(
                            new HotReserveMainConfigViewModel(hotReserveMainConfig));
                    }
                }
            }

            // Host, address and port are computed from the agent, so their bindings are refreshed
            // explicitly.
            RefreshConnectionDataControllers();
        }

        /// <summary>
        ///     Запросить информацию об изменение данных подключния по конроллерам
        /// </summary>
        private void RefreshConnectionDataControllers()
        {
            RaisePropertyChanged(() => FirstControllerConnectionHost);
            RaisePropertyChanged(() => FirstControllerAddressIEC);
            RaisePropertyChanged(() => FirstControllerTCPIPPort);

            RaisePropertyChanged(() => SecondControllerConnectionHost);
            RaisePropertyChanged(() => SecondControllerAddressIEC);
            RaisePropertyChanged(() => SecondControllerTCPIPPort);
        }

        #endregion

        #region Секундарная логика ViewModel

        /// <summary>
        ///     Возвращает полное имя пользовательского интерфейса
        /// </summary>
        /// <param name="kit">Тип пользовательского интерфейса контроллера</param>
        /// <returns>Полное имя пользовательского интерфейса</returns>
        private string GetFullNameFor(KitNumber kit)
        {
            switch (kit)
            {
                case KitNumber.FirstDevice:
                    return string.Format(
                        DeviceFullNameTemplate,
                        _kp.NameView,
                        FirstControllerConnectionHost,
                        FirstControllerTCPIPPort,
                        FirstControllerAddressIEC);
                case KitNumber.SecondDevice:
                    return string.Format(
                        DeviceFullNameTemplate,
                        _kp.NameView,
                        SecondControllerConnectionHost,
                        SecondControllerTCPIPPort,
                        SecondControllerAddressIEC);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        ///     Открыть вид с параметрами подключения
        /// </summary>
        /// <param name="kit">Тип пользовательского интерфейса контроллера</param>
        private void OpenNetworkSettingsFor(KitNumber kit)
        {
            Locator.GetInstance<ControllersListViewModel>();
            _agent.GetConnectionString(kit.IsSecond(), true, true);

            // The network settings dialog is modal. After it closes, the connection values are
            // re-raised because the user may have changed them.
            var vm = new NetworkSettingsViewModel(_kp, kit);

            Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, new Config
            {
                AutoClosePropertyName = vm.AutoClosePropertyName
            });

            vm.Cleanup();
            vm = null;

            RefreshConnectionDataControllers();
        }

        /// <summary>
        ///     Имеется ли доступ к контроллеру
        /// </summary>
        /// <param name="hotReserveType">Тип комплекта контроллера</param>
        /// <returns><c>True</c> - доступен, <c>Fasle</c> - недоступен</returns>
        private bool HasConnectionData(KP_HotReserveType hotReserveType)
        {
            GetConnectionDataFor(hotReserveType, out var Address, out var HostName, out var TcpPort);

            // A kit can be queried only with an IEC address of at least 1, a host that is not
            // blank and a valid TCP port. This also acts as the can-execute check of the status
            // query commands.
            return Address >= 1 && !string.IsNullOrWhiteSpace(HostName) && TcpPort.IsValidTCPPort();
        }

        /// <summary>
        ///     Получить данные подключения конкретного комплекта
        /// </summary>
        /// <param name="hotReserveType">Тип комплекта контроллера</param>
        /// <param name="Address">Адрес 60870 до контроллера</param>
        /// <param name="HostName">Адрес V-LAN до контроллера</param>
        /// <param name="TcpPort">Номер TCP-порта до контроллеора</param>
        private void GetConnectionDataFor(
            KP_HotReserveType hotReserveType,
            out int Address,
            out string HostName,
            out int TcpPort)
        {
            // Reserve-controller types take the second kit's host, address and port, and every
            // other type, Main included, takes the first kit's.
            if (hotReserveType.IsReserveController())
            {
                Address = SecondControllerAddressIEC;
                HostName = SecondControllerConnectionHost;
                TcpPort = SecondControllerTCPIPPort;
            }
            else
            {
                Address = FirstControllerAddressIEC;
                HostName = FirstControllerConnectionHost;
                TcpPort = FirstControllerTCPIPPort;
            }
        }

        /// <summary>
        ///     Получить уточнённый состояния ГР на КП
        /// </summary>
        /// <param name="agent"><see cref="AgentController" /> - агент ответственный за работу с КП</param>
        /// <param name="hotReserveType">Тип комплекта КП, что запрашиватся состояние</param>
        /// <param name="kpStatus">
        ///     Общее состояние КП (выход: <see cref="ControllerCommonStatus" /> - состояниe КП)
        /// </param>
        /// <param name="hsStatus">
        ///     Общее состояние ГР КП (выход: <see cref="HotStandbyCommonStatus" /> - состояние
        ///     ГР на КП)
        /// </param>
        /// <param name="serviceModeEnabled">
        ///     Включён ли сервисный режим или нет (выход: NULL - не определён; <c>True</c> -
        ///     включён; <c>False</c> - выключен)
        /// </param>
        /// <returns>Состояние ГР на КП</returns>
        private HotReserveState GetHotReserveState(
            AgentController agent,
            KP_HotReserveType hotReserveType,
            out ControllerCommonStatus kpStatus,
            out HotStandbyCommonStatus hsStatus,
            out bool? serviceModeEnabled)
        {
            // All outputs start as null, so an early return or a failed read means "unknown" to
            // the callers.
            kpStatus = null;
            hsStatus = null;
            serviceModeEnabled = null;

            // The QNX path polls through the agent with no progress dialog. A failed poll, or a
            // poll that returns no hot-standby status, gives Unknown, while the common status
            // and service mode may still have been filled.
            if (OnQNX)
            {
                if (agent.HotStandbyStatusPollController(hotReserveType, false))
                {
                    kpStatus = agent.CommonStatusFrom(hotReserveType);
                    hsStatus = agent.HotStandbyStatusFrom(hotReserveType);

                    if (hsStatus != null)
                    {
                        serviceModeEnabled = hsStatus.ServiceModeEnabled;
                    }

                    if (hsStatus != null)
                    {
                        return hsStatus.HotStandbyEnabled
                                   ? HotReserveState.Enabled
                                   : HotReserveState.Disabled;
                    }
                }

                return HotReserveState.Unknown;
            }

            // All four custom parameters are read in one request, and all of them use the Basic
            // survey type.
            var customParamsReadIndexes = new Dictionary<int, TypeSurvey>
                                          {
                                              {
                                                  CustomParamIdentifyResult,
                                                  TypeSurvey.Basic
                                              },
                                              {
                                                  CustomParamCommonStatus,
                                                  TypeSurvey.Basic
                                              },
                                              {
                                                  CustomParamHotStandbyStatus,
                                                  TypeSurvey.Basic
                                              },
                                              {
                                                  CustomParamServiceModeEnable,
                                                  TypeSurvey.Basic
                                              }
                                          };

            // Получить адрес папки, в котором хранятся настройки КП
            string settingFolderName = agent?.Physical != null
                                           ? agent.Physical.SettingsFolder
                                           : string.Empty;

            GetConnectionDataFor(hotReserveType, out var Address, out var HostName, out var TcpPort);

            var vmRW = new ConfigReaderWriter(
                Address,
                HostName,
                TcpPort,
                settingFolderName,
                Locator,
                ConfigOperationType.ReadCustomParameters,
                null,
                customParamsReadIndexes);

            // Строка подключения
            var connection_string = HostName.GetEthernetConnectionString(TcpPort);

            var vmRead = new ServiceWorkProgressViewModel(
                Strings.Properties.Resources.ReadingHotStandbyStatus,
                connection_string,
                vmRW,
                false);

            // The call blocks until the operation finishes, auto-closes or is cancelled. The OK
            // button is relabelled Cancel and acts as cancel, and it stops the service through
            // StopService.
            MessageBoxResult cancel = Dialogs.Service.ShowModal(
                ViewModelLocator.Instance.CurrentMainVM,
                vmRead,
                vmRead.Title,
                MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vmRead.AutoClosePropertyName,
                    ConfirmButtonTitle =
                        global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => vmRead.StopService()
                });

            // Only the progress view model is cleaned up here. The results stay readable on vmRW.
            vmRead.Cleanup();

            // The result counts only if the read succeeded, was not cancelled and returned the
            // identify parameter. Without all three the state stays Unknown and every out value
            // keeps its null. The other three parameters are optional, and each one that is
            // missing simply leaves its own out value null.
            if (vmRW.Succeded && cancel != MessageBoxResult.Cancel
                              && vmRW.CustomParameters.TryGetValue(
                                  CustomParamIdentifyResult,
                                  out var identifyCustomResult))
            {
                if (vmRW.CustomParameters.TryGetValue(
                    CustomParamCommonStatus,
                    out var customParamStatusCommonValue))
                {
                    // The agent's common-status object for this kit is filled with the raw
                    // parameter word. CanReadAndWriteHotStandbySettings later reads the agent's
                    // status objects, so this step feeds that check as well.
                    kpStatus = _agent.CommonStatusFrom(hotReserveType);
                    kpStatus.SetData(customParamStatusCommonValue.ToUInt());
                }

                if (vmRW.CustomParameters.TryGetValue(
                    CustomParamHotStandbyStatus,
                    out var customParamStatusExpandedValue))
                {
                    // Same as above for the hot-standby status word, which supplies the RS-232 and
                    // LAN link flags and the enabled flag.
                    hsStatus = _agent.HotStandbyStatusFrom(hotReserveType);
                    hsStatus.SetData(customParamStatusExpandedValue.ToUInt());
                }

                if (vmRW.CustomParameters.TryGetValue(
                    CustomParamServiceModeEnable,
                    out var customParamServiceModeValue))
                {
                    serviceModeEnabled = customParamServiceModeValue.ToBool();
                }

                // Only the identify parameter decides Enabled or Disabled. The status words feed the
                // role, link and service-mode displays.
                if (identifyCustomResult.ToBool())
                {
                    return HotReserveState.Enabled;
                }

                return HotReserveState.Disabled;
            }

            return HotReserveState.Unknown;
        }

        /// <summary>
        ///     Запросить информацию об изменение состояния конкретного комплекта ГР контроллера
        /// </summary>
        /// <param name="kit">Тип пользовательского интерфейса контроллера</param>
        private void HotStandbyStateUpdateFor(KitNumber kit)
        {
            // Raises every value that derives from one kit's status, including the next-action
            // values, names and tooltips.
            if (kit.IsSecond())
            {
                RaisePropertyChanged(() => SecondControllerHotReserveState);
                RaisePropertyChanged(() => SecondControllerHotReserveStateName);
                RaisePropertyChanged(() => SecondControllerIsMainRole);
                RaisePropertyChanged(() => SecondControllerRoleName);
                RaisePropertyChanged(() => SecondControllerStateByRS232OfHotStandby);
                RaisePropertyChanged(() => SecondControllerStateByRS232OfHotStandbyName);
                RaisePropertyChanged(() => SecondControllerStateByLANOfHotStandby);
                RaisePropertyChanged(() => SecondControllerStateByLANOfHotStandbyName);
                RaisePropertyChanged(() => SecondControllerServiceModeEnabled);
                RaisePropertyChanged(() => SecondControllerHotStandbyActivityNextActionValue);
                RaisePropertyChanged(() => SecondControllerHotStandbyActivityNextActionName);
                RaisePropertyChanged(() => SecondControllerHotStandbyActivityNextActionTooltip);
                RaisePropertyChanged(() => SecondControllerSetRoleNextActionValue);
                RaisePropertyChanged(() => SecondControllerSetRoleNextActionName);
                RaisePropertyChanged(() => SecondControllerServiceModeNextActionValue);
                RaisePropertyChanged(() => SecondControllerServiceModeNextActionName);
            }
            else
            {
                RaisePropertyChanged(() => FirstControllerHotReserveState);
                RaisePropertyChanged(() => FirstControllerHotReserveStateName);
                RaisePropertyChanged(() => FirstControllerIsMainRole);
                RaisePropertyChanged(() => FirstControllerRoleName);
                RaisePropertyChanged(() => FirstControllerStateByRS232OfHotStandby);
                RaisePropertyChanged(() => FirstControllerStateByRS232OfHotStandbyName);
                RaisePropertyChanged(() => FirstControllerStateByLANOfHotStandby);
                RaisePropertyChanged(() => FirstControllerStateByLANOfHotStandbyName);
                RaisePropertyChanged(() => FirstControllerServiceModeEnabled);
                RaisePropertyChanged(() => FirstControllerHotStandbyActivityNextActionValue);
                RaisePropertyChanged(() => FirstControllerHotStandbyActivityNextActionName);
                RaisePropertyChanged(() => FirstControllerHotStandbyActivityNextActionTooltip);
                RaisePropertyChanged(() => FirstControllerSetRoleNextActionValue);
                RaisePropertyChanged(() => FirstControllerSetRoleNextActionName);
                RaisePropertyChanged(() => FirstControllerServiceModeNextActionValue);
                RaisePropertyChanged(() => FirstControllerServiceModeNextActionName);
            }

            // This depends on both kits, so it is raised after either query.
            RaisePropertyChanged(() => CanReadAndWriteHotStandbySettings);
        }

        /// <summary>
        ///     Управление сервисным режимом конкретного комплекта на контроллере
        /// </summary>
        /// <param name="agent"><see cref="AgentController" /> - агент ответственный за работу с КП</param>
        /// <param name="enable">
        ///     <c>True</c> - включить, <c>False</c> - выключить
        /// </param>
        /// <param name="kit">Тип пользовательского интерфейса контроллера</param>
        /// <param name="ServiceModeEnabled">
        ///     <see langword="out" /> С заполнением результата операции <see cref="bool" /> - "Да" <c>True</c>,
        ///     "Нет" <c>False</c>, если значение не определено, то <see langword="null" /> 
        /// </param>
        private void ServiceModeManagement(
            AgentController agent,
            bool enable,
            KitNumber kit,
            out bool? ServiceModeEnabled)
        {
            // The out value is null unless the change is confirmed. The QNX path writes through
            // the agent, and the others write custom parameter CustomParamServiceModeEnable.
            ServiceModeEnabled = null;
            // The kit maps to its reserve type, with Main as the fallback.
            KP_HotReserveType hotReserveType = kit.ToReserveType(KP_HotReserveType.MainController);
            
            if (OnQNX)
            {
                if (agent.SetServiceModeActivityFor(
                    hotReserveType,
                    enable,
                    false))
                {
                    ServiceModeEnabled = enable;
                }

                return;
            }

            // Пользовательские параметры
            ParamVariant paramServiceModeEnable = new ParamVariant();
            // The requested state is written as a single boolean custom parameter.
            paramServiceModeEnable.SetValue(enable);

            var customParametersWriters =
                new Dictionary<int, ParamVariant>
                {
                    {
                        CustomParamServiceModeEnable, paramServiceModeEnable
                    }
                };

            ConfigReaderWriter vmRW = new ConfigReaderWriter(
                _kp.Agent,
                ConfigOperationType.WriteCustomParameters,
                Locator,
                null,
                customParametersWriters,
                hotReserveType,
                null
            );

            GetConnectionDataFor(hotReserveType, out var Address, out var HostName, out var TcpPort);
            // Строка подключения
            var connection_string = HostName.GetEthernetConnectionString(TcpPort);

            var curOperationName = string.Format(Resources.OperationWithServiceModeTemplate, 
                                                 enable
                                                    ? Resources.Enabling
                                                    : Resources.Disabling, connection_string
            );

            var vmTime = new ServiceWorkProgressViewModel(curOperationName, connection_string, vmRW, false);

            Dialogs.Service.ShowModal(
                ViewModelLocator.Instance.CurrentMainVM,
                vmTime,
                vmTime.Title,
                MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vmTime.AutoClosePropertyName,
                    ConfirmButtonTitle =
                        global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => vmTime.StopService()
                });

           // On success the out value reports the requested state, not a value read back from the
           // device.
           if (vmRW.Succeded)
            {
                ServiceModeEnabled = enable;
            }

            vmTime.Cleanup();
        }

        /// <summary>
        ///     Управление ролью конкретного комплекта в ГР на контроллере
        /// </summary>
        /// <param name="agent"><see cref="AgentController" /> - агент ответственный за работу с КП</param>
        /// <param name="isMainRole"><c>True</c> - Основной комплект, <c>False</c> - Резервный комплект</param>
        /// <param name="kit">Тип пользовательского интерфейса контроллера</param>
        /// <param name="HotStandbyRoleIsMainWrited">
        ///     <see langword="out" /> С заполнением результата операции - основной или нет <see cref="bool" /> - "Да" <c>True</c>,
        ///     "Нет" <c>False</c>, если значение не определено, то <see langword="null" /> 
        /// </param>
        private void HotStandbyRoleManagement(
            AgentController agent,
            bool isMainRole,
            KitNumber kit,
            out bool? HotStandbyRoleIsMainWrited)
        {
            // The out value is null unless the write is confirmed.
            HotStandbyRoleIsMainWrited = null;
            KP_HotReserveType hotReserveType = kit.ToReserveType(KP_HotReserveType.MainController);
            
            if (OnQNX)
            {
                // On QNX, true requests the Main role and false requests the Server role.
                if (agent.HotStandbySetRoleFor(
                        hotReserveType,
                        isMainRole
                            ? KP_HotReserveType.MainController
                            : KP_HotReserveType.Reserve,
                        false))
                {
                    HotStandbyRoleIsMainWrited = isMainRole;
                }

                return;
            }

            // Пользовательские параметры
            ParamVariant customParameterValueSelectByState = new ParamVariant();
            // The custom parameter CustomParamSelectByState carries true for the main role and
            // false for the reserve role.
            customParameterValueSelectByState.SetValue(isMainRole);

            var customParametersWriters =
                new Dictionary<int, ParamVariant>
                {
                    {
                        CustomParamSelectByState,
                        customParameterValueSelectByState
                    }
                };

            ConfigReaderWriter vmRW = new ConfigReaderWriter(
                _kp.Agent,
                ConfigOperationType.WriteCustomParameters,
                Locator,
                null,
                customParametersWriters,
                hotReserveType,
                null
            );

            GetConnectionDataFor(hotReserveType, out var Address, out var HostName, out var TcpPort);

            // Строка подключения
            var connection_string = HostName.GetEthernetConnectionString(TcpPort);

            var curOperationName = string.Format(Resources.OperationWithSetRoleInHSTemplate, 
                                                 isMainRole
                                                    ? Resources.MainRole
                                                    : Resources.ReserveRole, connection_string
            );

            var vmSetRole = new ServiceWorkProgressViewModel(curOperationName,
                                                             connection_string, vmRW, false);

            Dialogs.Service.ShowModal(
                ViewModelLocator.Instance.CurrentMainVM,
                vmSetRole,
                vmSetRole.Title,
                MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vmSetRole.AutoClosePropertyName,
                    ConfirmButtonTitle =
                        global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => vmSetRole.StopService()
                }
            );

            if (vmRW.Succeded)
            {
                HotStandbyRoleIsMainWrited = isMainRole;
            }

            vmSetRole.Cleanup();
        }

        /// <summary>
        ///     Управление активностью ГР конкретного комплекта на контроллере
        /// </summary>
        /// <param name="agent"><see cref="AgentController" /> - агент ответственный за работу с КП</param>
        /// <param name="enable">
        ///     <c>True</c> - включить, <c>False</c> - выключить
        /// </param>
        /// <param name="hotReserveType">Тип комплекта КП</param>
        private void HotStandbyManagement(
            AgentController agent,
            bool enable,
            KP_HotReserveType hotReserveType,
            out HotReserveState HotReserveState)
        {
            // Activity switching always goes through the IEC config writer, which has no separate
            // QNX path. The operation type selects enabling or disabling.
            HotReserveState = HotReserveState.Unknown;

            ConfigOperationType configOperationType = enable
                                                          ? ConfigOperationType.HotReserveEnable
                                                          : ConfigOperationType.HotReserveDisable;

            // Получить адрес папки, в котором хранятся настройки КП
            string settingFolderName = agent?.Physical != null
                                           ? agent.Physical.SettingsFolder
                                           : string.Empty;

            GetConnectionDataFor(hotReserveType, out var Address, out var HostName, out var TcpPort);

            var vmRW = new Melnoro.Model.Services.IEC60870.ConfigReaderWriter(
                Address,
                HostName,
                TcpPort,
                settingFolderName,
                Locator,
                configOperationType
            );

            // Строка подключения
            var connection_string = HostName.GetEthernetConnectionString(TcpPort);

            var curOperationName = string.Format(Resources.HotStandbyOperationTemplate, 
                                  enable
                                    ? Resources.Enabling
                                    : Resources.Disabling);

            var vmTime = new ServiceWorkProgressViewModel(
                curOperationName,
                connection_string,
                vmRW,
                false);

            MessageBoxResult cancel = Dialogs.Service.ShowModal(
                ViewModelLocator.Instance.CurrentMainVM,
                vmTime,
                vmTime.Title,
                MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vmTime.AutoClosePropertyName,
                    ConfirmButtonTitle =
                        global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => vmTime.StopService()
                });

            vmTime.Cleanup();

            // The reported state is taken whenever the writer returned a defined
            // KPHotReserveState. Otherwise the out value stays Unknown.
            if (vmRW.Succeded && cancel != MessageBoxResult.Cancel
                              && vmRW.KPHotReserveState != HotReserveState.Unknown
                || vmRW.KPHotReserveState != HotReserveState.Unknown)
            {
                HotReserveState = vmRW.KPHotReserveState;
            }
        }

        #endregion

        #region Свойства и команды ViewModel

        /// <summary>
        ///     Обозначение первого контроллера
        /// </summary>
        public string FirstControllerCommonName => _kp.CommonName + " #1";

        /// <summary>
        ///     Имя первого контрллера
        /// </summary>
        public string FirstControllerDeviceName => GetFullNameFor(KitNumber.FirstDevice);

        /// <summary>
        ///     Адрес V-локальной сети первого контроллера
        /// </summary>
        public string FirstControllerConnectionHost => _kp.Agent.Host;

        /// <summary>
        ///     Адрес 60870 первого контроллера
        /// </summary>
        public int FirstControllerAddressIEC => _agent.AddressIEC();

        /// <summary>
        ///     TCP-порт первого контроллера
        /// </summary>
        public ushort FirstControllerTCPIPPort => _agent.DefaultOrSelectedTCPIPPort();

        /// <summary>
        ///     Текущее состояние ГР первого контроллера <seealso cref="HotReserveState"/>
        /// </summary>
        public HotReserveState FirstControllerHotReserveState { get; private set; }

        /// <summary>
        ///     Представление текущего состояние ГР первого контроллера <seealso cref="HotReserveState"/>
        /// </summary>
        public string FirstControllerHotReserveStateName => FirstControllerHotReserveState.ToName();

        /// <summary>
        ///     Значение следующего действия по активности ГР первого контроллера
        /// </summary>
        public bool FirstControllerHotStandbyActivityNextActionValue =>
            FirstControllerHotReserveState.IsDisabled();

        /// <summary>
        ///     Описание следующего действия по активности ГР первого контроллера
        /// </summary>
        public string FirstControllerHotStandbyActivityNextActionName =>
            string.Format(
                Resources.HotStandbyCommandName, 
                FirstControllerHotStandbyActivityNextActionValue 
                    ? global::Common.Strings.Properties.Resources.SwitchOn 
                    : global::Common.Strings.Properties.Resources.SwitchOff);

        /// <summary>
        ///     Текст переключения состояния ГР первого контроллера
        /// </summary>
        public string FirstControllerHotStandbyActivityNextActionTooltip =>
            FirstControllerHotStandbyActivityNextActionValue
                ? Resources.EnableHotStandby
                : Resources.DisableHotStandby;

        /// <summary>
        ///     Получена информация: находится ли текущий комплект в ГР на первом контроллере в роли
        ///     основного <c>True</c> - да, <c>False</c> - нет
        /// </summary>
        /// <remarks>Может отсутствовать или не определённая</remarks>
        public bool? FirstControllerIsMainRole { get; private set; }

        /// <summary>
        ///     Представление роли комплекта первого контроллера V2800 Marine ГР
        /// </summary>
        public string FirstControllerRoleName
        {
            get
            {
                if (!FirstControllerIsMainRole.HasValue)
                {
                    return Resources.Unknown;
                }

                if (!FirstControllerIsMainRole.Value)
                {
                    return Resources.ReserveRole;
                }

                return Resources.MainRole;
            }
        }

        /// <summary>
        ///     Значение следующего действия по установке роли в ГР на первом контроллере
        /// </summary>
        public bool FirstControllerSetRoleNextActionValue
        {
            get
            {
                // With the role unknown, the next action falls back to DefaultSetRoleAction
                // (false, meaning reserve). Otherwise it proposes the opposite of the current
                // role.
                if (!FirstControllerIsMainRole.HasValue || !FirstControllerIsMainRole.HasValue)
                {
                    return DefaultSetRoleAction;
                }

                return !FirstControllerIsMainRole.Value;
            }
        }

        /// <summary>
        ///     Описание следующего действия по установке роли в ГР на первом контроллере
        /// </summary>
        public string FirstControllerSetRoleNextActionName =>
            string.Format(
                Resources.HotStandbySetRoleCommandName, 
                FirstControllerSetRoleNextActionValue ? Resources.MainRole : Resources.ReserveRole);

        /// <summary>
        ///     Определено состояние связи по RS-232 комплекта КП с ГР для проверки связи первого
        ///     контроллера <see cref="ConnectionAvailability" />
        /// </summary>
        public ConnectionAvailability FirstControllerStateByRS232OfHotStandby { get; private set; }

        /// <summary>
        ///     Описание состояния связи по RS-232 комплекта КП с ГР для проверки связи первого
        ///     контроллера <seealso cref="FirstControllerStateByRS232OfHotStandby" />
        /// </summary>
        public string FirstControllerStateByRS232OfHotStandbyName =>
            FirstControllerStateByRS232OfHotStandby.ToName();

        /// <summary>
        ///     Определено состояние связи по LAN комплекта КП с ГР для проверки связи первого
        ///     контроллера <see cref="ConnectionAvailability" />
        /// </summary>
        public ConnectionAvailability FirstControllerStateByLANOfHotStandby { get; private set; }

        /// <summary>
        ///     Описание состояния комплекта КП связи по LAN с ГР для проверки связи первого
        ///     контроллера <seealso cref="FirstControllerStateByLANOfHotStandby" />
        /// </summary>
        public string FirstControllerStateByLANOfHotStandbyName =>
            FirstControllerStateByLANOfHotStandby.ToName();

        /// <summary>
        ///     Находится ли первый контроллер в сервисном режиме или нет (NULL - не определено)
        /// </summary>
        public bool? FirstControllerServiceModeEnabled { get; private set; }

        /// <summary>
        ///     Значение следующего действия по сервисному режиму
        /// </summary>
        public bool FirstControllerServiceModeNextActionValue =>
            FirstControllerServiceModeEnabled.HasValue && FirstControllerServiceModeEnabled.HasValue
                ? !FirstControllerServiceModeEnabled.Value
                : DefaultServiceModeAction;

        /// <summary>
        ///     Описание следующего действия по сервисному режиму
        /// </summary>
        public string FirstControllerServiceModeNextActionName =>
            string.Format(
                Resources.ServiceModeCommandName,
                FirstControllerServiceModeNextActionValue
                  ? global::Common.Strings.Properties.Resources.SwitchOn
                  : global::Common.Strings.Properties.Resources.SwitchOff);

        /// <summary>
        ///     Command for OpenNetworkSettingsCommand commands
        /// </summary>
        public ICommand FirstControllerOpenNetworkSettingsCommand =>
            _firstControllerOpenNetworkSettingsCommand ?? (_firstControllerOpenNetworkSettingsCommand =
                new MelnoroCommand(OpenNetworkSettingsForFirstController));

        /// <summary>
        ///     Команда запроса состояния ГР первого контроллера
        /// </summary>
        public ICommand FirstControllerHotStandbyStatusQueryCommand =>
            _firstControllerHotStandbyStatusQueryCommand ?? (_firstControllerHotStandbyStatusQueryCommand =
                new MelnoroCommand(FirstControllerHotStandbyStatusQuery, CanFirstControllerHotStandbyStatusQuery));

        /// <summary>
        ///     Команда применения значения следующего действия по активности ГР на первом контроллере
        /// </summary>
        public ICommand FirstControllerApplyHotStandbyActivityNextActionCommand =>
            _firstControllerApplyHotStandbyActivityNextActionCommand ?? (_firstControllerApplyHotStandbyActivityNextActionCommand =
                new MelnoroCommand(
                    FirstControllerApplyHotStandbyActivityNextAction,
                    CanApplyHotStandbyActivityNextActionForFirstController));

        /// <summary>
        ///     Команда применения значение роли комплекта в ГР для первого контроллера
        /// </summary>
        public ICommand FirstControllerApplySetRoleNextActionCommand =>
            _firstControllerApplySetRoleNextActionCommand ?? (_firstControllerApplySetRoleNextActionCommand =
                new MelnoroCommand(
                    FirstControllerApplySetRoleNextAction,
                    CanApplySetRoleNextActionForFirstController));

        /// <summary>
        ///     Команда применения значение действия по сервисному режиму для ГР на первом контроллере
        /// </summary>
        public ICommand FirstControllerApplyServiceModeNextActionCommand =>
            _firstControllerApplyServiceModeNextActionCommand ?? (_firstControllerApplyServiceModeNextActionCommand =
                new MelnoroCommand(
                    FirstControllerApplyServiceModeNextAction,
                    CanApplyServiceModeNextActionForFirstController));


        /// <summary>
        ///     Открыть окно с параметрами подключения для первого контроллера
        /// </summary>
        private void OpenNetworkSettingsForFirstController()
        {
            OpenNetworkSettingsFor(KitNumber.FirstDevice);
        }

        /// <summary>
        ///     Имеется ли доступ к первому контроллеру
        /// </summary>
        /// <returns><c>True</c> - доступен, <c>Fasle</c> - недоступен</returns>
        private bool CanFirstControllerHotStandbyStatusQuery()
        {
            return HasConnectionData(KP_HotReserveType.MainController);
        }

        /// <summary>
        ///     Запросить состояние ГР для первого контроллера
        /// </summary>
        private void FirstControllerHotStandbyStatusQuery()
        {
            HotReserveState state = GetHotReserveState(
                _agent,
                KP_HotReserveType.MainController,
                out ControllerCommonStatus kpStatus,
                out HotStandbyCommonStatus hsStatus,
                out bool? serviceModeEnabled);

            FirstControllerHotReserveState = state;

            // Only the first controller's query keeps _kp.HotReserveActive in step with the
            // device. The flag is flipped only when it disagrees with the reported state. The
            // available-IP lists depend on this flag, so they change after this query.
            if (_kp.HotReserveActive && FirstControllerHotReserveState.IsDisabled()
                || !_kp.HotReserveActive && FirstControllerHotReserveState.IsEnabled())
            {
                _kp.HotReserveActive = !_kp.HotReserveActive;
            }

            if (kpStatus != null)
            {
                FirstControllerIsMainRole = kpStatus.IsMainRole;
            }
            else
            {
                // default(bool?) is null, which RoleName shows as Unknown and which disables the
                // role command.
                FirstControllerIsMainRole = default;
            }

            if (hsStatus != null)
            {
                FirstControllerStateByRS232OfHotStandby = hsStatus.ThereIsConnectByRS232
                                                              ? ConnectionAvailability.Ok
                                                              : ConnectionAvailability.Fail;

                FirstControllerStateByLANOfHotStandby = hsStatus.ThereIsConnectByLAN
                                                            ? ConnectionAvailability.Ok
                                                            : ConnectionAvailability.Fail;
            }
            else
            {
                // No hot-standby status was returned, so both link states go back to the
                // not-queried marker.
                FirstControllerStateByRS232OfHotStandby = (ConnectionAvailability)(-1);
                FirstControllerStateByLANOfHotStandby = (ConnectionAvailability)(-1);
            }

            FirstControllerServiceModeEnabled = serviceModeEnabled;

            HotStandbyStateUpdateFor(KitNumber.FirstDevice);
        }

        /// <summary>
        ///     Возможно ли применить значение следующего действия по ГР для первого контроллера
        /// </summary>
        /// <returns></returns>
        private bool CanApplyHotStandbyActivityNextActionForFirstController()
        {
            return FirstControllerHotReserveState.IsMutable();
        }

        /// <summary>
        ///     Применить значение следующего действия по активности ГР для первого контроллера
        /// </summary>
        private void FirstControllerApplyHotStandbyActivityNextAction()
        {
            var needEnable = FirstControllerHotStandbyActivityNextActionValue;

            string curOppeation = string.Format(OperationFullNameTemplate, 
                                  Resources.HotStandbySettings,
                                  needEnable
                                      ? Resources.EnablingHotStandbyModeForPrimaryController
                                      : Resources.DisablingHotStandbyModeForPrimaryController);

            // Logged with the device name before the switch runs.
            Audit.AddRecord(curOppeation, FirstControllerDeviceName);

            HotStandbyManagement(
                _agent, 
                needEnable, 
                KP_HotReserveType.MainController, out var HotReserveState);

            // The state is queried again after the switch rather than trusting the out value, so
            // the display shows what the controller reports. The audit record above is written
            // before the operation, so an attempt is logged whatever its outcome.
            FirstControllerHotStandbyStatusQuery();
        }

        /// <summary>
        ///     Можно ли применить значение следующего действия по установке роли в ГР на первом
        ///     контроллере
        /// </summary>
        /// <returns></returns>
        private bool CanApplySetRoleNextActionForFirstController()
        {
            // The role can be changed only once a status query has reported a role. An unknown
            // role leaves the command disabled.
            return FirstControllerIsMainRole.HasValue
                   && FirstControllerIsMainRole.HasValue;
        }

        /// <summary>
        ///     Применить значение следующего действия по установке роли в ГР на первом контроллере
        /// </summary>
        private void FirstControllerApplySetRoleNextAction()
        {
            var enableRole = FirstControllerSetRoleNextActionValue;

            string role_name = (enableRole
                                  ? Resources.MainRole
                                  : Resources.ReserveRole) + " " +
                              Resources.ForMainController;

            string opeation_name = string.Format(Resources.OperationWithSetRoleInHSTemplate, role_name, FirstControllerDeviceName);

            string curOppeation = string.Format(
                OperationFullNameTemplate, 
                Resources.HotStandbySettings, opeation_name);
            
            // The role change is audited before it is attempted.
            Audit.AddRecord(curOppeation, FirstControllerDeviceName);

            HotStandbyRoleManagement(
                _agent, 
                enableRole, KitNumber.FirstDevice, 
                out var HotStandbyRoleIsMainWrited);

            // The role is re-read from the device after the write, and the role command stays
            // enabled only if that read returns a role.
            FirstControllerHotStandbyStatusQuery();
        }

        /// <summary>
        ///     Можно ли применить значение следующего действия по сервисному режиму для первого
        ///     контроллера
        /// </summary>
        /// <returns></returns>
        private bool CanApplyServiceModeNextActionForFirstController()
        {
            // The service-mode command is enabled only after the current mode is known.
            return FirstControllerServiceModeEnabled.HasValue
                   && FirstControllerServiceModeEnabled.HasValue;
        }

        /// <summary>
        ///     Применить значение следующего действия по сервисному режиму для первого контроллера
        /// </summary>
        private void FirstControllerApplyServiceModeNextAction()
        {
            // There is no re-query here. The out value is null unless the write was confirmed, and
            // a null disables the service-mode command until the next status query.
            ServiceModeManagement(
                _agent, 
                FirstControllerServiceModeNextActionValue, 
                KitNumber.FirstDevice, 
                out var ServiceModeEnabled);

            // The next-action value and name are derived from the mode, so they are raised
            // together with it.
            FirstControllerServiceModeEnabled = ServiceModeEnabled;

            RaisePropertyChanged(() => FirstControllerServiceModeEnabled);
            RaisePropertyChanged(() => FirstControllerServiceModeNextActionValue);
            RaisePropertyChanged(() => FirstControllerServiceModeNextActionName);
        }

        /// <summary>
        ///     Обозначение второго контроллера
        /// </summary>
        public string SecondControllerCommonName => _kp.CommonName + " #2";

        /// <summary>
        ///     Имя второго контрллера
        /// </summary>
        public string SecondControllerDeviceName => GetFullNameFor(KitNumber.SecondDevice);

        /// <summary>
        ///     Адрес V-локальной сети второго контроллера
        /// </summary>
        public string SecondControllerConnectionHost => _kp.Agent.HostMP2;

        /// <summary>
        ///     Адрес 60870 второго контроллера
        /// </summary>
        public int SecondControllerAddressIEC => _agent.AddressIEC();

        /// <summary>
        ///     TCP-порт второго контроллера
        /// </summary>
        public ushort SecondControllerTCPIPPort => _agent.DefaultOrSelectedTCPIPPort();

        /// <summary>
        ///     Текущее состояние ГР второго контроллера <seealso cref="HotReserveState" />
        /// </summary>
        public HotReserveState SecondControllerHotReserveState { get; private set; }

        /// <summary>
        ///     Представление текущего состояние ГР второго контроллера
        ///     <seealso cref="HotReserveState" />
        /// </summary>
        public string SecondControllerHotReserveStateName => SecondControllerHotReserveState.ToName();

        /// <summary>
        ///     Значение следующего действия по активности ГР второго контроллера
        /// </summary>
        public bool SecondControllerHotStandbyActivityNextActionValue =>
            SecondControllerHotReserveState.IsDisabled();

        /// <summary>
        ///     Описание следующего действия по активности ГР второго контроллера
        /// </summary>
        public string SecondControllerHotStandbyActivityNextActionName =>
              string.Format(
                  Resources.HotStandbyCommandName, 
                  SecondControllerHotStandbyActivityNextActionValue 
                      ? global::Common.Strings.Properties.Resources.SwitchOn 
                      : global::Common.Strings.Properties.Resources.SwitchOff);

        /// <summary>
        ///     Текст переключения состояния ГР второго контроллера
        /// </summary>
        public string SecondControllerHotStandbyActivityNextActionTooltip =>
            SecondControllerHotStandbyActivityNextActionValue
                ? Resources.EnableHotStandby
                : Resources.DisableHotStandby;

        /// <summary>
        ///     Получена информация: находится ли текущий комплект в ГР на втором контроллере в роли
        ///     основного <c>True</c> - да, <c>False</c> - нет
        /// </summary>
        /// <remarks>Может отсутствовать или не определённая</remarks>
        public bool? SecondControllerIsMainRole { get; private set; }

        /// <summary>
        ///     Представление роли комплекта второго контроллера V2800 Marine ГР
        /// </summary>
        public string SecondControllerRoleName
        {
            get
            {
                if (!SecondControllerIsMainRole.HasValue)
                {
                    return Resources.Unknown;
                }

                if (!SecondControllerIsMainRole.Value)
                {
                    return Resources.ReserveRole;
                }

                return Resources.MainRole;
            }
        }

        /// <summary>
        ///     Значение следующего действия по установке роли в ГР на втором контроллере
        /// </summary>
        public bool SecondControllerSetRoleNextActionValue
        {
            get
            {
                // Same rule as for the first controller: an unknown role gives
                // DefaultSetRoleAction, and a known role gives its opposite.
                if (!SecondControllerIsMainRole.HasValue
                    || !SecondControllerIsMainRole.HasValue)
                {
                    return DefaultSetRoleAction;
                }

                return !SecondControllerIsMainRole.Value;
            }
        }

        /// <summary>
        ///     Описание следующего действия по установке роли в ГР на втором контроллере
        /// </summary>
        public string SecondControllerSetRoleNextActionName =>
            string.Format(
                Resources.HotStandbySetRoleCommandName, 
                SecondControllerSetRoleNextActionValue ? Resources.MainRole : Resources.ReserveRole);

        /// <summary>
        ///     Определено состояние связи по RS-232 комплекта КП с ГР для проверки связи второго
        ///     контроллера <see cref="ConnectionAvailability" />
        /// </summary>
        public ConnectionAvailability SecondControllerStateByRS232OfHotStandby { get; private set; }

        /// <summary>
        ///     Описание состояния связи по RS-232 комплекта КП с ГР для проверки связи второго
        ///     контроллера <seealso cref="SecondControllerStateByRS232OfHotStandby" />
        /// </summary>
        public string SecondControllerStateByRS232OfHotStandbyName =>
            SecondControllerStateByRS232OfHotStandby.ToName();

        /// <summary>
        ///     Определено состояние связи по LAN комплекта КП с ГР для проверки связи второго
        ///     контроллера <see cref="ConnectionAvailability" />
        /// </summary>
        public ConnectionAvailability SecondControllerStateByLANOfHotStandby { get; private set; }

        /// <summary>
        ///     Описание состояния комплекта КП связи по LAN с ГР для проверки связи второго
        ///     контроллера <seealso cref="SecondControllerStateByLANOfHotStandby" />
        /// </summary>
        public string SecondControllerStateByLANOfHotStandbyName =>
            SecondControllerStateByLANOfHotStandby.ToName();

        /// <summary>
        ///     Находится ли второй контроллер в сервисном режиме или нет (NULL - не определено)
        /// </summary>
        public bool? SecondControllerServiceModeEnabled { get; private set; }

        /// <summary>
        ///     Значение следующего действия по сервисному режиму
        /// </summary>
        public bool SecondControllerServiceModeNextActionValue =>
            SecondControllerServiceModeEnabled.HasValue && SecondControllerServiceModeEnabled.HasValue
                ? !SecondControllerServiceModeEnabled.Value
                : DefaultServiceModeAction;

        /// <summary>
        ///     Описание следующего действия по сервисному режиму
        /// </summary>
        public string SecondControllerServiceModeNextActionName =>
            string.Format(
                Resources.ServiceModeCommandName, 
                SecondControllerServiceModeNextActionValue 
                    ? global::Common.Strings.Properties.Resources.SwitchOn 
                    : global::Common.Strings.Properties.Resources.SwitchOff);

        /// <summary>
        ///     Command for OpenNetworkSettingsCommand commands
        /// </summary>
        public ICommand SecondControllerOpenNetworkSettingsCommand =>
            _secondControllerOpenNetworkSettingsCommand ?? (_secondControllerOpenNetworkSettingsCommand =
                new MelnoroCommand(OpenNetworkSettingsForSecondController));

        /// <summary>
        ///     Команда запроса состояния ГР второго контроллера
        /// </summary>
        public ICommand SecondControllerHotStandbyStatusQueryCommand =>
            _secondControllerHotStandbyStatusQueryCommand ?? (_secondControllerHotStandbyStatusQueryCommand =
                new MelnoroCommand(SecondControllerHotStandbyStatusQuery, CanSecondControllerHotStandbyStatusQuery));

        /// <summary>
        ///     Команда применения значения следующего действия по активности ГР на втором контроллере
        /// </summary>
        public ICommand SecondControllerApplyHotStandbyActivityNextActionCommand =>
            _secondControllerApplyHotStandbyActivityNextActionCommand ?? (_secondControllerApplyHotStandbyActivityNextActionCommand =
                new MelnoroCommand(
                    SecondControllerApplyHotStandbyActivityNextAction,
                    CanApplyHotStandbyActivityNextActionForSecondController));

        /// <summary>
        ///     Команда применения значение роли комплекта в ГР для второго контроллера
        /// </summary>
        public ICommand SecondControllerApplySetRoleNextActionCommand =>
            _secondControllerApplySetRoleNextActionCommand ?? (_secondControllerApplySetRoleNextActionCommand =
                new MelnoroCommand(
                    SecondControllerApplySetRoleNextAction,
                    CanApplySetRoleNextActionForSecondController));

        /// <summary>
        ///     Команда применения значение действия по сервисному режиму для ГР на втором контроллере
        /// </summary>
        public ICommand SecondControllerApplyServiceModeNextActionCommand =>
            _secondControllerApplyServiceModeNextActionCommand ?? (_secondControllerApplyServiceModeNextActionCommand =
                new MelnoroCommand(
                    SecondControllerApplyServiceModeNextAction,
                    CanApplyServiceModeNextActionForSecondController));


        /// <summary>
        ///     Открыть окно с параметрами подключения для второго контроллера
        /// </summary>
        private void OpenNetworkSettingsForSecondController()
        {
            OpenNetworkSettingsFor(KitNumber.SecondDevice);
        }

        /// <summary>
        ///     Имеется ли доступ ко второму контроллеру
        /// </summary>
        /// <returns><c>True</c> - доступен, <c>Fasle</c> - недоступен</returns>
        private bool CanSecondControllerHotStandbyStatusQuery()
        {
            return HasConnectionData(KP_HotReserveType.MainController);
        }

        /// <summary>
        ///     Запросить состояние ГР второго контроллера
        /// </summary>
        private void SecondControllerHotStandbyStatusQuery()
        {
            HotReserveState state = GetHotReserveState(
                _agent,
                KP_HotReserveType.MainController,
                out ControllerCommonStatus kpStatus,
                out HotStandbyCommonStatus hsStatus,
                out bool? serviceModeEnabled);

            SecondControllerHotReserveState = state;

            if (kpStatus != null)
            {
                SecondControllerIsMainRole = kpStatus.IsMainRole;
            }
            else
            {
                // A null role shows as Unknown and disables the role command for the second
                // controller.
                SecondControllerIsMainRole = default;
            }

            if (hsStatus != null)
            {
                SecondControllerStateByRS232OfHotStandby = hsStatus.ThereIsConnectByRS232
                                                              ? ConnectionAvailability.Ok
                                                              : ConnectionAvailability.Fail;

                SecondControllerStateByLANOfHotStandby = hsStatus.ThereIsConnectByLAN
                                                            ? ConnectionAvailability.Ok
                                                            : ConnectionAvailability.Fail;
            }
            else
            {
                // No hot-standby status was returned, so both link states go back to the
                // not-queried marker.
                SecondControllerStateByRS232OfHotStandby = (ConnectionAvailability)(-1);
                SecondControllerStateByLANOfHotStandby = (ConnectionAvailability)(-1);
            }

            SecondControllerServiceModeEnabled = serviceModeEnabled;

            HotStandbyStateUpdateFor(KitNumber.SecondDevice);
        }

        /// <summary>
        ///     Возможно ли применить значение следующего действия по ГР для второго контроллера
        /// </summary>
        /// <returns></returns>
        private bool CanApplyHotStandbyActivityNextActionForSecondController()
        {
            return SecondControllerHotReserveState.IsMutable();
        }

        /// <summary>
        ///     Применить значение следующего действия по активности ГР для второго контроллера
        /// </summary>
        private void SecondControllerApplyHotStandbyActivityNextAction()
        {
            var needEnable = SecondControllerHotStandbyActivityNextActionValue;

            string curOppeation = string.Format(OperationFullNameTemplate, 
                       Resources.HotStandbySettings,
                       needEnable
                           ? Resources.EnablingHotStandbyModeForBackupController
                           : Resources.DisablingHotStandbyModeForBackupController);

            // The second controller's switch is logged before it runs.
            Audit.AddRecord(curOppeation, SecondControllerDeviceName);

            HotStandbyManagement(
                _agent, 
                needEnable, 
                KP_HotReserveType.MainController, out var HotReserveState);

            // The second controller's state is re-read after the switch. That query does not touch
            // _kp.HotReserveActive.
            SecondControllerHotStandbyStatusQuery();
        }

        /// <summary>
        ///     Можно ли применить значение следующего действия по установке роли в ГР на втором
        ///     контроллере
        /// </summary>
        /// <returns></returns>
        private bool CanApplySetRoleNextActionForSecondController()
        {
            return SecondControllerIsMainRole.HasValue
                   && SecondControllerIsMainRole.HasValue;
        }

        /// <summary>
        ///     Применить значение следующего действия по установке роли в ГР на втором контроллере
        /// </summary>
        private void SecondControllerApplySetRoleNextAction()
        {
            var enableRole = SecondControllerSetRoleNextActionValue;

            string role_name = (enableRole
                                    ? Resources.MainRole
                                    : Resources.ReserveRole) +
                               " " + Resources.ForBackupController;

            string opeation_name = 
                            string.Format(Resources.OperationWithSetRoleInHSTemplate, 
                            role_name, SecondControllerDeviceName);

            string curOppeation = string.Format(OperationFullNameTemplate,
                       Resources.HotStandbySettings,
                       opeation_name);

            // The second controller's role change is audited before it is attempted.
            Audit.AddRecord(curOppeation, SecondControllerDeviceName);

            HotStandbyRoleManagement(
                _agent, 
                enableRole, 
                KitNumber.SecondDevice, 
                out var HotStandbyRoleIsMainWrited);

            SecondControllerHotStandbyStatusQuery();
        }

        /// <summary>
        ///     Можно ли применить значение следующего действия по сервисному режиму для второго
        ///     контроллера
        /// </summary>
        /// <returns></returns>
        private bool CanApplyServiceModeNextActionForSecondController()
        {
            return SecondControllerServiceModeEnabled.HasValue
                   && SecondControllerServiceModeEnabled.HasValue;
        }

        /// <summary>
        ///     Применить значение следующего действия по сервисному режиму для второго контроллера
        /// </summary>
        private void SecondControllerApplyServiceModeNextAction()
        {
            ServiceModeManagement(
                _agent, 
                SecondControllerServiceModeNextActionValue, 
                KitNumber.SecondDevice, 
                out var ServiceModeEnabled);

            // The next-action value and name are derived from the mode, so they are raised
            // together with it.
            SecondControllerServiceModeEnabled = ServiceModeEnabled;

            RaisePropertyChanged(() => SecondControllerServiceModeEnabled);
            RaisePropertyChanged(() => SecondControllerServiceModeNextActionValue);
            RaisePropertyChanged(() => SecondControllerServiceModeNextActionName);
        }

        /// <summary>
        ///     Признак активности ГР
        /// </summary>
        public IPropertyBase HotReserveActive => _kp?.Config?.Properties?.HotReserveActive;

        /// <summary>
        ///     Признак, что КП может перейти в состояние ГР
        /// </summary>
        public IPropertyBase HotReserveControl => HotReserveConfig?.Properties?.ControlPU;

        /// <summary>
        ///     Отображать ли состояние ГР контроллера V2800
        /// </summary>
        /// <remarks>Доступен у контроллеров >= v.1.11</remarks>
        public bool HotReserveVisible => HotReserveActive != null && _kp.SupportHotReserve();

        /// <summary>
        ///     Контролер работает под управлением QNX
        /// </summary>
        public bool OnQNX => _kp.OnQNX();

        /// <summary>
        ///     Поддержка работы контроллера в состоянии ГР под управлением QNX
        /// </summary>
        public bool HotStandbyOnQNX => _kp.SupportHotReserveOnQNX();

        /// <summary>
        ///     Конфигурация интерфейса RS232
        /// </summary>
        public IPropertyBase InterfacesRs => HotReserveConfig?.Properties.RS232;

        /// <summary>
        ///     Контролер работает под управлением Linux
        /// </summary>
        public bool OnLinux => _kp.OnLinux();

        /// <summary>
        ///     Поддержка работы контроллера в состоянии ГР под управлением Linux
        /// </summary>
        public bool HotStandbyOnLinux => _kp.SupportHotReserveOnLinux();

        /// <summary>
        ///     Конфигурация ГР контроллера
        /// </summary>
        private HotReserveConfig HotReserveConfig => _kp.HotReserve();

        /// <summary>
        ///     Обозначение первого контроллера
        /// </summary>
        public string IPAddressFirstControllerName =>
              $"{(global::Common.Strings.Properties.Resources.IpAddress)} {FirstControllerCommonName}";

        /// <summary>
        ///     Обозначение второго контроллера
        /// </summary>
        public string IPAddressSecondControllerName =>
            $"{(global::Common.Strings.Properties.Resources.IpAddress)} {SecondControllerCommonName}";

        /// <summary>
        ///     IP-адрес первого МП при работе в ГР
        /// </summary>
        public IPropertyBase FirstControllerIpAddressInHotStandby =>
            HotReserveConfig?.Properties.IP_MP1;

        /// <summary>
        ///     IP-адрес второго МП при работе в ГР
        /// </summary>
        public IPropertyBase SecondControllerIpAddressInHotStandby =>
            HotReserveConfig?.Properties.IP_MP2;

        /// <summary>
        ///     Список возможных IP-адресов первого МП контроллера при работе в ГР
        /// </summary>
        /// <remarks>Имеет значение только для ГР</remarks>
        public IEnumerable<string> FirstControllerAvailableIps
        {
            get
            {
                // The list is filled only when the controller supports hot standby, it is marked
                // active and a config exists. In every other case it is an empty array, so the
                // binding always gets a list.
                if (_kp.SupportHotReserve() && _kp.HotReserveActive && HotReserveConfig != null)
                {
                    return HotReserveConfig.IP_HotLinksMP1;
                }

                return new string[0];
            }
        }

        /// <summary>
        ///     Список возможных IP-адресов второго МП контроллера при работе в ГР
        /// </summary>
        /// <remarks>Имеет значение только для ГР</remarks>
        public IEnumerable<string> SecondControllerAvailableIps
        {
            get
            {
                // Same conditions as the first controller's list.
                if (_kp.SupportHotReserve() && _kp.HotReserveActive && HotReserveConfig != null)
                {
                    return HotReserveConfig.IP_HotLinksMP2;
                }

                return new string[0];
            }
        }

        /// <summary>
        ///     Разрешить только первому контроллеру управлять ролями комплектов ГР
        /// </summary>
        /// <remarks>ГР, обращение к конфигурации</remarks>
        public bool RoleManagementIsAllowed
        {
            // Reads and writes the ControlPU flag of the hot-standby config. Without a config the
            // getter reads false and the setter does nothing.
            get => HotReserveConfig != null && HotReserveConfig.ControlPU;
            set
            {
                // A repeated value is ignored, so no redundant change notification is raised.
                if (HotReserveConfig == null || HotReserveConfig.ControlPU == value)
                {
                    return;
                }

                HotReserveConfig.ControlPU = value;

                RaisePropertyChanged(() => RoleManagementIsAllowed);
            }
        }

        /// <summary>
        ///     Номер TCP-порта
        /// </summary>
        public IPropertyBase TCPIPPort => HotReserveConfig?.Properties.TCPIPPort;

        /// <summary>
        ///     Диапазон допуступных TCP-портов
        /// </summary>
        public string TCPIPPortRange
        {
            get
            {
                if (HotReserveConfig == null)
                {
                    return string.Empty;
                }

                // The range title is built with NumberValidTcpIpPort, which is 4.
                return HotReserveConfig.TCPIPPort.GetTCPIpPortRangeTitle(NumberValidTcpIpPort);
            }
        }

        /// <summary>
        ///     Номер канала
        /// </summary>
        public IPropertyBase ChannelNumberRS => HotReserveConfig?.Properties.ChannelNumber;

        /// <summary>
        ///     Конфигурация источников флагов ГР
        /// </summary>
        public IEnumerable<HotReserveMainConfigViewModel> HotReserveMainConfig =>
            _hotReserveMainConfig;

        /// <summary>
        ///     Можно ли запросить состояния ГР и загрузить настройки ГР с контроллера
        /// </summary>
        public bool CanReadAndWriteHotStandbySettings
        {
            get
            {
                // Reading and writing the hot-standby settings is allowed only when both kits
                // report Enabled and the agent's Main and Reserve statuses both show LAN and RS-232
                // links up. GetHotReserveState fills those agent status objects, so this stays
                // false until both kits have been queried successfully.
                return FirstControllerHotReserveState == HotReserveState.Enabled
                       && SecondControllerHotReserveState == HotReserveState.Enabled
                       && _agent.HotStandbyStatusMain.ThereIsConnectByLAN
                       && _agent.HotStandbyStatusMain.ThereIsConnectByRS232
                       && _agent.HotStandbyStatusReserve.ThereIsConnectByLAN
                       && _agent.HotStandbyStatusReserve.ThereIsConnectByRS232;
            }
        }

        /// <summary>
        ///     Прочитать конфигурацию ГР контроллера V2800 Marine
        /// </summary>
        public ICommand ReadHotStandbySettingsCommand =>
            Locator.GetInstance<ConfigViewModel>().ReadHotStandbyCommand;

        /// <summary>
        ///     Записать конфигурацию ГР контроллера V2800 Marine
        /// </summary>
        public ICommand WriteHotStandbySettingsCommand =>
            Locator.GetInstance<ConfigViewModel>().WriteHotStandbyCommand;

        /// <summary>
        ///     Обновить представление настроек ГР
        /// </summary>
        private void RefreshHotReserveView()
        {
            RaisePropertyChanged(() => HotStandbyOnLinux);
            RaisePropertyChanged(() => InterfacesRs);
            RaisePropertyChanged(() => HotReserveControl);
            RaisePropertyChanged(() => HotReserveActive);
            RaisePropertyChanged(() => HotReserveControl);
            RaisePropertyChanged(() => HotReserveVisible);
            RaisePropertyChanged(() => HotStandbyOnQNX);
            RaisePropertyChanged(() => HotReserveConfig);

            RaisePropertyChanged(() => IPAddressFirstControllerName);
            RaisePropertyChanged(() => IPAddressSecondControllerName);
            RaisePropertyChanged(() => FirstControllerIpAddressInHotStandby);
            RaisePropertyChanged(() => SecondControllerIpAddressInHotStandby);
            RaisePropertyChanged(() => FirstControllerAvailableIps);
            RaisePropertyChanged(() => SecondControllerAvailableIps);

            RaisePropertyChanged(() => ChannelNumberRS);

            RaisePropertyChanged(() => RoleManagementIsAllowed);

            RaisePropertyChanged(() => TCPIPPort);
            RaisePropertyChanged(() => TCPIPPortRange);

            RaisePropertyChanged(() => ChannelNumberRS);
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        ///     Обработчик события: состояние конфигурация изменилась
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы события: Состояние конфигурации и ранг оповещения</param>
        private void HotReserveSettings_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Any edit to one of the subscribed config properties refreshes the whole settings
            // view.
            RefreshHotReserveView();
        }

        /// <summary>
        ///     Обработчик сообщения когда все данные с контроллера прочитаны
        /// </summary>
        /// <param name="obj">Статус чтения, если OK - всё прочитано</param>
        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            // The message content is ignored, and the view is refreshed whatever the read status.
            RefreshHotReserveView();
        }

        #endregion

        #region Поля window

        /// <summary>
        ///     Обозначение окна
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     Command for OpenHelp object
        /// </summary>
        public ICommand OpenHelpCommand =>
            _openHelpCommand ?? (_openHelpCommand = new MelnoroCommand(OpenHelp, CanOpenHelp));

        /// <summary>
        ///     Command for closing window
        /// </summary>
        public ICommand CloseWindowCommand =>
            _closeWindowCommand ?? (_closeWindowCommand = new MelnoroCommand(CloseWindow));

        /// <summary>
        ///     Есть ли помощь
        /// </summary>
        /// <returns>true - есть</returns>
        private bool CanOpenHelp()
        {
            // The help command is enabled only while the help file exists on disk.
            return File.Exists(_help_full_name);
        }

        /// <summary>
        ///     Запрошена помощь
        /// </summary>
        private void OpenHelp()
        {
            string alarmNumberForFiltration = string.Empty;
            // Opens the help file with an empty topic.
            Help.ShowHelp(null, _help_full_name, HelpNavigator.Topic, alarmNumberForFiltration);
        }

        /// <summary>
        ///     Закрыть окно
        /// </summary>
        private void CloseWindow()
        {
            // Setting NeedClose lets the auto-close mechanism close the window.
            NeedClose = true; // Закрыть окно
        }

        //// Локатор сервисов
        private IServiceLocator Locator => ServiceLocator.Current;

        //// Аудит для журналирования действий пользователя
        protected IAudit Audit => Locator.GetInstance<IAudit>();

        #endregion
    }
}
