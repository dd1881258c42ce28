using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.CurrentData;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings;
using lib60870;
using lib60870.CS101;
using Thread.Utils;
using Grid;
using Grid.Commands;
using HotReserveTypeExtensions = Melnoro.IKPBasis.KP.HotReserveTypeExtensions;
using IEnumerableExtensions = Grid.IEnumerableExtensions;
using ErrorCodeExtensions = Melnoro.IecLibrary.ErrorCodeExtensions;
using ExtensionsModel = Melnoro.Model.KP.ExtensionsModel;
using ExtensionsAgent = Melnoro.Model.KP.ExtensionsAgent;
using ExtensionsIoa = Melnoro.Model.KP.ExtensionsIoa;
using ObjectBaseExtentions = Grid.ObjectBaseExtentions;
using ConfigurationProjectExtensions = Melnoro.CfgFiles.Common.Extensions;
using PermamentTemplates = Melnoro.Strings.PermamentTemplates;

namespace Melnoro.Model.Services.Data
{
    /// <summary>
    /// Сборщик текущих данных для одного центра контроллера ИКП.
    /// </summary>
    public class CurrentDataCollector : IDisposable
    {
        /// <summary>
        /// Center numbers run from 0 to MaxCenterCount minus 1, so at most 8 centers (0..7) per
        /// controller.
        /// </summary>
        public const int MaxCenterCount = 8;
        /// <summary>
        /// Marks the non-center mode; the constructor range check uses it as the lower bound, so -1
        /// is accepted and -2 is rejected.
        /// </summary>
        public const int NonCenter = -1;

        /// <summary>
        /// Имя канала конфигурации
        /// </summary>
        const string InterrogationConfigurationChannelName = @"конфигурации";
        const string IQStation = @"Общий опрос";
        const string IQGroup1 = @"Группа 1";
        const string IQGroup2 = @"Группа 2";
        const string IQGroup3 = @"Группа 3";
        const string IQGroup4 = @"Группа 4";
        const string IQGroup5 = @"Группа 5";
        const string IQGroup6 = @"Группа 6";
        const string IQGroup7 = @"Группа 7";
        const string IQGroup8 = @"Группа 8";
        const string IQGroup9 = @"Группа 9";
        const string IQGroup10 = @"Группа 10";
        const string IQGroup11 = @"Группа 11";
        const string IQGroup12 = @"Группа 12";
        const string IQGroup13 = @"Группа 13";
        const string IQGroup14 = @"Группа 14";
        const string IQGroup15 = @"Группа 15";
        const string IQGroup16 = @"Группа 16";

        const string ParamDataTemplate = "{0} - {1}";

        /// <summary>
        /// Employed IEC60870-5 connection.
        /// </summary>
        IecLibrary.Iec10X _iecConnection;
        /// <summary>
        /// A class logger.
        /// </summary>
        readonly Logger Logger;
        /// <summary>
        /// We use this object to synchronise access to the our data.
        /// </summary>
        readonly object _guard;

        /// <summary>
        /// Secondary post processing data cache.
        /// </summary>
        readonly CurrentDataCache _cache;
        /// <summary>
        /// This agent represents a controller host on OoIS.
        /// </summary>
        readonly AgentController _controllerAgent;

        /// <summary>
        /// Hot reserve hardware state of this instance.
        /// </summary>
        readonly KP_HotReserveType _hotReserveType;
        /// <summary>
        /// OoIS address space.
        /// </summary>
        readonly IAddressSpace _addressSpace;
        /// <summary>
        /// OoIS command manager.
        /// </summary>
        readonly ICommandManager _commandManager;
        /// <summary>
        /// Default value for the received data.
        /// </summary>
        readonly byte[] _dataStub;
        /// <summary>
        /// Number of the collecting current data center. Can grow from 0 to <see cref="MaxCenterCount"/> minus 1, or -1 if non center mode.
        /// </summary>
        readonly int _centerNumber;
        /// <summary>
        /// Номер канала с полным набором информационных объектов на текущем контроллере
        /// </summary>
        readonly InterrogationChannel _interrogationChannel;
        /// <summary>
        /// Список групп к опросу
        /// </summary>
        readonly InterrogationQualifier _interrogationQualifier;
        /// <summary>
        /// Управляемого канала конфигурации был выбран
        /// </summary>
        bool _interrogationChannelSelected;
        /// <summary>
        /// Stop the data collection service.
        /// </summary>
        bool _stopRequested;
        /// <summary>
        /// Только один единственный опрос. Без возобновления и цикла.
        /// </summary>
        bool _singleSurvey;

        /// <summary>
        /// Ongoing command.
        /// </summary>
        IObjectCommand _currentCommand;

        /// <summary>
        /// Ongoing service for data polling.
        /// </summary>
        ControllerServiceBase _collectService;

        /// <summary>
        /// Recreated on every Start, so a token taken before a later Start stays cancelled and is
        /// not the one later checks use.
        /// </summary>
        CancellationTokenSource _serviceStopTokenSource;

        /// <summary>
        /// True, if error. See <see cref="ErrorMessage"/>
        /// </summary>
        bool _error;

        /// <summary>
        /// Generation number from file current.data.
        /// </summary>
        uint _dataGeneration;

        /// <summary>
        /// Controller timestamp from file current.data.
        /// </summary>
        DateTime _controllerTimestamp;

        /// <summary>
        /// Пост обработка полученных данных текущих данных о версиях модулей.
        /// </summary>
	    readonly UniDataPreprocessor _uniDataPreprocessor;

        /// <summary>
        /// Номер создаваемого экземпляра <see cref="CurrentDataCollector"/>.
        /// </summary>
        static int NextId;

        /// <summary>
        /// Номер текущего экземпляра <see cref="CurrentDataCollector"/>.
        /// </summary>
        readonly long _id;

        /// <summary>
        /// Construct instance of the <see cref="CurrentDataCollector" />.
        /// </summary>
        /// <param name="controllerAgent">Controller agent to use.</param>
        /// <param name="hotReserveType">Runtime hot reserve hardware state of the controller.</param>
        /// <param name="centerNumber">Optional center number, must be in range from 0 to <see cref="MaxCenterCount"/> minus 1...<para />
        /// ... or -1 if non center mode selected</param>
        /// <param name="cache">Data cache.</param>
        /// <param name="addressSpace">OoIS address space.</param>
        /// <param name="commandManager">OoIS command manager.</param>
        /// <param name="singleSurvey">Только один единственный опрос. Без возобновления и цикла.</param>
        public CurrentDataCollector(
            AgentController controllerAgent,
            int centerNumber,
            CurrentDataCache cache,
            IAddressSpace addressSpace,
            ICommandManager commandManager,
            KP_HotReserveType hotReserveType = KP_HotReserveType.MainController,
            bool singleSurvey = false)
        {
            // The first constructor serves the command path and checks every dependency, the
            // command manager included.
            if (controllerAgent == null) throw new ArgumentNullException("controllerAgent");
            if (cache == null) throw new ArgumentNullException("cache");
            if (addressSpace == null) throw new ArgumentNullException("addressSpace");
            if (commandManager == null) throw new ArgumentNullException("commandManager");
            // Accepts -1 (non center) through MaxCenterCount minus 1; for example 8 or -2 throws.
            if (centerNumber >= MaxCenterCount || centerNumber < NonCenter) throw new ArgumentOutOfRangeException("centerNumber");

            Logger = LogManager.GetCurrentClassLogger();

            _controllerAgent = controllerAgent;
            _hotReserveType = hotReserveType;
            _centerNumber = centerNumber;
            _cache = cache;
            _addressSpace = addressSpace;
            _commandManager = commandManager;

            _guard = new object();
            // Empty array used as the default when the command result holds no data file;
            // OnCurrentDataRecieved treats it the same as no data.
            _dataStub = new byte[0];

            // post processing data
            _uniDataPreprocessor = new UniDataPreprocessor(controllerAgent.Physical);

            // Генерация уникального номера экземпляра CurrentDataCollector.
            _id = Interlocked.Increment(ref NextId);
            _singleSurvey = singleSurvey;
            LatestSurveyStatus = CurrentDataCollectionStatus.NotSurveyed;

            Logger.Info(string.Format(Melnoro.Strings.Properties.Resources.CreatedDataCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _centerNumber));
            // Collection starts from inside the constructor: a StateChanged handler added afterwards
            // takes the state reached so far from Error, DataGeneration and ControllerTimestamp, as
            // the current data pages do.
            Start();
        }

        /// <summary>
        /// Construct instance of the <see cref="CurrentDataCollector" />.
        /// </summary>
        /// <param name="controllerAgent">Controller agent to use.</param>
        /// <param name="qualifier">Interrogation qualifier</param>
        /// <param name="channel">Interrogation channel</param>
        /// <param name="cache">Data cache.</param>
        /// <param name="addressSpace">OoIS address space.</param>
        /// <param name="singleSurvey">Только один единственный опрос. Без возобновления и цикла.</param>
        public CurrentDataCollector(
            AgentController controllerAgent,
            InterrogationChannel channel,
            CurrentDataCache cache,
            IAddressSpace addressSpace,
            InterrogationQualifier qualifier,
            bool singleSurvey = false)
        {
            // This constructor takes no command manager and no center number, so _commandManager
            // stays null and _centerNumber stays 0; the command path must not run on an instance
            // built this way.
            if (controllerAgent == null) throw new ArgumentNullException("controllerAgent");
            if (cache == null) throw new ArgumentNullException("cache");
            if (addressSpace == null) throw new ArgumentNullException("addressSpace");

            Logger = LogManager.GetCurrentClassLogger();

            _controllerAgent = controllerAgent;
            // The channel is kept for log names and the qualifier for the group flags polled by
            // StartDataCollectionOnLinux.
            _interrogationChannel = channel;
            _interrogationQualifier = qualifier;
            _cache = cache;
            _addressSpace = addressSpace;

            _guard = new object();
            _dataStub = new byte[0];

            // post processing data
            _uniDataPreprocessor = new UniDataPreprocessor(controllerAgent.Physical);

            // Генерация уникального номера экземпляра CurrentDataCollector.
            _id = Interlocked.Increment(ref NextId);
            _singleSurvey = singleSurvey;
            LatestSurveyStatus = CurrentDataCollectionStatus.NotSurveyed;

            // This logs _centerNumber, which is 0 for collectors built from a channel.
            Logger.Info(string.Format(Melnoro.Strings.Properties.Resources.CreatedDataCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _centerNumber));
            Start();
        }

        /// <summary>
        /// Control cancel task.
        /// Управляет остановкой задач.
        /// <seealso cref="CancellationTokenSource.Token"/>
        /// </summary>  
        public CancellationToken GetCancellationToken()
        {
            // Returns CancellationToken.None before the first Start, so a connection created then
            // cannot be cancelled.
            return _serviceStopTokenSource == null ? CancellationToken.None : _serviceStopTokenSource.Token;
        }

        /// <summary>
        /// Destroy instance of the <see cref="CurrentDataCollector"/>.
        /// </summary>
        public void Dispose()
        {
            if (_controllerAgent.OnLinux())
                Logger.Info(Melnoro.Strings.Properties.Resources.StoppingCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _interrogationChannel.Name());
            else
                Logger.Info(Melnoro.Strings.Properties.Resources.DestroyingCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _centerNumber);
            
            // Dispose only stops collection; the connection is closed later, when a stop check
            // sees the request.
            Stop();
        }

        /// <summary>
        /// Stop collecting data.
        /// </summary>
        public void Stop()
        {
            if (_controllerAgent.OnLinux())
                Logger.Info(Melnoro.Strings.Properties.Resources.StoppingCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _interrogationChannel.Name());
            else
                Logger.Info(Melnoro.Strings.Properties.Resources.StoppingCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _centerNumber);
            
            // Setting the flag, cancelling the token and cancelling the command happen under one
            // lock, so command callbacks that take the same lock see the stop and push no new
            // command.
            lock (_guard)
            {
                _stopRequested = true;

                if (_serviceStopTokenSource != null)
                {
                    _serviceStopTokenSource.Cancel();
                }

                if (_currentCommand != null)
                    _commandManager.CancelCommand(_currentCommand);
            }
        }

        /// <summary>
        /// Returns full name of the agent.
        /// </summary>
        public string FullAgentName
        {
            get { return _controllerAgent.GetConnectionString(_hotReserveType.IsReserveController(), true, true); }
        }

        /// <summary>
        /// Начать процедуру опроса текущих данных.
        /// </summary>
        public void Start()
        {
            // A new source on every restart; the old, cancelled source is replaced rather than
            // reset.
            _serviceStopTokenSource = new CancellationTokenSource();

            Logger.Info(string.Format(Melnoro.Strings.Properties.Resources.RunningCollectorFromControllerCenterTemplate,
                _id, _controllerAgent.Name, _centerNumber));

            // The flag is cleared only after the new token source exists, so a stop check run in
            // between sees an uncancelled token.
            lock (_guard)
            {
                _stopRequested = false;
            }

            StartDataCollection();
        }

        /// <summary>
        /// Written from command completion handlers, which can run on a background thread; no lock
        /// guards it.
        /// </summary>
        public CurrentDataCollectionStatus LatestSurveyStatus { get; private set; }

        /// <summary>
        /// Запрошено остановка опроса.
        /// </summary>
        public bool StopRequested { get { return _stopRequested; } }

        /// <summary>
        /// Message to show to the user.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// True if error. <see cref="ErrorMessage" />
        /// </summary>
        public bool Error
        {
            get { return _error; }
            private set
            {
                // The setter does nothing when the value is unchanged, so repeated errors raise
                // StateChanged only on the transition.
                if (_error == value)
                    return;
                _error = value;

                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Номер версии текущих данных
        /// </summary>
        public uint DataGeneration
        {
            get { return _dataGeneration; }
            private set
            {
                if (_dataGeneration == value)
                    return;
                _dataGeneration = value;

                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Время формирования текущих данных на контроллере
        /// </summary>
        public DateTime ControllerTimestamp
        {
            get { return _controllerTimestamp; }
            private set
            {
                if (_controllerTimestamp == value)
                    return;
                _controllerTimestamp = value;

                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Report that a error state or available data has changed.
        /// </summary>
        public event EventHandler<CurrentDataCollectorEventArgs> StateChanged;

        /// <summary>
        /// Возвращает зарегистрированный сервис.
        /// </summary>
        protected IServiceLocator Service { get { return ServiceLocator.Current; } }

        /// <summary>
        /// Вызывается после установки свойств <see cref="Error"/>, <see cref="DataGeneration"/> и <see cref="ControllerTimestamp"/>
        /// Может вызываться в фоновом потоке.
        /// </summary>
        void NotifyStateChanged()
        {
            // The null check is only a shortcut; Raise receives the field by ref and reads it
            // again.
            if (StateChanged != null)
                EventArgExtensions.Raise(new CurrentDataCollectorEventArgs(this), this, ref StateChanged);
        }

        /// <summary>
        /// Сохраняет информационные данные текущих данных.
        /// </summary>
        /// <param name="dataGeneration">Номер поколения данных</param>
        /// <param name="controllerTimestamp">Время с контроллера</param>
        void SetDataInfo(uint dataGeneration, DateTime controllerTimestamp)
        {
            // Both fields are compared before either is written, so one notification covers a
            // change to either one, unlike the two property setters, which would each notify.
            var changed = (_dataGeneration != dataGeneration)
                          || (_controllerTimestamp != controllerTimestamp);

            _dataGeneration = dataGeneration;
            _controllerTimestamp = controllerTimestamp;

            if (changed)
                NotifyStateChanged();
        }

        /// <summary>
        /// Будет уведомлять об ошибке.
        /// </summary>
        private void NotifyError(string errorMsg)
        {
            Logger.Error(errorMsg);
            ErrorMessage = errorMsg;
            // ErrorMessage is set before Error, so StateChanged handlers raised by the Error
            // setter read the new message.
            Error = true;
        }

        private void ClearErrors()
        {
            // The message is cleared before Error becomes false, so handlers never see Error false
            // together with an old message.
            ErrorMessage = string.Empty;
            Error = false;
        }

        /// <summary>
        /// Отмена запроса.
        /// </summary>
        /// <returns></returns>
        public bool IsCancelled()
        {
            return _serviceStopTokenSource != null && _serviceStopTokenSource.IsCancellationRequested;
        }

        /// <summary>
        /// Query stop request and disconnect from device if so.
        /// </summary>
        public bool IsStopRequestedNotify()
        {
            // A positive answer also closes the connection, so callers only have to return.
            var isStopRequested = IsStopRequested();
            if (isStopRequested)
                Disconnect();
            return isStopRequested;
        }

        /// <summary>
        /// Query stop request.
        /// </summary>
        public bool IsStopRequested()
        {
            var cancelled = IsCancelled();
            // Either a cancelled token or the stop flag counts as a stop request.
            return cancelled ? cancelled : StopRequested;
        }

        /// <summary>
        /// Get <see cref="Iec10X"/> connection.
        /// <para/> Can try to connect to the agent if necessary, or <code>null</code>, if operation cancelled
        /// or IEC60870-5 communication experienced an error.
        /// </summary>
        private IecLibrary.Iec10X GetConnection()
        {
            // Connects lazily; null is returned when TryConnect fails or a stop is requested while
            // connecting.
            if (_iecConnection == null)
            {
                if (!TryConnect())
                    return null;
            }

            return _iecConnection;
        }

        private void OnLostConnection()
        {
            _interrogationChannelSelected = false;
        }

        /// <summary>
        /// Query availability of connection with device.
        /// </summary>
        private bool IsConnected()
        {
            var lostConnection = false;
            // Read before GetConnection, which may reconnect; channel selection is reset only when
            // an existing connection was lost, not on a first connect.
            var hadConnection = _iecConnection != null;
            var iecConnection = GetConnection();
            var isConnected = iecConnection != null && iecConnection.IsConnectedAndTryConnect(out lostConnection);
            if (lostConnection && hadConnection)
            {
                OnLostConnection();
            }
            return isConnected;
        }

        /// <summary>
        /// Возвращает true, если удалось выполнить подключение.
        /// </summary>
        /// <param name="generalStatusSurveyRequired">Выполнить опрос состояния контроллера.</param>
        /// <returns></returns>
        private bool TryConnect(bool generalStatusSurveyRequired = false)
        {
            AgentControllerIEC agent;
            // Only IEC agents reached through OnLinux can connect; any other agent returns false
            // without setting an error.
            if (!_controllerAgent.OnLinux(out agent) || agent == null)
                return false;

            string errorText;

            _iecConnection = IECConnectionService.ConnectTo(
                agent,
                _hotReserveType,
                out errorText,
                generalStatusSurveyRequired);
            if (_iecConnection != null)
            {
                // Cancellation is attached before the stop check below, so a later Stop also
                // cancels the connection's work.
                _iecConnection.SetCancellation(GetCancellationToken());
                _iecConnection.SetSafetyConnection(true);
            }

            // A stop requested while connecting closes the new connection here and reports failure
            // without raising an error.
            if (IsStopRequestedNotify()) return false;

            var connected = _iecConnection != null && _iecConnection.IsConnected();
            if (!connected)
            {
                // Falls back to the connection's own error text when ConnectTo gave none.
                if (_iecConnection != null && string.IsNullOrWhiteSpace(errorText))
                    errorText = _iecConnection.ErrorMessage();

                var errorMsg = PermamentTemplates.GetTextWithExplanation(
                    @"Не удалось подключиться к " + FullAgentName, errorText);

                _controllerAgent.OnConnectionLost();
                NotifyError(errorMsg);
                
                return connected;
            }
        
            _iecConnection.SetSafetyConnection(true);
            ClearErrors();

            return connected;
        }

        protected void Disconnect()
        {
            if (_iecConnection == null)
                return;

            _iecConnection.Disconnect();
            // Cleared so the next GetConnection connects again.
            _iecConnection = null;

            // Short pause after disconnecting, before a new connection may be opened.
            System.Threading.Thread.Sleep(200);
        }

        private void StartDataCollection()
        {
            // Linux agents with a direct channel use IEC polling; all others go through the
            // command path.
            if (_controllerAgent.OnLinuxWithDirectChannel())
            {
                PrepareDataCollectionOnLinux();
            }
            else
                PushPrepareDataCommandOnQNX();
        }

        private void StartDataCollectionOnLinux()
        {
            var iecConnection = GetConnection();

            if (iecConnection == null)
            {
                PrepareDataCollectionOnLinux();
                return;
            }

            // Walks every single-bit qualifier from Station up to bit 15 (Station plus 16 groups
            // fit below 0x10000); each step moves to the next single flag, so combined values are
            // never visited.
            for (var q = InterrogationQualifier.Station; (int)q < 0x10000; q = (InterrogationQualifier)Math.Max(1, (int)q << 1))
            {
                if (IsStopRequestedNotify()) return;

                if (_interrogationQualifier.HasFlag(q))
                {
                    var groupName = NameBy(q);

                    Logger.Info(@"Старт опроса группы: {0}", groupName);
                    // Null means either an error or no data; HasError tells them apart.
                    var values = iecConnection.InterrogationGroup(QInterrogationBy(q));
                    if (values != null)
                    {
                        // All values of one group get the local time of receipt, because the group
                        // answer here is handled as a dictionary without timestamps.
                        var timestamp = DateTime.Now;
                        Logger.Info(@"Опрос группы {0}: {1} измерений", groupName, values.Count);
                        ParseData(values, timestamp);
                    }
                    else
                    {
                        if (iecConnection.HasError())
                        {
                            Logger.Error(iecConnection.ErrorMessage());
                            // A link error ends the loop over the rest of the groups; data already
                            // parsed stays in the cache.
                            break;
                        }
                            
                        Logger.Info(@"Опрос группы {0}: Нет данных", groupName);
                    }
                }
            }

            PrepareDataCollectionOnLinux();
        }

        private void PrepareDataCollectionOnLinux()
        {
            if (!_controllerAgent.OnLinuxWithDirectChannel())
                return;

            if (IsStopRequestedNotify())
                return;
        }

        /// <summary>
        /// Обработчик успешного выбора канала опроса
        /// </summary>
        private void OnChannelDataSelectedSuccess(ControllerServiceBase service, EventArgs args)
        {
            _interrogationChannelSelected = true;
            // Selecting the channel starts one polling pass over the chosen groups.
            StartDataCollectionOnLinux();
        }

        /// <summary>
        /// Обработчик неуспешного выбора канала опроса
        /// </summary>
        private void OnFailSelectChannelData(ControllerServiceBase service, EventArgs args)
        {
            NotifyError("Не удалось выбрать канал, для опроса выдачи текущих данных");
            PrepareDataCollectionOnLinux();
        }

        /// <summary>
        /// Вызывает службу возвращая определенное событие для успешно завершении и неуспешном завершении.
        /// </summary>
        /// <param name="service">Служба</param>
        /// <param name="onCompleteHandler">Обработчик успешного завершения</param>
        /// <param name="onFailHandler">Обработчик неуспешного завершения</param>
        protected void RunCollectService(ControllerServiceBase service,
            Action<ControllerServiceBase, EventArgs> onCompleteHandler, Action<ControllerServiceBase, EventArgs> onFailHandler)
        {
            if (onCompleteHandler == null) throw new ArgumentNullException("onCompleteHandler");
            if (onFailHandler == null) throw new ArgumentNullException("onFailHandler");

            // The handler is added on every call, so each service instance should be run only
            // once.
            service.Completed += (sender, e) =>
            {
                // по окончанию обнуляем ссылку
                _collectService = null;

                var serv = (ControllerServiceBase) sender;
                if (!serv.Succeded)
                {
                    onFailHandler(serv, e);
                    return;
                }

                onCompleteHandler(serv, e);
            };

            // Kept until completion; the completion handler clears it.
            _collectService = service;
            // Let's run this service to do the work
            service.Run();
        }

        /// <summary>
        /// Команда для опрос полного набора данных о состоянии контроллера в ИКП-КТА.
        /// </summary>
        private void PushPrepareDataCommandOnQNX()
        {
            if (!_controllerAgent.OnQNX())
                return;

            // In single-survey mode the cycle ends once any status other than NotSurveyed has been
            // recorded, an error status included.
            if (_singleSurvey && LatestSurveyStatus != CurrentDataCollectionStatus.NotSurveyed)
                return;

            lock (_guard)
            {
                if (_stopRequested)
                    return;

                string commandLine;

                if (_centerNumber == NonCenter)
                {
                    // basic single center
                    commandLine = new GetCurrentDataCommand(_controllerAgent, false).ToString();
                }
                else
                {
                    // 255 is passed as the last argument here; ParseData also uses 255 as the
                    // channel expected in non-center mode.
                    commandLine = new GetCurrentDataSelectedCommand(_controllerAgent, false, _centerNumber, 255).ToString();
                }

                var command = CommandFactory.CreateCommandLineCommand(_addressSpace,
                    _controllerAgent.Object, true, false, new[] {commandLine});
                command.Completed += OnPrepareCurrentDataCompleted;

                var timeouter = _commandManager as ICommandManagerTimeout;
                if (timeouter != null)
                {
                    // Every command from this collector is sent with NotSpecified, whatever hot
                    // reserve type the collector was built with.
                    timeouter.SetHotReserveType(KP_HotReserveType.MainController);
                }

                _commandManager.PushCommand(command);
                // Stored under the lock so Stop can cancel the command that is currently running.
                _currentCommand = command;
            }
        }

        /// <summary>
        /// Конец выполнения запроса на подготовку текущих данных
        /// </summary>
        private void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            lock (_guard)
            {
                // Only the flag check is locked; the handler then runs unlocked and may push the
                // next command.
                if (_stopRequested) return;
            }

            // Cancelled commands end the cycle with no retry and no error, which is how Stop ends
            // it.
            if (e.Command.Result == CommandResult.Canceled)
                return;

            if (e.Command.Result == CommandResult.Failed)
            {
                Error = true;
                LatestSurveyStatus = CurrentDataCollectionStatus.PollingError;

                // After an error the prepare command is sent again at once, without delay, so a
                // controller that keeps failing is retried in a tight loop.
                PushPrepareDataCommandOnQNX();
                return;
            }

            PushGetCurrentDataCommand();
        }

        /// <summary>
        /// Команда для получения файла текущих данных.
        /// </summary>
        private void PushGetCurrentDataCommand()
        {
            lock (_guard)
            {
                if (_stopRequested)
                    return;

                string fileName = _centerNumber == NonCenter
                        ? @"/ram/current.data"
                        : @"/ram/current.data" + _centerNumber;
                var command = CommandFactory.CreateRecieveFileCommand(_addressSpace, _controllerAgent.Object, fileName);
                command.Completed += OnCurrentDataRecieved;

                var timeouter = _commandManager as ICommandManagerTimeout;
                if (timeouter != null)
                {
                    timeouter.SetHotReserveType(KP_HotReserveType.MainController);
                }

                _commandManager.PushCommand(command);
                _currentCommand = command;
            }
        }

        /// <summary>
        /// Обработчик получения файла текущих данных.
        /// </summary>
        private void OnCurrentDataRecieved(object sender, ObjectCommandCompleteEventArgs e)
        {
            lock (_guard)
            {
                if (_stopRequested) return;
            }

            if (e.Command.Result == CommandResult.Canceled)
                return;

            if (e.Command.Result == CommandResult.Failed)
            {
                Error = true;
                LatestSurveyStatus = CurrentDataCollectionStatus.PollingError;

                PushPrepareDataCommandOnQNX();
                return;
            }

            // _dataStub stands in when the result holds no file, so the empty check below treats a
            // missing file the same as an empty one.
            var data = e.Command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, _dataStub);
            if (data == null || !data.Any())
            {
                Logger.Trace(string.Format(Melnoro.Strings.Properties.Resources.CurrentDataTemplate,
                    Melnoro.Strings.Properties.Resources.Empty));
                LatestSurveyStatus = CurrentDataCollectionStatus.NotDataAvailable;
                // Empty data is not an error; the cycle simply continues with a new prepare
                // command.
                PushPrepareDataCommandOnQNX();
                return;
            }

            try
            {
                // Whole file logged as hex with no separators, for example bytes 0x0A 0xFF become
                // "0AFF".
                string dataString = BitConverter.ToString(data).Replace("-", "");
                Logger.Trace(Melnoro.Strings.Properties.Resources.CurrentDataTemplate, dataString);
            }
            catch (ArgumentException)
            {
                Logger.Trace(Melnoro.Strings.Properties.Resources.CurrentDataTemplate,
                    Melnoro.Strings.Properties.Resources.DataConversionProblem);
            }
            ParseData(data);
            // Each received file starts the next cycle, so collection keeps going until stopped
            // or, in single-survey mode, until a status has been recorded.
            PushPrepareDataCommandOnQNX();
        }

        
        /// <summary>
        /// Обработка текущих данных из контроллера с помощью подсистемы IEC60870
        /// </summary>
        /// <param name="dicParams">Словарь измерений</param>
        /// <param name="dataDateTime">Время измерений</param>
        private void ParseData(IDictionary<int, ParamVariant> dicParams, DateTime dataDateTime)
        {
            // Если значения не переданы, ничего не делаем
            if (dicParams.IsNullOrEmpty()) return;

            var configuration = ConfigurationProjectExtensions.Settings();

            if (configuration.AppConfig_DebugCurrentData)
            {
                Logger.Info("Обработка текущих данных из опроса группы, {0} измерений, время данных {1}",
                    dicParams.Count, dataDateTime);
            }

            // Заполнение данными
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var param in dicParams)
            {
                var dicParamKey = param.Key;
                var dicParamValue = param.Value;

                // Only the value goes into the cache; the parameter's own quality and time are
                // dropped and the group timestamp is used.
                _cache.SetParam(dicParamKey, dicParamValue.Value, dataDateTime);
       
                if (configuration.AppConfig_DebugCurrentData)
                {
                    Logger.Info(ParamDataTemplate, dicParamKey, dicParamValue);
                }
            }

            if (configuration.AppConfig_DebugCurrentData)
            {
                Logger.Trace(Melnoro.Strings.Properties.Resources.ProcessingCurrentDataIsCompleted);
            }
            
        }

        /// <summary>
        /// Обработка текущих данных, получение информации из байтового массива
        /// </summary>
        /// <param name="data">Данные типа <see cref="byte"/></param>
        private void ParseData(byte[] data)
        {
            if (data == null)
                return;

            var configuration = ConfigurationProjectExtensions.Settings();

            if (configuration.AppConfig_DebugCurrentData)
            {
                Logger.Trace(string.Format(Melnoro.Strings.Properties.Resources.ProcessingCurrentDataFromFileOfBytesTemplate, data.Length));
            }

            int recordCount = 0;
            try
            {
                var currentData = new CurrentData(new System.IO.MemoryStream(data));

                var currentCenter = _centerNumber == NonCenter
                                    ? 255
                                    : _centerNumber;

                // A file written for another channel is skipped without any status change.
                if (currentData.Info.Channel != currentCenter)
                    return;

                // Error is cleared only once a file for this channel has been accepted.
                Error = false;
                SetDataInfo(currentData.Info.Generation, currentData.Info.Timestamp);

                var devices = new HashSet<Device>();

                // Заполнение данными
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var rec in currentData.Records)
                {
                    try
                    {
                        // Runs before the cache write, because it collects into devices the
                        // records that need a state record written after the loop.
                        _uniDataPreprocessor.PreprocessRecord(rec, devices);

                        _cache.Set(rec, UniDataPreprocessor.GetStringValue(rec, rec.Value, rec.Timestamp),
                            rec.Timestamp, rec.TimeSummer, rec.TimeDevice,
                            rec.GetQualities(), rec.Cot);

                        if (configuration.AppConfig_DebugCurrentData)
                        {
                            Logger.Trace(rec);
                        }

                        recordCount++;
                    }
                    catch (Exception exc)
                    {
                        // A bad record is logged and counted as an error, but the other records
                        // are still stored.
                        Error = true;
                        LatestSurveyStatus = CurrentDataCollectionStatus.ParseDataError;
                        Logger.Error(exc, Strings.Properties.Resources.FailedToProcessCurrentDataFile);
                    }
                }

                foreach (var device in devices)
                {
                    // Each collected device gets its link quality set and a synthetic state record
                    // with value false stored for its module and device number.
                    device.SetQualityLink(true);

                    var invalidQualityRecord = new TUniDData
                    {
                        Value = false,
                        Cot = TransferReason.InterrogatedByStation,
                        TimeSummer = false,
                        Timestamp = DateTime.Now,
                        TimeDevice = true
                    };
                    ((TOI)invalidQualityRecord).Set(ExtensionsIoa.Module(device), device.Devnum);
                    ((TOI)invalidQualityRecord).Set(ETypePin.State, 0);

                    _cache.Set(invalidQualityRecord,
                        invalidQualityRecord.Value, invalidQualityRecord.Timestamp,
                        invalidQualityRecord.TimeSummer, invalidQualityRecord.TimeDevice,
                        invalidQualityRecord.GetQualities(), invalidQualityRecord.Cot);
                }
            }
            catch (Exception exc)
            {
                Error = true;
                LatestSurveyStatus = CurrentDataCollectionStatus.ParseDataError;
                Logger.Error(exc, Melnoro.Strings.Properties.Resources.FailedToProcessCurrentDataFile);
            }

            // Collected is recorded only when neither the whole file nor any record failed.
            if (!Error)
            {
                LatestSurveyStatus = CurrentDataCollectionStatus.Collected;
            }
            
            if (configuration.AppConfig_DebugCurrentData)
            {
                Logger.Trace(Melnoro.Strings.Properties.Resources.ProcessingCurrentDataIsCompleted);
            }
        }

        /// <summary>
        /// Получить имя группы
        /// </summary>
        /// <param name="qualifier">Номер группы</param>
        /// <returns>Возвращает имя группы, если входной параметр группа, иначе - пустую строку</returns>
        private static string NameBy(InterrogationQualifier qualifier)
        {
            // Only single-flag values have names; combined flags give an empty string.
            switch (qualifier)
            {
                case InterrogationQualifier.Station:
                    return IQStation;
                case InterrogationQualifier.Group1:
                    return IQGroup1;
                case InterrogationQualifier.Group2:
                    return IQGroup2;
                case InterrogationQualifier.Group3:
                    return IQGroup3;
                case InterrogationQualifier.Group4:
                    return IQGroup4;
                case InterrogationQualifier.Group5:
                    return IQGroup5;
                case InterrogationQualifier.Group6:
                    return IQGroup6;
                case InterrogationQualifier.Group7:
                    return IQGroup7;
                case InterrogationQualifier.Group8:
                    return IQGroup8;
                case InterrogationQualifier.Group9:
                    return IQGroup9;
                case InterrogationQualifier.Group10:
                    return IQGroup10;
                case InterrogationQualifier.Group11:
                    return IQGroup11;
                case InterrogationQualifier.Group12:
                    return IQGroup12;
                case InterrogationQualifier.Group13:
                    return IQGroup13;
                case InterrogationQualifier.Group14:
                    return IQGroup14;
                case InterrogationQualifier.Group15:
                    return IQGroup15;
                case InterrogationQualifier.Group16:
                    return IQGroup16;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Получить квалификатор опроса по номеру группы
        /// </summary>
        /// <param name="qualifier">Номер группы</param>
        /// <returns>byte квалификатора опроса для библиотеки <see cref="lib60870"/></returns>
        private static byte QInterrogationBy(InterrogationQualifier qualifier)
        {
            // Combined or unknown flags map to UNDEFINED.
            switch (qualifier)
            {
                case InterrogationQualifier.Station:
                    return QualifierOfInterrogation.STATION;
                case InterrogationQualifier.Group1:
                    return QualifierOfInterrogation.GROUP_1;
                case InterrogationQualifier.Group2:
                    return QualifierOfInterrogation.GROUP_2;
                case InterrogationQualifier.Group3:
                    return QualifierOfInterrogation.GROUP_3;
                case InterrogationQualifier.Group4:
                    return QualifierOfInterrogation.GROUP_4;
                case InterrogationQualifier.Group5:
                    return QualifierOfInterrogation.GROUP_5;
                case InterrogationQualifier.Group6:
                    return QualifierOfInterrogation.GROUP_6;
                case InterrogationQualifier.Group7:
                    return QualifierOfInterrogation.GROUP_7;
                case InterrogationQualifier.Group8:
                    return QualifierOfInterrogation.GROUP_8;
                case InterrogationQualifier.Group9:
                    return QualifierOfInterrogation.GROUP_9;
                case InterrogationQualifier.Group10:
                    return QualifierOfInterrogation.GROUP_10;
                case InterrogationQualifier.Group11:
                    return QualifierOfInterrogation.GROUP_11;
                case InterrogationQualifier.Group12:
                    return QualifierOfInterrogation.GROUP_12;
                case InterrogationQualifier.Group13:
                    return QualifierOfInterrogation.GROUP_13;
                case InterrogationQualifier.Group14:
                    return QualifierOfInterrogation.GROUP_14;
                case InterrogationQualifier.Group15:
                    return QualifierOfInterrogation.GROUP_15;
                case InterrogationQualifier.Group16:
                    return QualifierOfInterrogation.GROUP_16;
                default:
                    return QualifierOfInterrogation.UNDEFINED;
            }
        }
    }


    /// <summary>
    /// Методы расширения для перечисления <see cref="InterrogationChannel"/>
    /// </summary>
    public static class InterrogationChannelExtensions
    {
        private const string ConfigurationChannel = @"Канал конфигурации";
        private const string Channel1 = @"Канал 1";
        private const string Channel2 = @"Канал 2";
        private const string Channel3 = @"Канал 3";
        private const string Channel4 = @"Канал 4";
        private const string Channel5 = @"Канал 5";
        private const string Channel6 = @"Канал 6";
        private const string Channel7 = @"Канал 7";
        private const string Channel8 = @"Канал 8";

        /// <summary>
        /// Получить имя канала опроса
        /// </summary>
        /// <param name="channel">Входной параметр типа <see cref="InterrogationChannel"/></param>
        /// <returns>Возвращает name</returns>
        public static string Name(this InterrogationChannel channel)
        {
            // Values outside the listed channels give an empty string, so log lines may show an
            // empty name.
            switch (channel)
            {
                case InterrogationChannel.ConfigurationChannel:
                    return ConfigurationChannel;
                case InterrogationChannel.Channel1:
                    return Channel1;
                case InterrogationChannel.Channel2:
                    return Channel2;
                case InterrogationChannel.Channel3:
                    return Channel3;
                case InterrogationChannel.Channel4:
                    return Channel4;
                case InterrogationChannel.Channel5:
                    return Channel5;
                case InterrogationChannel.Channel6:
                    return Channel6;
                case InterrogationChannel.Channel7:
                    return Channel7;
                case InterrogationChannel.Channel8:
                    return Channel8;
                default:
                    return string.Empty;
            }
        }
    }
}
