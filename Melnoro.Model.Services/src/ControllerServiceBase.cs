/*
 * Runs a staged, cancellable operation against one controller agent. It pushes file and
 * command-line commands through a shared command manager and can chain child services of the same
 * kind. The constructor picks the target object, either the main object or the hot-reserve
 * configuration, and Run builds the stop tokens. Each Run, Send and Read method records the
 * pending command so Stop can cancel it. Command and child events feed State and Progress, where
 * progress is completed stages plus the fraction reported by the running command or child. Stop
 * requests are checked through IsStopRequestedNotify, which ends the service as failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.FileTransfer;
using CommonServiceLocator;
using NLog;

using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;

using Grid;
using Grid.Commands;

namespace Melnoro.Model.Services
{
    public class ControllerServiceBase : ServiceBase
    {

        /// <summary>
        /// Target of every command this service creates. It is null when Agent is null, or when a
        /// reserve controller was asked for but none is available; Stop then skips StopFor.
        /// </summary>
        protected IObjectBase _agentObject;
        /// <summary>
        /// Hot reserve type given to the constructor. It is exposed as HotReserveType and passed to
        /// FileReader children so they address the same controller.
        /// </summary>
        protected KP_HotReserveType fz;
        public const string ExecuteBackgroundScriptCmdLine = "/TM/melnoro -runcmd";

        /// <summary>
        /// Resolves the address space and command manager from the locator once. When Agent is set,
        /// only MainController and Reserve are accepted and any other value throws
        /// ArgumentException. A null agent skips that check and leaves _agentObject null.
        /// </summary>
        public ControllerServiceBase(AgentController controllerAgent, IServiceLocator services, int stagesCount, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController, ProgressType progressType = ProgressType.SubService)
        {
            _controllerAgent = controllerAgent;
            _addressSpace = services.GetInstance<IAddressSpace>();
            _commandManager = services.GetInstance<ICommandManagerTimeout>();
            _services = services;
            _stagesCount = stagesCount;
            _progressType = progressType;
            fz = hotReserveType;
            if (Agent != null)
            {
                switch (hotReserveType)
                {
                    case KP_HotReserveType.MainController:
                        _agentObject = this.Agent.Object;
                        break;
                    case KP_HotReserveType.Reserve:
                        HotReserveConfig reserveConfig;
                        // When HotReserveAvailable returns false the reserve target becomes null;
                        // it does not fall back to the main object.
                        _agentObject = Agent.HotReserveAvailable(out reserveConfig) ? reserveConfig.ConfigObject : null;
                        break;
                    default:
                        throw new ArgumentException("hotReserveType");
                }
            }
        }

        /// <summary>
        /// Creates a fresh stop source on each run and links it with the external token.
        /// SetCancellation must therefore come before Run for a parent's token to take effect, and
        /// RunSubservice keeps that order.
        /// </summary>
        public override void Run()
        {
            base.Run();
            this._serviceStopTokenSource = new CancellationTokenSource();
            var serviceToken = _serviceStopTokenSource.Token;
            this._combinedServiceStopTokenSource = CancellationTokenSource.CreateLinkedTokenSource(serviceToken, _externalToken);
        }

        /// <summary>
        /// Tears down in order: stops all commands queued for the target object, cancels the
        /// tracked pending command, and cancels the service token, which also trips the linked
        /// source. It then stops the running child and finally sets the base stop flag.
        /// </summary>
        public override void Stop()
        {
            if (_agentObject != null)
            {
                _commandManager?.StopFor(_agentObject);
            }
            if (Command != null)
            {
                _commandManager.CancelCommand(Command);
                Command = null;
            }
            if (this._serviceStopTokenSource != null)
            {
                this._serviceStopTokenSource.Cancel();
            }
            _subService?.Stop();
            base.Stop();
        }


        public void SetCancellation(CancellationToken externalToken)
        {
            this._externalToken = externalToken;
        }

        /// <summary>
        /// Before Run both sources are null, so this returns false even if the external token is
        /// already cancelled.
        /// </summary>
        public bool IsCancelled()
        {
            //тут не нужно вылидировать _externalToken, так как _serviceStopTokenSource запускается
            //после _externalToken - т.к. обе блокировки объединяются в _combinedServiceStopTokenSource
            return _combinedServiceStopTokenSource != null && _combinedServiceStopTokenSource.IsCancellationRequested ||
                _serviceStopTokenSource != null && _serviceStopTokenSource.IsCancellationRequested;

        }

        /// <summary>
        /// Adds the base flag set by Stop, so a stop that came before Run is still detected.
        /// </summary>
        public bool IsStopRequested()
        {
            var isCancelled = IsCancelled();
            if (isCancelled)
            {
                return isCancelled;
            }
            return base.StopRequested;
        }
        /// <summary>
        /// Returns None before Run. After Run the combined source exists, so the returned token
        /// fires on either the external or the service stop.
        /// </summary>
        public CancellationToken GetCancellationToken()
        {
            if (this._serviceStopTokenSource == null && _combinedServiceStopTokenSource == null)
                return CancellationToken.None;

            if(_combinedServiceStopTokenSource != null)
                return _combinedServiceStopTokenSource.Token;

            return this._serviceStopTokenSource.Token;
        }

        public int StagesComplitedCnt
        {
            get { return _stagesCompleted; }
        }

        public int StagesCnt
        {
            get { return _stagesCount; }
        }

        public AgentController Agent
        {
            get { return _controllerAgent; }
        }

        /// <summary>
        /// The first argument tells GetConnectionString whether this service targets the reserve
        /// controller.
        /// </summary>
        public virtual string FullAgentName
        {
            get
            {
                return Agent.GetConnectionString(HotReserveType.IsReserveController(), true, true);
            }
        }

        /// <summary>
        /// Unlike RunCommand and the timeout variants, this attaches no StateChanged handler, so
        /// the command's own progress never moves Progress. Completion only clears the tracked
        /// Command and calls the optional handler.
        /// </summary>
        protected void RunCommandLine(string commandLine, KP_HotReserveType hotReserveType, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler = null)
        {
            LogManager.GetCurrentClassLogger().Trace($"commandLine: {commandLine}");
            var command = CommandFactory.CreateCommandLineCommand(
                _addressSpace,
                _agentObject,
                onCompleteHandler != null,
                false,
                commandLine);

            // Command is cleared before the caller's handler runs, so a handler that starts the
            // next command keeps that new command tracked instead of having it wiped.
            command.Completed +=
                (sender, e) =>
                {
                    Command = null;
                    if (onCompleteHandler != null)
                        onCompleteHandler(sender, e);
                };
            // Command is recorded before the push so Stop can cancel it. The manager's hot reserve
            // type is set immediately before each push.
            Command = command;
            _commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// useCommandStates picks the state handler. OnCommandProgressChanged2 copies every command
        /// state into State, while OnCommandProgressChanged skips the state text for None, Failed
        /// and Timeout results. Progress follows the command in both cases.
        /// </summary>
        protected void RunCommand(IObjectCommand command, KP_HotReserveType hotReserveType, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler = null, bool useCommandStates = false)
        {
            if (useCommandStates)
            {
                command.StateChanged += OnCommandProgressChanged2;
            }
            else
            {
                command.StateChanged += OnCommandProgressChanged;
            }

            command.Completed +=
                (sender, e) =>
                {
                    Command = null;
                    if (onCompleteHandler != null)
                    {
                        onCompleteHandler(sender, e);
                    }

                };
            Command = command;
            _commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// Builds the same command as RunCommandLine but routes it through RunCommandWithExTimeout,
        /// so it also gets a state handler and is pushed with waitExTimeoutMs.
        /// </summary>
        protected void RunCommandLineWithExTimeout(string commandLine, KP_HotReserveType hotReserveType, long waitExTimeoutMs, 
            Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler = null,
            bool useCommandStates = false)
        {
            LogManager.GetCurrentClassLogger().Trace($"commandLine[{waitExTimeoutMs} мс]: {commandLine}");
            var command = CommandFactory.CreateCommandLineCommand(
                _addressSpace,
                _agentObject,
                onCompleteHandler != null,
                false,
                commandLine);
            RunCommandWithExTimeout(command, hotReserveType, waitExTimeoutMs, onCompleteHandler, useCommandStates);
        }

        /// <summary>
        /// Wired exactly like RunCommand, except that the push goes through PushCommandWithTimeout
        /// with the caller's timeout in milliseconds.
        /// </summary>
        protected void RunCommandWithExTimeout(IObjectCommand command, KP_HotReserveType hotReserveType,
            long waitExTimeoutMs, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler = null,
            bool useCommandStates = false)
        {
            if (useCommandStates)
            {
                command.StateChanged += OnCommandProgressChanged2;
            }
            else
            {
                command.StateChanged += OnCommandProgressChanged;
            }

            command.Completed +=
                (sender, e) =>
                {
                    Command = null;
                    if (onCompleteHandler != null)
                    {
                        onCompleteHandler(sender, e);
                    }

                };
            Command = command;
            _commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommandWithTimeout(command, waitExTimeoutMs);
        }

        /// <summary>
        /// The handler is required because it is the only way the caller learns the send result.
        /// State updates use the filtering handler.
        /// </summary>
        protected void SendFile(string destinationPath, byte[] content, KP_HotReserveType hotReserveType, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler)
        {
            if (onCompleteHandler == null)
            {
                throw new ArgumentNullException("onCompleteHandler");
            }
            IObjectCommand command = CommandFactory.CreateSendFileCommand(
                _addressSpace,
                _agentObject,
                destinationPath,
                content);
            command.Completed +=
                (sender, e) =>
                {
                    Command = null;
                    onCompleteHandler(sender, e);
                };

            command.StateChanged += OnCommandProgressChanged;
            Command = command;
            _commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommand(command);
        }

        private void OnFailReadFiles(object sender, EventArgs args)
        {
            FileReader subService = (FileReader)sender;
            if (IsStopRequested())
                NotifyComplete(false);
            else
                HandleErrorWithConnection(subService.ErrorMessage);
            this.Disconnect();
        }


        /// <summary>
        /// Список файлов для чтения.
        /// </summary>
        /// <param name="handler">Action при окончании</param>
        protected void ReadFiles(IEnumerable<string> readingList, Action<ControllerServiceBase> handler)
        {
            // When a stop is pending this returns without calling handler, and Completed is raised
            // as failed instead. Otherwise it advances one stage and runs a FileReader child.
            // Through the two-argument RunSubservice, a failed read ends this service via
            // NotifyFail and handler is not called.
            if (IsStopRequestedNotify())
                return;
            NextStage();
            var service = new FileReader(this.Agent, this.Services, readingList, fz);
            RunSubservice(service, (sender, e) => handler(((ControllerServiceBase)sender)));
        }

        protected void ReadFile(string sourcePath, KP_HotReserveType hotReserveType, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler)
        {
            // The handler is checked before the stop test, so a null handler throws even while
            // stopping. A pending stop returns without pushing anything or calling the handler.
            if (onCompleteHandler == null)
            {
                throw new ArgumentNullException("onCompleteHandler");
            }
            if (IsStopRequestedNotify())
                return;
            LogManager.GetCurrentClassLogger().Trace(sourcePath);
            IObjectCommand command = CommandFactory.CreateRecieveFileCommand(
                _addressSpace,
                _agentObject,
                sourcePath);
            command.Completed +=
                (sender, e) =>
                {
                    Command = null;
                    onCompleteHandler(sender, e);
                };
            command.StateChanged += OnCommandProgressChanged;
            Command = command;
            _commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommand(command);
        }

        protected void RunSubservice(ControllerServiceBase subService, Action<object, EventArgs> onCompleteHandler,
            Action<object, EventArgs> onFailHandler)
        {
            // Passes this service's current token to the child before its Run, copies non-blank
            // child states and recomputes progress. On completion it clears _subService and
            // dispatches on the child's Succeded. This overload does not stop the child when a
            // stop is requested.
            if (onCompleteHandler == null)
            {
                throw new ArgumentNullException("onCompleteHandler");
            }
            if (onFailHandler == null)
            {
                throw new ArgumentNullException("onFailHandler");
            }

            subService.SetCancellation(GetCancellationToken());

            subService.StateChanged += (sender, e) =>
                                   {
                                       ControllerServiceBase service = (ControllerServiceBase)sender;
                                       if (!String.IsNullOrWhiteSpace(service.State))
                                           this.State = service.State;
                                       Progress = CalcProgress(null, service);
                                   };
            subService.Completed +=
                (sender, e) =>
                {
                    _subService = null;

                    ControllerServiceBase service = (ControllerServiceBase)sender;
                    if (!service.Succeded)
                    {
                        onFailHandler(sender, e);
                        return;
                    }
                    onCompleteHandler(sender, e);
                };
            _subService = subService;
            subService.Run();
        }
        //Чтобы отработал коллбэк с ошибкой, надо передать useCompleteEventOnFail = true
        protected void RunSubservice(ControllerServiceBase subService, Action<object, EventArgs> onCompleteHandler, bool useCompleteEventOnFail = false)
        {
            // This overload handles child failure itself unless useCompleteEventOnFail is true,
            // and it stops the child once a stop request is seen.
            if (onCompleteHandler == null)
            {
                throw new ArgumentNullException("onCompleteHandler");
            }


            subService.SetCancellation(GetCancellationToken());

            subService.StateChanged += (sender, e) =>
            {
                ControllerServiceBase service = (ControllerServiceBase)sender;
                if (!String.IsNullOrWhiteSpace(service.State))
                    this.State = service.State;
                Progress = CalcProgress(null, service);
                // Each child state change rechecks for a stop. When one is pending, this service
                // reports failed completion and stops the child.
                if (IsStopRequestedNotify())
                {
                    _subService?.Stop();
                }
            };

            subService.Completed +=
                (sender, e) =>
                {
                    _subService = null;
                    ControllerServiceBase service = (ControllerServiceBase)sender;
                    // Case by case: a failed child with no stop and the flag false leads to
                    // NotifyFail with the child's ErrorMessage, and the handler is skipped. A
                    // failed child with the flag true runs the handler. With a stop pending,
                    // IsStopRequestedNotify has already reported this service as failed, yet the
                    // handler still runs.
                    if (!IsStopRequestedNotify() && !service.Succeded && !useCompleteEventOnFail)
                    {
                        NotifyFail(service.ErrorMessage);
                        return;
                    }
                    onCompleteHandler(sender, e);
                };
            _subService = subService;
            subService.Run();
        }

        protected void NextStage()
        {
            // Caps the counter at _stagesCount, so extra calls leave progress at 1.
            if (_stagesCompleted < _stagesCount)
                _stagesCompleted++;
            Progress = CalcProgress(null, null);
        }

        protected void UpdateStage(int stagesCompleted)
        {
            // A value above _stagesCount is ignored and the previous count is kept. Progress is
            // recomputed either way, but Progress accepts only increases.
            if (stagesCompleted <= _stagesCount)
                _stagesCompleted = stagesCompleted;
            Progress = CalcProgress(null, null);
        }

        /// <summary>
        /// Each call that finds a stop pending raises Completed with Succeded false. Callers use
        /// the true result to return at once.
        /// </summary>
        protected virtual bool IsStopRequestedNotify()
        {
            if (this.IsStopRequested())
            {
                NotifyComplete(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Connection hooks for derived services. By default no connection is made, Disconnect does
        /// nothing and messages pass through unchanged.
        /// </summary>
        protected virtual bool TryConnect(bool generalStatusSurveyRequired = false, bool silent = false)
        {
            return false;
        }

        protected virtual void Disconnect()
        {
        }

        protected virtual string GetErrorMessageFromConnection(string message)
        {
            return message;
        }

        /// <summary>
        /// A subclass can rewrite the message through GetErrorMessageFromConnection. With
        /// notifyOnFail false the message is computed but nothing is reported.
        /// </summary>
        protected virtual void HandleErrorWithConnection(string message, bool notifyOnFail = true)
        {
            var errMsg = GetErrorMessageFromConnection(message);
            if (notifyOnFail)
                NotifyFail(errMsg);
        }

        protected IAddressSpace AddressSpace
        {
            get { return _addressSpace; }
        }

        protected IServiceLocator Services
        {
            get { return _services; }
        }

        protected ICommandManagerTimeout CommandManager
        {
            get { return _commandManager; }
        }

        public KP_HotReserveType HotReserveType
        {
            get { return fz; }
        }

        protected KitNumber Kit => HotReserveType.ToKitNumber();

        private void OnCommandProgressChanged(object sender, ObjectCommandStateChangedEventArgs e)
        {
            // Ignores events once a stop is pending. For None, Failed and Timeout results State is
            // left unchanged, and Failed or Timeout triggers a second stop check. Other results
            // copy the command's state text, and progress is recomputed in every non-stopped case.
            if (IsStopRequestedNotify())
            {
                return;
            }
            var commandResult = e.Command.Result;
            if ((commandResult == CommandResult.None) ||
                (commandResult == CommandResult.Failed) ||
                (commandResult == CommandResult.Timeout))
            {
                if (e.Command.Result != CommandResult.None)
                {
                    IsStopRequestedNotify();
                }
            }
            else
            {
                State = e.Command.State;
            }

            Progress = CalcProgress(e.Command, null);
        }

        private void OnCommandProgressChanged2(object sender, ObjectCommandStateChangedEventArgs e)
        {
            if (IsStopRequestedNotify())
            {
                return;
            }
            State = e.Command.State;
            Progress = CalcProgress(e.Command, null);
        }

        private double CalcProgress(IObjectCommand command, ControllerServiceBase service)
        {
            // Once all stages are done the result is 1, which also covers a _stagesCount of 0
            // before any division. Example with 4 stages and 1 done: a command at 0.5 gives 0.25 +
            // 0.5/4 = 0.375, and a SubService child at 0.5 gives the same. A Step child reporting
            // 3 stages gives 0.75. The result is rounded to four decimals, so 1/3 becomes 0.3333.
            if (_stagesCompleted >= _stagesCount)
                return 1;
            double progress = (double)_stagesCompleted / _stagesCount;
            if (service != null)
            {
                if (_progressType == ProgressType.Step)
                {
                    // Step mode writes the child's stage count into this service's own counter, so
                    // later NextStage calls continue from that value.
                    _stagesCompleted = service.StagesComplitedCnt;
                    progress = (double)_stagesCompleted / _stagesCount;
                }
                else
                {
                    progress += service.Progress / _stagesCount;
                }
            }
            else if (command != null)
            {
                progress += command.Progress / _stagesCount;
            }
            progress = Math.Round(progress, 4);
            return progress;
        }
        /// <summary>
        /// Both sources are recreated by Run. _externalToken is stored by SetCancellation and takes
        /// effect only when Run links it.
        /// </summary>
        protected CancellationTokenSource _serviceStopTokenSource;
        protected CancellationTokenSource _combinedServiceStopTokenSource;
        protected CancellationToken _externalToken;
        private readonly AgentController _controllerAgent;

        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManagerTimeout _commandManager;
        private int _stagesCompleted; // pассматриваемый прогресс
        private readonly int _stagesCount; // всего этапов
        private readonly ProgressType _progressType;
        private readonly IServiceLocator _services;
        /// <summary>
        /// The child currently running. It is set before the child's Run, cleared when the child
        /// completes, and stopped by Stop.
        /// </summary>
        private ControllerServiceBase _subService;
        /// <summary>
        /// Last pushed command, cleared by its completion wrapper. Stop cancels it if it is still
        /// set.
        /// </summary>
        private IObjectCommand Command { get; set; }
    }

}
