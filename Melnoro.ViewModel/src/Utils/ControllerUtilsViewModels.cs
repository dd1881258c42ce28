/*
 * Wraps each controller operation in a modal progress dialog shown over the current main view
 * model. These operations include identification, status and hot-standby polls, service mode, role
 * and number setting, IP change, socket and connection checks, parameter and network-config reads
 * and writes, and a password change. Most methods follow the same path: pick the kit and
 * connection string, build a worker (Preparer, ConfigReaderWriter or a check service), show it
 * through ServiceWorkProgressViewModel or SlowOperationIndicatorViewModel, report success only
 * when the worker succeeded and the dialog did not return Cancel, then call Cleanup. Both static
 * fields are shared by all methods, so SetServiceLocator and SetMessengerInstance must run before
 * the members that read them. The config-writing methods check the access level first and end with
 * ServiceViewModel After… calls and audit records.
 */
namespace Melnoro.ViewModel.Utils
{
    using Dialogs;

    using global::Melnoro.CfgFiles;
    using global::Melnoro.CfgFiles.Common;
    using global::Melnoro.CfgFiles.RAY;
    using global::Melnoro.Function.KP;
    using global::Melnoro.IKPBasis;
    using global::Melnoro.IKPBasis.Common;
    using global::Melnoro.IKPBasis.CommonExtensions;
    using global::Melnoro.IKPBasis.IEC60870;
    using global::Melnoro.IKPBasis.KP;
    using global::Melnoro.IecLibrary;
    using global::Melnoro.Logic.KP;
    using global::Melnoro.Logic.KP.Commands;
    using global::Melnoro.Model.KP;
    using global::Melnoro.Model.KP.Controllers;
    using global::Melnoro.Model.KP.Interfaces;
    using global::Melnoro.Model.KP.Objects;
    using global::Melnoro.Model.Services;
    using global::Melnoro.Model.Services.AccessLevel;
    using global::Melnoro.Model.Models;
    using global::Melnoro.Model.Services.Audit;
    using global::Melnoro.Model.Services.ConfigurationController;
    using global::Melnoro.Model.Services.FileTransfer;
    using global::Melnoro.Model.Services.IEC60870;
    using global::Melnoro.Model.Services.Update;
    using global::Melnoro.Model.Services.Utils;
    using global::Melnoro.ViewModel.DialogViewModels;
    using global::Melnoro.ViewModel.PageViewModels.Service;
    using global::Melnoro.Strings;
    using global::Melnoro.ViewModel.Main;
    using global::Melnoro.ViewModel.Messages;

    using global::Grid;

    using GalaSoft.MvvmLight.Messaging;

    using lib60870;

    using CommonServiceLocator;

    using NLog;

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading;
    using global::System.Windows;
    using ConfigurationExtensions = global::Melnoro.Model.Services.ConfigurationController.ConfigurationExtensions;
    using ConfigReaderWriter = global::Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter;
    using ExtensionsModel = global::Melnoro.Model.KP.ExtensionsModel;

    /// <summary>
    ///     Вспомогательный класс для работы с подключениями к контроллерам
    /// </summary>
    internal static class ControllerUtilsViewModels
    {
        /// <summary>
        ///     Экземпляр локатора сервисов
        /// </summary>
        private static IServiceLocator _serviceLocator;

        /// <summary>
        ///     Экземпляр сервиса сообщений
        /// </summary>
        private static IMessenger _messengerInstance;

        /// <summary>
        ///     Установка инструмента во внутреннюю переменную класса
        /// </summary>
        /// <param name="serviceLocator"> Локатор сервисов </param>
        public static void SetServiceLocator(IServiceLocator serviceLocator)
        {
            // Must run before any member here that reads _serviceLocator; those members
            // dereference it directly, so an unset locator makes them throw
            // NullReferenceException.
            _serviceLocator = serviceLocator;
        }

        /// <summary>
        ///     Установка экземпляра сервиса сообщений
        /// </summary>
        /// <param name="messenger"> Экземпляр сервиса сообщений </param>
        public static void SetMessengerInstance(IMessenger messenger)
        {
            // Only the network-config methods use this messenger, to send
            // WriteConfigCompletedMessage, ReadStartedMessage and ReadCompletedMessage, so it must
            // be set before they run.
            _messengerInstance = messenger;
        }

        /// <summary>
        ///     Возвращает выбранный комплект основного или резервного контроллера
        /// </summary>
        /// <param name="kp"> Контроллер </param>
        /// <returns> Выбранный комплект </returns>
        public static KitNumber SelectedKit(this Controller kp)
        {
            // A null controller falls back to the first kit instead of throwing; otherwise the
            // answer comes from the agent overload below.
            return kp != null ? SelectedKit(kp.Agent) : KitNumber.FirstDevice;
        }

        /// <summary>
        ///     Возвращает выбранный комплект основного или резервного контроллера
        /// </summary>
        /// <param name="agent"> Агент контроллера </param>
        /// <returns> Выбранный комплект </returns>
        public static KitNumber SelectedKit(this AgentController agent)
        {
            // The second kit is reported only when the controller list view model exists and says
            // the reserve controller of this agent is selected; a null view model and a main
            // selection both give FirstDevice.
            ControllersListViewModel instance = _serviceLocator.GetInstance<ControllersListViewModel>();
            return instance != null ? instance.IsSelectedReserveController(agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice : KitNumber.FirstDevice;
        }

        /// <summary>
        ///     Отобразить диалог с вопросом о смене ip контроллера
        /// </summary>
        /// <param name="controller"> Агент контроллера, для которого вызывается диалог </param>
        public static void ChangeIPController(AgentController controller)
        {
            // Does nothing unless the agent is in IP-change mode, so callers such as
            // FactoryConfiguration can call it unconditionally.
            if (!controller.ModeChangeIP)
                return;

            // ReSharper disable once UseIndexedProperty
            KP_HotReserveType hotReserveType = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            // The target kit comes from the current selection in the controller list rather than
            // from a parameter; the explicit overload below does the work, and its result is not
            // passed on.
            SetIPController(controller, hotReserveType);
        }

        /// <summary>
        ///     Вызвать окно смены IP-адреса контроллера
        /// </summary>
        /// <param name="agentController"> Контроллер </param>
        /// <param name="hotReserveType"> Основной/резервный </param>
        /// <param name="host"> Хост </param>
        /// <returns> true - успешно </returns>
        public static bool SetIPController(AgentController agentController, KP_HotReserveType hotReserveType, string host = "")
        {
            // The work runs as a lambda handed to the indicator view model, and vm.Succeeded is
            // read afterwards as its outcome.
            var vm = new SlowOperationIndicatorViewModel(
                Melnoro.Strings.Properties.Resources.ChangeIpController,
                () =>
                {
                    // An explicit host wins; when host is empty or whitespace, the agent's own
                    // address is used: Host for MainController and HostMP2 for any other reserve
                    // type. Example: host "" with KP_HotReserveType.Reserve selects HostMP2.
                    var agentIp = string.IsNullOrWhiteSpace(host)
                                      ? hotReserveType == KP_HotReserveType.MainController
                                            ? agentController.Host
                                            : agentController.HostMP2
                                      : host;
                    // Success needs both steps: the address change must report true and a ping to
                    // that same address must then answer; && skips the ping when the change fails.
                    return ControllerUtils.ChangeControllerIp(agentController, agentIp, hotReserveType)
                           && ControllerUtils.Ping(agentIp);
                });
            // The dialog shows one button titled Cancel that acts as its OK button, and
            // AutoClosePropertyName lets the view model close it; a Cancel result is therefore
            // treated as the user abandoning the operation.
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });

            // PrepareController runs only after a successful, uncancelled change, with the same
            // main/reserve choice, and its result also decides the return value; && skips it
            // otherwise.
            return vm.Succeeded && messageBoxResult != MessageBoxResult.Cancel && PrepareController(agentController, hotReserveType);
        }

        /// <summary>
        /// Pings one host inside the same progress dialog; returns true only when the ping answered
        /// and the dialog did not return Cancel.
        /// </summary>
        public static bool ShowPingDialog(string host)
        {
            var vm = new SlowOperationIndicatorViewModel(
                Melnoro.Strings.Properties.Resources.Ping,
                () =>
                {
                    // The lambda's result is the single ping attempt, with no retry.
                    return ControllerUtils.Ping(host);
                });

            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });

            return vm.Succeeded && (messageBoxResult != MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Ожидает закрытия соединения с указанным хостом
        /// </summary>
        /// <param name="host">Хост</param>
        /// <param name="waitSeconds">Максимальное ожидание в секундах</param>
        /// <returns>true - соединение закрыто</returns>
        public static bool WaitCloseConnection(string host, double waitSeconds = 5)
        {
            // Polls the host until it stops answering, bounded by waitSeconds of elapsed time
            // measured from the start of the lambda.
            var vm = new SlowOperationIndicatorViewModel("Ожидание закрытия соединения",
                () =>
                {
                    var start = DateTime.Now;
                    double t = 0d;
                    bool ping = true;
                    // The bound is checked before each ping and each ping's own duration counts
                    // toward t, so the total wait can exceed waitSeconds by one ping. With
                    // waitSeconds 0 or less the loop never runs, ping stays true and the result is
                    // false. Example: with 2 s pings and the default 5, checks happen at t=0, 2
                    // and 4, three pings run and the loop ends near 6 s.
                    while (ping && t < waitSeconds)
                    {
                        ping = ControllerUtils.Ping(host);
                        t = (DateTime.Now - start).TotalSeconds;
                    }

                    //если закончили, а ping до сих пор true - вернем false, что операция выполнена неуспешно
                    return !ping;
                });

            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });

            // The outcome is captured into a local before Cleanup, so the returned value is not
            // read from a cleaned-up view model.
            bool succeeded = vm.Succeeded && messageBoxResult != MessageBoxResult.Cancel;
            vm.Cleanup();
            return succeeded;
        
        }

        /// <summary>
        ///     Вызвать окно идентификации
        /// </summary>
        /// <param name="controllerAgent"> Контроллер </param>
        /// <param name="hotReserveType"> Основной/резервный </param>
        /// <returns> true - успешно </returns>
        public static bool IdentificationController(AgentController controllerAgent, KP_HotReserveType hotReserveType)
        {
            // The kit comes from the given reserve type, not from the list selection; the
            // connection string is passed only to the progress view model, while the Preparer
            // receives the agent and reserve type.
            bool isBackupKit = hotReserveType.IsReserveController();
            string connectionString = controllerAgent.GetConnectionString(isBackupKit, true);

            // PrepareType chooses what Preparer does, here IdentificationKP; the same Preparer and
            // progress-dialog pair, with other PrepareType values, backs the service-mode, role,
            // status and preparation helpers below.
            var preparer = new Preparer(controllerAgent, _serviceLocator, hotReserveType, PrepareType.IdentificationKP);
            // The last argument is isSilent; false lets message windows appear.
            var vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.Identification, connectionString, preparer, false);
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            vm.Cleanup();
            // Both conditions are needed: the Preparer's own flag and a dialog result other than
            // Cancel.
            return preparer.Succeded && messageBoxResult != MessageBoxResult.Cancel;
        }

        /// <summary>       
        /// Опрос статуса резерва
        /// </summary>
        /// <param name="agent">Агент контроллера</param>
        /// <param name="hotReserveType">Основной/резервный</param>
        /// <param name="IsMainRole">Признак того, что контроллер с данным номером в горячем резерве выполняет работу в качестве основного контроллера</param>
        /// <returns>true - соединение есть</returns>
        public static bool HotStandbyStatusPollController(AgentController agent, KP_HotReserveType hotReserveType, out bool IsMainRole)
        {
            // Delegates to the overload below with isSilent true, so no message windows appear,
            // then reads the common status the agent holds for this reserve type.
            bool connected = HotStandbyStatusPollController(agent, hotReserveType, true);
            ControllerCommonStatus commonStatus = agent.CommonStatusFrom(hotReserveType);
            // IsMainRole is true only when the poll connected and a status exists that reports the
            // main role; a failed poll forces false even if a status object is present.
            IsMainRole = connected && commonStatus != null && commonStatus.IsMainRole;
            return connected;
        }

        /// <summary>
        ///     Запрос об изменении состояния сервисного режима у контроллера
        /// </summary>
        /// <param name="agent"> Контроллер </param>
        /// <param name="hotReserveType"> Основной/резервный </param>
        /// <param name="enable"> true - произвести установку, false - сброс сервисного режима </param>
        /// <param name="isSilent"> true - не показывать окна сообщений, false отображать </param>
        /// <returns> true - успешно </returns>
        public static bool SetServiceModeActivityFor(this AgentController agent, KP_HotReserveType hotReserveType, bool enable, bool isSilent = false)
        {
            // Works on the kit named by hotReserveType, whatever is selected in the controller
            // list.
            bool isBackupKit = hotReserveType.IsReserveController();
            string connectionString = agent.GetConnectionString(isBackupKit, true);

            // enable picks ServiceModeEnable, otherwise ServiceModeDisable.
            var serviceModeService = new Preparer(
                agent,
                _serviceLocator,
                hotReserveType,
                enable ? PrepareType.ServiceModeEnable : PrepareType.ServiceModeDisable);

            // The title template gets two arguments: the enabling or disabling word and the
            // connection string; isSilent is passed on unchanged.
            var vm = new ServiceWorkProgressViewModel(
                string.Format(Melnoro.Strings.Properties.Resources.OperationWithServiceModeTemplate, enable ? Melnoro.Strings.Properties.Resources.Enabling : Melnoro.Strings.Properties.Resources.Disabling, connectionString),
                connectionString,
                serviceModeService,
                isSilent);
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            vm.Cleanup();
            return serviceModeService.Succeded && messageBoxResult != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Tells the controller on kit hotReserveType to take the given role: any reserve role maps
        /// to HotStandbySetReserveRole and anything else to HotStandbySetMainRoleKP. The kit
        /// addressed and the role requested are independent, so the main kit can be asked to become
        /// reserve.
        /// </summary>
        public static bool HotStandbySetRoleFor(this AgentController agent, KP_HotReserveType hotReserveType, KP_HotReserveType role, bool isSilent = false)
        {
            bool isBackupKit = hotReserveType.IsReserveController();
            string connectionString = agent.GetConnectionString(isBackupKit, true);

            var hotStandbySetRoleService = new Preparer(
                agent,
                _serviceLocator,
                hotReserveType,
                role.IsReserveController() ? PrepareType.HotStandbySetReserveRole : PrepareType.HotStandbySetMainRoleKP);
            
            // The title names MainRole only when role.IsMainController(); otherwise it names
            // ReserveRole.
            var vm = new ServiceWorkProgressViewModel(
                string.Format(Melnoro.Strings.Properties.Resources.OperationWithSetRoleInHSTemplate, role.IsMainController() ? Melnoro.Strings.Properties.Resources.MainRole : Melnoro.Strings.Properties.Resources.ReserveRole, connectionString),
                connectionString,
                hotStandbySetRoleService,
                isSilent);
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            vm.Cleanup();
            // Same success rule as the other Preparer helpers: worker flag plus a non-Cancel
            // dialog result.
            return hotStandbySetRoleService.Succeded && messageBoxResult != MessageBoxResult.Cancel;
        }

        /// <summary>
        ///     Опрос статуса резерва
        /// </summary>
        /// <param name="agent"> Агент контроллера </param>
        /// <param name="hotReserveType"> Основной/резервный </param>
        /// <param name="isSilent"> Тихий режим без показа окон сообщений </param>
        /// <returns> true - соединение есть </returns>
        public static bool HotStandbyStatusPollController(this AgentController agent, KP_HotReserveType hotReserveType, bool isSilent = false)
        {
            // isSilent defaults to false here; the out overload above calls this with true.
            bool isBackupKit = hotReserveType.IsReserveController();
            string connectionString = agent.GetConnectionString(isBackupKit, true);

            // Runs HotStandbyStatusKP for the chosen kit; callers treat a true result as having a
            // connection to that kit.
            var statusPollService = new Preparer(agent, _serviceLocator, hotReserveType, PrepareType.HotStandbyStatusKP);
            var vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.Identification, connectionString, statusPollService, isSilent);
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            vm.Cleanup();
            return statusPollService.Succeded && messageBoxResult != MessageBoxResult.Cancel;
        }

        /// <summary>
        ///     Вызвать окно опроса статуса контроллера
        /// </summary>
        /// <param name="controllerAgent"> Контроллер </param>
        /// <returns> true - соединение есть </returns>
        public static bool StatusPollController(AgentController controllerAgent)
        {
            // ReSharper disable once UseIndexedProperty
            bool isBackupKit = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controllerAgent);
            // This helper takes the kit from the controller list selection, so one flag drives
            // both the reserve type given to the Preparer and the connection string.
            KP_HotReserveType hotReserveType = isBackupKit ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            string connectionString = controllerAgent.GetConnectionString(isBackupKit, true);

            var preparer = new Preparer(controllerAgent, _serviceLocator, hotReserveType, PrepareType.StatusPollKP);
            var vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.StatusPoll, connectionString, preparer, false);
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            vm.Cleanup();
            // Success follows the same rule: Preparer flag plus a non-Cancel dialog result.
            return preparer.Succeded && messageBoxResult != MessageBoxResult.Cancel;
        }

        /// <summary>
        ///     Проверка наличия какого-либо контроллера с номером контроллера, равного номеру контроллера, к которому производится подключение, в составе горячего резерва
        /// </summary>
        /// <param name="agent"> Агент контроллера </param>
        /// <param name="hotReserveType"> Основной/резервный </param>
        /// <param name="hasConnection"> Есть подключение к контроллеру с данным номером в резерве </param>
        /// <returns> Признак того, что контроллер с данным номером в горячем резерве выполняет работу в качестве основного контроллера </returns>
        public static bool CheckForMainControllerInHotStandbyFor(AgentController agent, KP_HotReserveType hotReserveType, out bool hasConnection)
        {
            bool hasMainControllerInHS;
            // Runs one silent status poll; hasConnection tells whether the controller answered at
            // all.
            hasConnection = HotStandbyStatusPollController(agent, hotReserveType, out hasMainControllerInHS);

            // True only when the controller answered and reports the main role.
            return hasConnection && hasMainControllerInHS;
        }

        /// <summary>
        ///     Проверка наличия какого-либо контроллера с номером контроллера, равного номеру контроллера, к которому производится подключение, в составе горячего резерва
        /// </summary>
        /// <param name="agent"> Агент контроллера </param>
        /// <param name="hotReserveType"> Тип резерва </param>
        /// <returns> Признак того, что контроллер с данным номером в горячем резерве выполняет работу в качестве основного контроллера </returns>
        /// <remarks>
        ///     Сперва проверяем основной канал и, если там ошибка (отстуствует соединение, или основного контроллера с данным номером в резерве нет),
        ///     то проверяем резервный канал и, если там есть соединение и основная работа по номеру, то выставляем найденный резервный тип резерва, как валидный.
        /// </remarks>
        public static bool FindedMainControllerInHotStandby(AgentController agent, out KP_HotReserveType hotReserveType)
        {
            // The TCP timeout is a shared application setting; it is lowered to 2 seconds for the
            // probes and restored in finally, so any other reader of the setting during this call
            // also sees 2.
            int backupTimeout = global::Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_Protocol_TCP_Timeout_S;
            global::Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_Protocol_TCP_Timeout_S = 2; // Достаточно, чтобы проверить наличие связи с контроллером.
            try
            {
                // Default result, kept when the main channel wins or when only the main channel
                // answers.
                hotReserveType = KP_HotReserveType.MainController;
                bool hasConnectionMain, hasConnectionBackup;
                // Decision order: main channel in main role, then reserve channel in main role,
                // then main channel merely connected, then reserve channel merely connected.
                // Example: main unreachable and reserve connected but not in main role gives
                // Reserve and true; both unreachable gives MainController and false.
                if (CheckForMainControllerInHotStandbyFor(agent, KP_HotReserveType.MainController, out hasConnectionMain))
                {
                    return true;
                }

                // Reached only when the main probe found no main-role controller; the reserve
                // probe then runs even if the main channel connected.
                if (CheckForMainControllerInHotStandbyFor(agent, KP_HotReserveType.Reserve, out hasConnectionBackup))
                {
                    hotReserveType = KP_HotReserveType.Reserve;
                    return true;
                }

                // A reachable main channel is preferred over a reserve channel that is only
                // reachable.
                if (hasConnectionMain) // Есть подключение к основному контроллеру, но там пусто или режим выполнения не основной.
                {
                    return true;
                }
                
                // hasConnectionMain is already false at this point, so this branch depends only on
                // the reserve probe having connected.
                if (!hasConnectionMain && hasConnectionBackup)
                {
                    hotReserveType = KP_HotReserveType.Reserve;
                    return true;
                }

                // Neither channel answered; hotReserveType is left as MainController.
                return false;
            }
            finally
            {
                // Restores the saved timeout even when a probe throws.
                global::Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_Protocol_TCP_Timeout_S = backupTimeout;
            }
        }

        public static bool PrepareController(AgentController controllerAgent, KP_HotReserveType hotReserveType)
        {
            // ReSharper disable once UseIndexedProperty
            bool isBackupKit = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controllerAgent) && hotReserveType != KP_HotReserveType.MainController;
            // isBackupKit is true only when the list has the reserve selected and the requested
            // type is not MainController, so an explicit MainController request always uses the
            // main connection string; the Preparer still receives hotReserveType as given.
            string connectionString = controllerAgent.GetConnectionString(isBackupKit, true);
            string title = string.Format(Melnoro.Strings.Properties.Resources.PreparingControllerTitle, controllerAgent.Physical.Name);

            // Runs PrepareMelnoroService under a title built from the physical controller's name.
            var preparer = new Preparer(controllerAgent, _serviceLocator, hotReserveType, PrepareType.PrepareMelnoroService);
            var vm = new ServiceWorkProgressViewModel(title, connectionString, preparer, false);
            MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            vm.Cleanup();
            return preparer.Succeded && messageBoxResult != MessageBoxResult.Cancel;
        }

        /// <summary>
        ///     Записать пользовательскую конфигурацию в контроллер
        /// </summary>
        /// <param name="controller">Контроллер</param>
        /// <param name="isFactory">Является ли файл заводской конфигурацией</param>
        public static void FactoryConfiguration(Controller controller, bool isFactory)
        {
            // May first open the IP-change dialog; that call does nothing unless the agent is in
            // IP-change mode, and its outcome does not stop the steps below.
            ChangeIPController(controller.Agent);

            FileData numberFile;
            FileData installDate;
            // The QNX converter builds the file list for a factory or user configuration, as
            // isFactory says, and also returns a separate number file and an install date through
            // out parameters.
            IList<FileData> fileDatas = new ModelConverterQnx().FactoryConfiguration(controller, isFactory, out numberFile, out installDate);
            // The number file is sent together with the configuration files, with
            // GenerateScriptAfterWriteFactoryConfiguration passed as the script generator.
            FileService.SendFiles(numberFile, ConfigurationExtensions.GenerateScriptAfterWriteFactoryConfiguration, fileDatas.ToArray());
            bool outSuccessfully;
            // Then one fixed file is fetched back from the controller's /tmp/MelnoroRep folder;
            // the method returns nothing either way.
            FileService.RecieveFiles(out outSuccessfully, false, new[] { "/tmp/MelnoroRep/factoryConfig.txt" });
        }

        /// <summary>
        /// Probes the controller's known TCP ports for one kit, classifies the Ethernet connection
        /// from the ports that answered, updates the agent's connection type and the physical
        /// controller's software type, and records availability with a timestamp.
        /// </summary>
        public static bool CheckSocketConnection(AgentController agent, KitNumber kit, bool showMessageOnSuccess = false, bool showMessageOnFail = true)
        {
            var result = false;
            var controller = agent?.Physical;
            // Only MP-type controllers reached over TCP are probed; all others return false
            // without changing ConnectionType.
            if (!controller.IsMPControllerType(out _) || 
                agent == null ||
                agent.TypeProtocol != KP_Connect.TcpConnect)
            {
                return result;
            }
            // Runs the socket-test dialog; a null or empty list makes every flag below false and
            // the port 0.
            var connections = CheckDefaultSocketsFor(agent, kit);
            // Timestamp for the availability record, taken once the socket test has returned.
            var checkingStart = DateTime.Now;
            bool isSelectedInterface = false;

            // Port used in messages: the port of the first available socket, or 0 when none is
            // available, in which case no port is appended.
            int portByEthernet = connections.IsNullOrEmpty() || !connections.Any(s => s.State == SocketConnectionState.Available)
                                     ? 0
                                     : connections.First(s => s.State == SocketConnectionState.Available).Port;
            // The telnet port number comes from the application settings; these two flags split
            // the available sockets into the telnet port and every other port.
            bool isConnectByEthernetWithTelnetPort = !connections.IsNullOrEmpty() 
                                                     && connections.Any(s => s.TcpPortIs(global::Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_Protocol_Telnet_PortNumber)
                                                         && s.State == SocketConnectionState.Available);
            bool isConnectByEthernetWithOtherPort = !connections.IsNullOrEmpty()  
                                                    && connections.Any(s => !s.TcpPortIs(global::Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_Protocol_Telnet_PortNumber)
                                                        && s.State == SocketConnectionState.Available);
            // Any available non-telnet port outranks telnet. Example: telnet available and another
            // port unavailable gives Ethernet; another port available gives Ethernet_Special
            // whatever telnet does; nothing available gives NotConnected.
            agent.ConnectionType = isConnectByEthernetWithOtherPort
                                       ? KP_EthernetConnectionType.Ethernet_Special
                                       : isConnectByEthernetWithTelnetPort
                                           ? KP_EthernetConnectionType.Ethernet
                                           : KP_EthernetConnectionType.NotConnected;

            // The endpoint text is the agent name plus the host actually used for this kit, with
            // ":port" appended only when a port was found.
            string agentName = ExtensionsAgent.GetNameString(agent, kit.IsSecond(), false, true);
            string hostName = ExtensionsAgent.GetActualHostString(agent, kit.IsSecond());
            string endpoint = $"{agentName} {hostName}";
            if (portByEthernet > 0)
            {
                endpoint += $":{portByEthernet}";
            }

            // A failure is always logged as an error; the dialog appears only when
            // showMessageOnFail is true, which is the default.
            if (agent.ConnectionType == KP_EthernetConnectionType.NotConnected)
            {
                string message = $"{Melnoro.Strings.Properties.Resources.PingFail}: Ethernet: {endpoint}";
                LogManager.GetCurrentClassLogger().Error(message);
                if (showMessageOnFail)
                {
                    Dialogs.Service.ShowError(ViewModelLocator.Instance.CurrentMainVM, message, Melnoro.Strings.Properties.Resources.CheckingConnection);
                }
            }
            else
            {
                result = true;
                // ConnectionType also sets the physical controller's software type:
                // Ethernet_Special means MPC_Windows and plain Ethernet means MPC_QNX.
                // NotConnected never reaches this branch, so a failed check leaves SoftwareType
                // unchanged.
                if (agent.ConnectionType == KP_EthernetConnectionType.Ethernet_Special)
                {
                    controller.SoftwareType = KP_Software.MPC_Windows;
                }
                else if (agent.ConnectionType == KP_EthernetConnectionType.Ethernet)
                {
                    controller.SoftwareType = KP_Software.MPC_QNX;
                }

                if (showMessageOnSuccess)
                {
                    string message = $"{Melnoro.Strings.Properties.Resources.PingSuccess}: Ethernet: {endpoint}";
                    Dialogs.Service.MessageBox(ViewModelLocator.Instance.CurrentMainVM, message, Melnoro.Strings.Properties.Resources.CheckingConnection, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                }
            }

            isSelectedInterface = result;
            // Availability is stored only when the physical controller has TMPData, with
            // checkingStart as the time.
            if (agent?.Physical?.TMPData != null)
            {
                agent.Physical.TMPData.SaveConnectionAvailabilityFor(kit, isSelectedInterface ? ConnectionAvailability.Available : ConnectionAvailability.Unavailable, checkingStart);
            }

            return result;
        }

        /// <summary>
        /// Отображает диалог проверки дожидаемости DHCP
        /// </summary>
        /// <param name="agent">Агент контроллера</param>
        /// <param name="kit">Комплект</param>
        public static void CheckDHCPConnectionFor(AgentController agent, KitNumber kit)
        {
            // Runs CheckDHCPConnectionService for the kit and returns nothing; CancelHandler wires
            // the Cancel button to StopService, so pressing it halts the running check.
            string connectionString = agent.GetConnectionString(kit.IsSecond(), true);
            var preparer = new CheckDHCPConnectionService(agent, _serviceLocator, kit);
            var vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.CheckingAvailabilityNetworkNames, connectionString, preparer, false);
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = vm.StopService
                });
            vm.Cleanup();
        }

        /// <summary>
        /// Проверять связь с контроллером по известным портам
        /// </summary>
        /// <param name="agent">контроллер</param>
        /// <param name="kit">Комплект у которого проверять связь</param>
        /// <returns>Список тестируемых сокетов</returns>
        public static IEnumerable<SocketConnection> CheckDefaultSocketsFor(AgentController agent, KitNumber kit)
        {
            string connectionString = agent.GetConnectionString(kit.IsSecond(), true);
            // The two true flags are passed to CheckSocketConnectionService unchanged; as with the
            // DHCP check, the dialog's Cancel also calls StopService.
            var chekingSockets = new CheckSocketConnectionService(agent, _serviceLocator, kit, true, true);
            string title = Melnoro.Strings.Properties.Resources.CommunicationTest;
            var vm = new ServiceWorkProgressViewModel(title, connectionString, chekingSockets, false);

            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = vm.StopService
                });
            // TestedSockets is copied into a list before Cleanup, and whatever the service holds
            // at that moment is returned, whether or not the dialog was cancelled.
            var newTestedSockets = chekingSockets.TestedSockets.ToList();
            vm.Cleanup();

            return newTestedSockets;
        }

        /// <summary>
        ///     Вызов окна проверки критичного соединения
        /// </summary>
        /// <param name="agent">Агент контроллера</param>
        /// <param name="kit">Комплект контроллера</param>
        /// <returns>Получилось ли соединение</returns>
        public static bool CheckConnectionFor(AgentController agent, KitNumber kit)
        {
            bool result = false;

            // A null agent gives false without any dialog.
            if (agent == null)
            {
                return result;
            }

            // MP controllers on TCP with a direct channel go through the socket probe; every other
            // controller goes through the generic connection-check dialog.
            if (agent.IsMPControllerType() &&
                agent.TypeProtocol == KP_Connect.TcpConnect && agent.IsControllerWithDirectChannel())
            {
                // Records whether the connection type was NotConnected before this probe; only in
                // that case can a new Ethernet_Special result switch AdvancedMode off below.
                var isConnectionOnEthernet = agent.ConnectionType == KP_EthernetConnectionType.NotConnected;
                // showMessageOnSuccess is true here, so a successful probe also shows a message
                // box.
                result = CheckSocketConnection(agent, kit, true);
                // AdvancedMode is cleared only when all of these hold: the probe succeeded, it
                // found a non-telnet port (Ethernet_Special), the agent resolves to a non-null
                // AgentControllerIEC on Linux, and it was NotConnected before.
                if (result && agent.ConnectionType == KP_EthernetConnectionType.Ethernet_Special && agent.OnLinux(out AgentControllerIEC agentMP) && agentMP != null && isConnectionOnEthernet)
                {
                    agentMP.AdvancedMode = false;
                }
            }
            else
            {
                // kit.IsSecond() becomes the hot-reserve flag of CheckControllerConnection.
                result = CheckControllerConnection(agent, kit.IsSecond());
            }

            return result;
        }

        /// <summary>
        ///     Отобразить диалог проверки соединения с контроллером
        /// </summary>
        /// <param name="agentController"> Контроллер </param>
        /// <param name="isHotReserve"> Резервный комплект </param>
        /// <param name="onlyPing"> Только пропинговать </param>
        /// <returns> true - успешно </returns>
        public static bool CheckControllerConnection(AgentController agentController, bool isHotReserve, bool onlyPing = false)
        {
            var HaveErrorReport = false;
            // ServiceViewModel may refuse the check; when it reports an error, no dialog is shown
            // and false is returned.
            _serviceLocator.GetInstance<ServiceViewModel>().BeforeCheckConnection(out HaveErrorReport);
            if (HaveErrorReport)
            {
                return false;
            }

            KitNumber kit = isHotReserve ? KitNumber.SecondDevice : KitNumber.FirstDevice;
            // The kit is turned back into a reserve type for the service; onlyPing limits the
            // service to a ping and also switches the dialog title.
            var checkControllerConnectionService = new CheckControllerConnectionService(agentController, _serviceLocator, kit.ToReserveType(), onlyPing);

            string connectionString = agentController.GetConnectionString(kit.IsSecond(), true);
            var vm = new ServiceWorkProgressViewModel(onlyPing ? Melnoro.Strings.Properties.Resources.Ping : Melnoro.Strings.Properties.Resources.CommunicationTest, connectionString, checkControllerConnectionService, false);
            // Shown with no Config, so the auto-close and Cancel wiring used elsewhere does not
            // apply, and the dialog result is not used.
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, null);
            vm.Cleanup();

            // Availability is stored from the service's Connected flag, which is separate from the
            // Succeded flag returned below; the time is taken after the dialog closes.
            agentController.SetConnectionAvailabilityFor(kit, checkControllerConnectionService.Connected, DateTime.Now);

            return checkControllerConnectionService.Succeded;
        }

        /// <summary>
        /// Writes a map of parameter address to value, on Linux agents only, through
        /// ConfigReaderWriter in WriteCustomParameters mode; other agents are logged at Info level
        /// and get false.
        /// </summary>
        public static bool WriteControllerParameters(AgentController agent, KP_HotReserveType hotReserveType, IDictionary<int, ParamVariant> parameters, CancellationToken cancellationToken, Iec10X connectedChannel = null)
        {
            bool isBackupKit = hotReserveType == KP_HotReserveType.Reserve;
            string connectionString = agent.GetConnectionString(isBackupKit, true);
            try
            {
                if (agent.OnLinux())
                {
                    var cr = new ConfigReaderWriter(agent, ConfigOperationType.WriteCustomParameters, _serviceLocator, null, customParameters: parameters, hotReserveType: hotReserveType);
                    // connectedChannel may be null and is passed on as is, together with the
                    // caller's cancellation token.
                    cr.SetIecConnection(connectedChannel);
                    cr.SetCancellation(cancellationToken);

                    var vm = new ServiceWorkProgressViewModel("Запись параметров", connectionString, cr, false);
                    MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                        new Config
                        {
                            AutoClosePropertyName = vm.AutoClosePropertyName,
                            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                            UseButtonOkAsCancel = true,
                            CancelHandler = vm.StopService
                        });
                    // The result is captured before Cleanup, with the usual rule: worker flag plus
                    // a non-Cancel dialog result.
                    var succeeded = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;
                    vm.Cleanup();
                    return succeeded;
                }

                LogManager.GetCurrentClassLogger().Info("Запись параметров недоступен для {0}", connectionString);
            }
            catch (Exception e)
            {
                // Any exception is logged and the method falls through to return false.
                LogManager.GetCurrentClassLogger().Error(e);
            }
            return false;
        }

        /// <summary>
        /// Read counterpart: the keys of parameters are addresses and the TypeSurvey values say how
        /// each one is polled. The result is the reader's CustomParameters on success, or null on
        /// failure, cancel, a non-Linux agent or an exception.
        /// </summary>
        public static IDictionary<int, ParamVariant> ReadControllerParameters(AgentController agent, KP_HotReserveType hotReserveType, IDictionary<int, TypeSurvey> parameters, CancellationToken cancellationToken, Iec10X connectedChannel = null)
        {
            bool isBackupKit = hotReserveType == KP_HotReserveType.Reserve;
            string connectionString = agent.GetConnectionString(isBackupKit, true);
            try
            {
                if (agent.OnLinux())
                {
                    var cr = new ConfigReaderWriter(agent, ConfigOperationType.ReadCustomParameters, _serviceLocator, null, hotReserveType: hotReserveType, addresses: parameters);
                    cr.SetIecConnection(connectedChannel);
                    cr.SetCancellation(cancellationToken);

                    var vm = new ServiceWorkProgressViewModel("Чтение параметров", connectionString, cr, false);
                    MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                        new Config
                        {
                            AutoClosePropertyName = vm.AutoClosePropertyName,
                            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                            UseButtonOkAsCancel = true,
                            CancelHandler = vm.StopService
                        });
                    var succeeded = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;
                    vm.Cleanup();
                    // Callers must handle a null result.
                    return succeeded ? cr.CustomParameters : null;
                }

                LogManager.GetCurrentClassLogger().Info("Чтение параметров недоступно для {0}", connectionString);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
            return null;
        }

        /// <summary>
        /// For each LAN interface with active DHCP on the kit, reads the IP address the controller
        /// handed out and rebuilds that interface's host list from it.
        /// </summary>
        public static bool ReadIssuedIPAddresses(AgentController agent, KitNumber kit)
        {
            try
            {
                if (!agent.OnLinux() || agent.Physical == null)
                {
                    return false;
                }

                var interfacesLan = agent.Physical.InterfacesLan();
                // Nothing is read unless at least one interface has DHCP active for this kit;
                // false is returned without a dialog.
                if (interfacesLan.IsNullOrEmpty() || !interfacesLan.Any(l => l.IsActiveDHCPFor(kit)))
                {
                    return false;
                }

                var customParameters = new Dictionary<int, TypeSurvey>();
                foreach (InterfaceLAN l in interfacesLan)
                {
                    if (l.IsActiveDHCPFor(kit))
                    {
                        // Parameter address per interface: PC_2N uses 4520, PC_1U uses 4519, any
                        // other interface 4502. Two such interfaces of the same kind produce the
                        // same key; Dictionary.Add throws on a duplicate, and the catch below
                        // turns that into false.
                        int startIndex = l.SelectInterface == KP_Interface.PC_2N ? 4520 : l.SelectInterface == KP_Interface.PC_1U ? 4519 : 4502;
                        customParameters.Add(startIndex, TypeSurvey.Read);
                    }
                }

                // The reader targets the kit's reserve type and reads only the addresses collected
                // above.
                var cr = new ConfigReaderWriter(agent, ConfigOperationType.ReadCustomParameters, _serviceLocator, null, hotReserveType: kit.ToReserveType(), addresses: customParameters);

                string connectionString = agent.GetConnectionString(kit.IsSecond(), true);
                var vm = new ServiceWorkProgressViewModel("Чтение выданных IP-адресов", connectionString, cr, false);
                MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                    new Config
                    {
                        AutoClosePropertyName = vm.AutoClosePropertyName,
                        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                        UseButtonOkAsCancel = true,
                        CancelHandler = vm.StopService
                    });
                var succeeded = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;
                if (succeeded)
                {
                    foreach (var li in interfacesLan)
                    {
                        if (li.IsActiveDHCPFor(kit))
                        {
                            int customParameterIP = li.SelectInterface == KP_Interface.PC_2N 
                                                        ? 4520 
                                                        : li.SelectInterface == KP_Interface.PC_1U 
                                                            ? 4519 
                                                            : 4502;
                            li.RemoveAllHosts(kit);
                            InterfaceSettings newInterfaceSettings = li.GetInterfaces(kit);
                            // A missing key, or an address that IsSkipIp rejects, leaves the list
                            // with no real host before padding.
                            if (cr.CustomParameters.TryGetValue(customParameterIP, out var ipNumber))
                            {
                                // The parameter value is converted to an unsigned integer and
                                // formatted as an IP address string.
                                string newIP = ipNumber.ToUInt().GetIPString(true);
                                if (!FunctionNetwork.IsSkipIp(newIP))
                                {
                                    newInterfaceSettings.AddHost(kit, newIP, "255.255.255.0");
                                }
                            }

                            // HostsCount is read once when the loop starts, and blank hosts are
                            // added for each index up to 4. Example: one address added means i
                            // runs 1 to 4, giving four blanks; no address means five blanks.
                            for (int i = newInterfaceSettings.HostsCount; i <= 4; i++)
                            {
                                newInterfaceSettings.AddHost(kit, string.Empty, "255.255.255.0");
                            }
                        }
                    }
                }

                // Cleanup runs on both the success and the failure path before the flag is
                // returned.
                vm.Cleanup();
                return succeeded;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
            return false;
        }

        /// <summary>
        /// Считать номер контроллера по напрямую указанным адресу и порту.
        /// </summary>
        /// <param name="address">адресс контроллера</param>
        /// <param name="hostName">хост контроллера</param>
        /// <param name="tcpPort">порт контроллера</param>
        /// <param name="kpNumber">Номер КП</param>
        /// <returns>True - успешно</returns>
        public static bool ReadControllerNumberSuccessfully(int address, string hostName, int tcpPort, out int kpNumber)
        {
            // kpNumber stays 0 on every failure path, and also on success when the reply lacks
            // address 3960, so callers should check the return value first.
            kpNumber = 0;
            try
            {
                var customParameters = new Dictionary<int, TypeSurvey>() { { 3960, TypeSurvey.Read } };
                // This overload needs no agent: the reader is built from address, host and port,
                // with an empty string in the slot where ReadNetworkConfigSuccessfullyFor passes a
                // settings folder.
                var cr = new ConfigReaderWriter(address, hostName, tcpPort, string.Empty, _serviceLocator, ConfigOperationType.ReadCustomParameters, addresses: customParameters);

                // The dialog label comes from the reader's FullAgentName, since there is no agent
                // to build a connection string from.
                string connectionString = cr.FullAgentName;
                var vm = new ServiceWorkProgressViewModel("Чтение номера в горячем резерве.", connectionString, cr, false);
                MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                        new Config
                        {
                            AutoClosePropertyName = vm.AutoClosePropertyName,
                            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                            UseButtonOkAsCancel = true,
                            CancelHandler = vm.StopService
                        });
                var succeeded = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;
                ParamVariant kpNumberParamValue;
                // ToInt converts the stored variant; success is still reported when the key is
                // absent.
                if (succeeded && cr.CustomParameters.TryGetValue(3960, out kpNumberParamValue))
                {
                    kpNumber = kpNumberParamValue.ToInt();
                }

                vm.Cleanup();
                return succeeded;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
            return false;
        }

        /// <summary>
        /// Считать номер контроллера из соединения основного/резервного канала контроллера.
        /// </summary>
        /// <param name="agent">Агент контроллера</param>
        /// <param name="hotReserveType">Основной/резервный</param>
        /// <param name="kpNumber">Номер КП</param>
        /// <returns>True - успешно</returns>
        public static bool ReadControllerNumberSuccessfully(AgentController agent, KP_HotReserveType hotReserveType, out int kpNumber)
        {
            kpNumber = 0;
            bool isBackupKit = hotReserveType == KP_HotReserveType.Reserve;
            try
            {
                // Only Linux agents are read; other agents return false with kpNumber 0 and no
                // dialog.
                if (agent.OnLinux())
                {
                    var customParameters = new Dictionary<int, TypeSurvey>() { { 3960, TypeSurvey.Read } };
                    var cr = new ConfigReaderWriter(agent, ConfigOperationType.ReadCustomParameters, _serviceLocator, null, hotReserveType: hotReserveType, addresses: customParameters);

                    string connectionString = agent.GetConnectionString(isBackupKit, true);
                    var vm = new ServiceWorkProgressViewModel("Чтение номера в горячем резерве.", connectionString, cr, false);
                    MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                        new Config
                        {
                            AutoClosePropertyName = vm.AutoClosePropertyName,
                            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                            UseButtonOkAsCancel = true,
                            CancelHandler = vm.StopService
                        });
                    var readControllerSuccess = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;
                    ParamVariant kpNumberParamValue;
                    // Same rule as the direct overload: kpNumber is set only when the read
                    // succeeded and address 3960 is present.
                    if (readControllerSuccess && cr.CustomParameters.TryGetValue(3960, out kpNumberParamValue))
                    {
                        kpNumber = kpNumberParamValue.ToInt();
                    }

                    vm.Cleanup();
                    return readControllerSuccess;
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }

            return false;
        }

        /// <summary>
        /// Выполнение записи номера в горячем резерве напрямую по параметрам подключения
        /// </summary>
        /// <param name="address">Адрес контроллера</param>
        /// <param name="hostName">Хост контроллера</param>
        /// <param name="tcpPort">Порт контроллера</param>
        /// <param name="hotReserveType">Основной/резервный</param>
        /// <returns>True - результат положительный</returns>
        public static bool SetControllerNumberSuccessfully(int address, string hostName, int tcpPort, KP_HotReserveType hotReserveType)
        {
            try
            {
                var customParameters = new Dictionary<int, ParamVariant>();
                var paramVariant = new ParamVariant();
                // The value written is the numeric value of hotReserveType plus one, and the sum
                // is an int passed to SetValue. It goes to address 3960, which both
                // ReadControllerNumberSuccessfully overloads read.
                paramVariant.SetValue((ushort)hotReserveType + 1);
                customParameters.Add(3960, paramVariant);
                // WriteCustomParameters mode with the one-entry map, over address, host and port
                // only.
                var cr = new ConfigReaderWriter(address, hostName, tcpPort, string.Empty, _serviceLocator, ConfigOperationType.WriteCustomParameters, customParameters: customParameters);

                string connectionString = cr.FullAgentName;
                var vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.HotReserveNumberSetting, connectionString, cr, false);
                MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, 
                    new Config
                    {
                        AutoClosePropertyName = vm.AutoClosePropertyName,
                        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                        UseButtonOkAsCancel = true,
                        CancelHandler = vm.StopService
                    });
                var writeControllerSuccess = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;

                vm.Cleanup();
                return writeControllerSuccess;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }

            return false;
        }

        /// <summary>
        /// Выполнение записи номера в горячем резерве
        /// </summary>
        /// <param name="agent">Агент контроллера</param>
        /// <param name="hotReserveType">Основной/резервный</param>
        /// <returns>True - успешно</returns>
        public static bool SetControllerNumberSuccessfully(AgentController agent, KP_HotReserveType hotReserveType)
        {
            bool isBackupKit = hotReserveType == KP_HotReserveType.Reserve;
            try
            {
                // Linux agents get the number through a parameter write; other agents get a QNX
                // command line instead.
                if (agent.OnLinux())
                {
                    var customParameters = new Dictionary<int, ParamVariant>();
                    var paramVariant = new ParamVariant();
                    paramVariant.SetValue((ushort)hotReserveType + 1);
                    customParameters.Add(3960, paramVariant);
                    var cr = new ConfigReaderWriter(agent, ConfigOperationType.WriteCustomParameters, _serviceLocator, null, customParameters: customParameters, hotReserveType: hotReserveType);

                    // The label is FullAgentName here too, so isBackupKit is used only by the
                    // command-line path below.
                    string connectionString = cr.FullAgentName;
                    var vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.HotReserveNumberSetting, connectionString, cr, false);
                    MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                        new Config
                        {
                            AutoClosePropertyName = vm.AutoClosePropertyName,
                            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                            UseButtonOkAsCancel = true,
                            CancelHandler = vm.StopService
                        });
                    var writeControllerSuccess = cr.Succeded && messageBoxResult != MessageBoxResult.Cancel;

                    vm.Cleanup();
                    return writeControllerSuccess;
                }

                // The command goes to Object2 for the reserve kit and to Object otherwise, and
                // true is returned as soon as ExecuteCommandLine returns without throwing; its
                // output is not examined.
                CommandLineService.ExecuteCommandLine(isBackupKit ? agent.Object2 : agent.Object, Melnoro.Strings.Properties.Resources.HotReserveNumberSetting, QNXCommands.SetNumberMPInHotStandby(hotReserveType), hotReserveType);
                return true;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }

            return false;
        }

        /// <summary>
        /// Запись номера контроллера в горячем резерве
        /// </summary>
        /// <param name="agentController">Контейнер данных о контроллере</param>
        public static void SetControllerNumber(AgentController agentController)
        {
            // Controllers without hot-reserve support are skipped silently.
            if (!agentController.SupportHotReserve())
            {
                return;
            }

            // ReSharper disable once UseIndexedProperty
            KP_HotReserveType hotReserveType = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agentController) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;

            // The kit follows the list selection; this method returns nothing, so the result of
            // the write is not passed on.
            SetControllerNumberSuccessfully(agentController, hotReserveType);
        }

        /// <summary>
        /// Обновление системных настроек
        /// </summary>
        /// <param name="kit">Номер донного</param>
        /// <returns>True - операция выполнена успешно</returns>
        public static bool UpdateSystemSettingsFor(KitNumber kit)
        {
            // The access check runs before try, so a refused user gets false without the
            // AfterWriteConfig call that every later exit makes through finally.
            if (!CanWriteConfig())
            {
                return false;
            }

            bool isHaveError = false;
            Controller controller = null;
            var auditService = _serviceLocator.GetInstance<IAudit>();
            var addressSpace = _serviceLocator.GetInstance<IAddressSpace>();
            string connectionString = string.Empty;

            try
            {
                // Target controller: the first selected object, or the server object under the
                // root when nothing is selected; kit only chooses which of its connections is
                // used.
                IObjectBase serverObject = _serviceLocator.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? addressSpace.Root(ObjectConsts.MelnoroRoot, false).ServerObject();
                controller = _serviceLocator.GetInstance<Workspace>().ControllerByObject(serverObject);

                AgentController agent = controller.Agent;
                var controllersListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
                // Comparing kit with SecondDevice selects the reserve connection string for the
                // audit record.
                connectionString = agent.GetConnectionString(kit == KitNumber.SecondDevice, true);
                auditService.AddRecord("Обновление системных настроек на контроллере", connectionString);

                bool doNotSend;
                // BeforeWriteConfig can veto the write; returning here still runs finally, so
                // AfterWriteConfig is still called.
                _serviceLocator.GetInstance<ServiceViewModel>().BeforeWriteConfig(out doNotSend, false, true);
                if (doNotSend)
                {
                    return false;
                }

                // Success needs both the call's result and no reported error; isHaveError also
                // drives the cancellation audit record in finally.
                return FileService.UpdateSystemSettings(controller.Agent, kit, out isHaveError) && !isHaveError;
            }
            catch (Exception ex)
            {
                // Exceptions become an error box and a log entry, and the method then returns
                // false.
                DialogServiceExtentions.MessageBox(string.Format("Сбой при попытке обновления системных настроек: {0}", ex.Message), global::Common.Strings.Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке обновления системных настроек");
            }
            finally
            {
                // isHaveError stays false when the failure was an exception, so only errors
                // reported by FileService add the cancellation record.
                if (isHaveError)
                {
                    auditService.AddRecord("Отменено: Обновление системных настроек на контроллере", connectionString);
                }

                _serviceLocator.GetInstance<ServiceViewModel>().AfterWriteConfig(true, true);
            }

            return false;
        }

        private static void PostProcessSendingNetstart(int address, string hostName, int tcpPort, bool forceRestart = false)
        {
            // With forceRestart the restart is written without asking; otherwise only a Yes answer
            // triggers it, and the question defaults to No.
            if (forceRestart || DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ConfirmRestartAfterNetstart, global::Common.Strings.Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                var customParameters = new Dictionary<int, ParamVariant>();
                var paramVariant = new ParamVariant();
                paramVariant.SetValue(true);
                // Writes boolean true to parameter 1600 over a direct address, host and port
                // connection; the outcome of this dialog is not returned to the caller.
                customParameters.Add(1600, paramVariant);
                var cr = new ConfigReaderWriter(address, hostName, tcpPort, string.Empty, _serviceLocator,
                    ConfigOperationType.WriteCustomParameters, customParameters: customParameters);

                string connectionString = cr.FullAgentName;
                var vmTUWriter = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.RestartCommandTitle, connectionString, cr, false);
                MessageBoxResult messageBoxResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmTUWriter, vmTUWriter.Title, MessageBoxButton.OK,
                    new Config
                    {
                        AutoClosePropertyName = vmTUWriter.AutoClosePropertyName,
                        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                        UseButtonOkAsCancel = true,
                        CancelHandler = vmTUWriter.StopService
                    });
                vmTUWriter.Cleanup();
            }
        }

        /// <summary>
        ///     Выполнение записи настроек сети прямого подключения
        /// </summary>
        /// <param name="kp">Контроллер</param>
        /// <param name="hotReserveType">Основной/резервный</param>
        /// <param name="address">Адрес контроллера</param>
        /// <param name="hostName">Хост контроллера</param>
        /// <param name="tcpPort">Порт контроллера</param>
        /// <param name="autoConfirm">Не запрашивать подтверждение отправки</param>
        /// <param name="needRestartController">Перезапустить контроллер после записи</param>
        /// <param name="forceRestart">Перезапустить контроллер без подтверждения</param>
        /// <returns>True - успешно</returns>
        public static bool WriteNetworkConfigSuccessfullyFor(Controller kp, KP_HotReserveType hotReserveType, int address, string hostName, int tcpPort, bool autoConfirm = false, bool needRestartController = true, bool forceRestart = false)
        {
            if (!CanWriteConfig())
            {
                return false;
            }

            bool wasUserCancel = false;
            var auditService = _serviceLocator.GetInstance<IAudit>();
            var addressSpace = _serviceLocator.GetInstance<IAddressSpace>();
            string connectionString = string.Empty;

            try
            {
                // Unless autoConfirm is set, the user must answer Yes to sending network settings
                // without reading them first.
                if (!autoConfirm && !PreprocessSendingNetstart())
                {
                    return false;
                }

                // The connection text is built from host and port alone, not from the agent.
                connectionString = ExtensionsAgent.GetEthernetConnectionString(hostName, tcpPort);
                auditService.AddRecord("Запись настроек сети в контроллер", connectionString);

                // This overload targets an explicit address, host and port but still passes the
                // agent, the reserve type and the controller's settings folder to the
                // reader-writer.
                var cr = new ConfigReaderWriter(kp.Agent, hotReserveType, address, hostName, tcpPort, kp.SettingsFolder, _serviceLocator, ConfigOperationType.WriteNetworkConfig);
                var vm = new ServiceWorkProgressViewModel("Запись настроек сети в контроллер", connectionString, cr, false);
                // wasUserCancel is taken straight from the dialog result, so finally can audit the
                // cancellation even if an exception follows.
                wasUserCancel = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                    new Config
                    {
                        AutoClosePropertyName = vm.AutoClosePropertyName,
                        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                        UseButtonOkAsCancel = true,
                        CancelHandler = vm.StopService
                    }) == MessageBoxResult.Cancel;

                var succeeded = cr.Succeded && !wasUserCancel;
                vm.Cleanup();
                if (succeeded)
                {
                    // The completion message goes out before any restart is attempted.
                    _messengerInstance.Send(new WriteConfigCompletedMessage(kp, ConfigurationType.Network));

                    if (needRestartController)
                    {
                        // The restart uses the same address, host and port the settings were
                        // written to.
                        PostProcessSendingNetstart(address, hostName, tcpPort, forceRestart);
                    }
                }

                return succeeded;
            }
            catch (Exception ex)
            {
                DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message), global::Common.Strings.Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отправить конфигурацию");
            }
            finally
            {
                if (wasUserCancel)
                {
                    auditService.AddRecord("Отменено: Запись настроек сети в контроллер", connectionString);
                }

                // AfterWriteConfig runs on every path after the permission check, including the
                // early return for an unconfirmed send.
                _serviceLocator.GetInstance<ServiceViewModel>().AfterWriteConfig(true, true);
            }

            return false;
        }

        /// <summary>
        ///     Выполнение считывания настроек сети прямого подключения
        /// </summary>
        /// <returns>True - успешно</returns>
        public static bool ReadNetworkConfigSuccessfullyFor(int address, string hostName, int tcpPort, KitNumber kit)
        {
            bool wasUserCancel = false;
            Controller controller = null;
            var auditService = _serviceLocator.GetInstance<IAudit>();
            var addressSpace = _serviceLocator.GetInstance<IAddressSpace>();
            string connectionString = string.Empty;

            try
            {
                // The controller is resolved from the selection as in the other helpers and
                // supplies only the settings folder; the network data itself is read over address,
                // host and port.
                IObjectBase serverObject = _serviceLocator.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? addressSpace.Root(ObjectConsts.MelnoroRoot, false).ServerObject();
                controller = _serviceLocator.GetInstance<Workspace>().ControllerByObject(serverObject);
                // ReadStartedMessage is sent before reading, and ReadCompletedMessage is sent in
                // finally, so listeners see completion on every later path, whether the read
                // failed or was cancelled.
                _messengerInstance.Send(new ReadStartedMessage());

                connectionString = ExtensionsAgent.GetEthernetConnectionString(hostName, tcpPort);
                auditService.AddRecord("Чтение настроек сети из контроллера", connectionString);

                var cr = new ConfigReaderWriter(address, hostName, tcpPort, controller.SettingsFolder, _serviceLocator, ConfigOperationType.ReadOnlyNetworkConfig);
                var vm = new ServiceWorkProgressViewModel("Чтение настроек сети из контроллер", connectionString, cr, false);
                wasUserCancel = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK,
                    new Config
                    {
                        AutoClosePropertyName = vm.AutoClosePropertyName,
                        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                        UseButtonOkAsCancel = true,
                        CancelHandler = vm.StopService
                    }) == MessageBoxResult.Cancel;

                var succeeded = cr.Succeded && !wasUserCancel;
                vm.Cleanup();
                if (succeeded)
                {
                    // After a good read, the files in the direct cache path of the settings folder
                    // are converted into the model for this kit, limited by the Network quick
                    // filter; the conversion result is only logged and does not change the return
                    // value.
                    string cacheFolder = FileCache.DirectPath(controller.SettingsFolder);
                    bool loadConstantsToController = new ModelConverterLinux().ToModelPhase2(controller, cacheFolder, detectDeviceTypeHandler: null, kit, false, QuickFilters.Network());
                    string message = $"Загрузка уставок: {(loadConstantsToController ? Melnoro.Strings.Properties.Resources.Successfully : Melnoro.Strings.Properties.Resources.Unsuccessfully)}";
                    LogManager.GetCurrentClassLogger().Info(message);
                }

                return succeeded;
            }
            catch (Exception ex)
            {
                DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message), global::Common.Strings.Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
            }
            finally
            {
                if (wasUserCancel)
                {
                    auditService.AddRecord("Отменено: Чтение настроек сети контроллера", connectionString);
                }

                // AfterReadConfig and ReadCompletedMessage always run, including when the
                // selection lookup throws.
                _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
                _messengerInstance.Send(new ReadCompletedMessage());
            }

            return false;
        }

        /// <summary>
        /// Считывание настроек сети
        /// </summary>
        /// <param name="kit">Номер донного</param>
        /// <returns>True - операция выполнена успешно</returns>
        public static bool ReadNetworkConfigSuccessfullyFor(KitNumber kit)
        {
            bool wasUserCancel = false;
            Controller controller = null;
            var auditService = _serviceLocator.GetInstance<IAudit>();
            var addressSpace = _serviceLocator.GetInstance<IAddressSpace>();
            string connectionString = string.Empty;

            try
            {
                // Reads the selected controller's network settings by file transfer: Linux
                // controllers through FileService.ReadNetworkConfig, others by receiving two fixed
                // files and converting them with the QNX converter.
                IObjectBase serverObject = _serviceLocator.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? addressSpace.Root(ObjectConsts.MelnoroRoot, false).ServerObject();
                controller = _serviceLocator.GetInstance<Workspace>().ControllerByObject(serverObject);

                // The cache path is computed up front, but only the non-Linux branch converts from
                // it.
                string cacheFolder = FileCache.CachePath(controller);
                AgentController agent = controller.Agent;
                if (controller.OnLinux())
                {
                    if (!FileService.ReadNetworkConfig(agent, out wasUserCancel))
                    {
                        return false;
                    }
                }
                else
                {
                    // The conversion runs only when the transfer reports success; a failed or
                    // cancelled transfer returns false, and finally adds the cancellation record
                    // when wasUserCancel is set.
                    if (!FileService.RecieveFiles(out wasUserCancel, false, new[]
                    {
                        "/etc/netstart",
                        "/etc/netstartOptions"
                    }))
                    {
                        return false;
                    }

                    new ModelConverterQnx().ToModelNetwork(cacheFolder, controller);
                }
                
                return true;
            }
            catch (Exception ex)
            {
                DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message), global::Common.Strings.Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
            }
            finally
            {
                if (wasUserCancel)
                {
                    auditService.AddRecord("Отменено: Чтение настроек сети контроллера", connectionString);
                }

                _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
            }

            return false;
        }

        /// <summary>
        /// Запись настроек сети
        /// </summary>
        /// <param name="kit">Номер донного</param>
        /// <param name="autoConfirm">Не запрашивать подтверждение отправки</param>
        /// <returns>True - операция выполнена успешно</returns>
        public static bool WriteNetworkConfigSuccessfullyFor(KitNumber kit, bool autoConfirm = false)
        {
            // Same access gate and finally handling as UpdateSystemSettingsFor.
            if (!CanWriteConfig())
            {
                return false;
            }

            bool isHaveError = false;
            Controller controller = null;
            var auditService = _serviceLocator.GetInstance<IAudit>();
            var addressSpace = _serviceLocator.GetInstance<IAddressSpace>();
            string connectionString = string.Empty;

            try
            {
                // Here the controller is resolved before the confirmation question, so a failed
                // lookup shows the error box without asking anything.
                IObjectBase serverObject = _serviceLocator.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? addressSpace.Root(ObjectConsts.MelnoroRoot, false).ServerObject();
                controller = _serviceLocator.GetInstance<Workspace>().ControllerByObject(serverObject);

                if (!autoConfirm && !PreprocessSendingNetstart())
                {
                    return false;
                }

                AgentController agent = controller.Agent;
                var controllersListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
                connectionString = agent.GetConnectionString(kit.IsSecond(), true);
                auditService.AddRecord("Запись настроек сети в контроллер", connectionString);

                bool doNotSend;
                // A veto from BeforeWriteConfig returns false; finally still calls
                // AfterWriteConfig.
                _serviceLocator.GetInstance<ServiceViewModel>().BeforeWriteConfig(out doNotSend, false, true);
                if (doNotSend)
                {
                    return false;
                }

                // Interactive write through FileService; success requires its result and no
                // reported error, and only then is WriteConfigCompletedMessage sent.
                bool succeeded = FileService.WriteNetworkConfigInteractive(controller.Agent, kit, out isHaveError) && !isHaveError;
                if (succeeded)
                {
                    _messengerInstance.Send(new WriteConfigCompletedMessage(controller, ConfigurationType.Network));
                }

                return succeeded;
            }
            catch (Exception ex)
            {
                DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message), global::Common.Strings.Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отправить конфигурацию");
            }
            finally
            {
                if (isHaveError)
                {
                    auditService.AddRecord("Отменено: Запись настроек сети в контроллер", connectionString);
                }

                _serviceLocator.GetInstance<ServiceViewModel>().AfterWriteConfig(true, true);
            }

            return false;
        }

        public static bool ChangePassword(AgentController agent, string newPassword, KP_HotReserveType hotReserveType)
        {
            var result = string.Empty;
            try
            {
                // The controller is prepared first; only after that succeeds does a command built
                // by ChangePasswordSystem for root run, on Object for the main kit and on Object2
                // otherwise.
                if (PrepareController(agent, hotReserveType))
                {
                    result = CommandLineService.ExecuteCommandLine(hotReserveType == KP_HotReserveType.MainController ? agent.Object : agent.Object2,
                    Melnoro.Strings.Properties.Resources.ChangePasswordCP, ModelConverterQnx.ChangePasswordSystem("root", newPassword), hotReserveType);
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
                return false;
            }
            // Success is read from the command output, which must contain CHANGE PASS: OK in any
            // letter case; if preparation failed, result is still empty and the method returns
            // false.
            return result.ToUpper().Contains("CHANGE PASS: OK");
        }

        /// <summary>
        /// Запрашивает подтверждение отправки настроек сети без предварительного чтения
        /// </summary>
        /// <returns>True - пользователь подтвердил отправку</returns>
        private static bool PreprocessSendingNetstart()
        {
            // YesNoCancel with No as the default; only Yes continues, so both No and Cancel stop
            // the send.
            return DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ConfirmSendNetstartWithoutReading,
                global::Common.Strings.Properties.Resources.Confirmation, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Определяет возможность отправки в контроллер пользовательской конфигурации.
        /// </summary>
        /// <returns>True - возможно, False - нет.</returns>
        private static bool CanWriteConfig()
        {
            // Writing is allowed when the current access level grants ChangeConstants;
            // UpdateSystemSettingsFor and both WriteNetworkConfigSuccessfullyFor overloads call
            // this first.
            var checkPermission = _serviceLocator.GetInstance<IAccessLevel>();
            return checkPermission.AllowedFunction(FuncAccessUser.ChangeConstants);
        }
    }
}
