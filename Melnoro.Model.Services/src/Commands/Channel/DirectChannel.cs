/*
 * Carries file transfers and command lines to one controller over FTP and Telnet, picking the main
 * or reserve unit per request. Each Begin method builds an OperationContext, registers it in
 * _operations under its Id, gets a cached connection for the requested unit and starts the request
 * with a callback. The callbacks find the context by Id, update the returned Operation, retry
 * failures until RetryCount passes MaxRetryCount, and remove the context when it ends. One FTP and
 * one Telnet connection are cached and replaced when unit, user or password no longer match.
 */
using System;
using System.Net.Sockets;
using NLog;
using Melnoro.Channel;
using Melnoro.Channel.Direct;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;
using Thread.Utils;
using static Melnoro.CfgFiles.Common.Extensions;

namespace Melnoro.Model.Services.Commands.Channel
{
    /// <summary>
    /// Per-instance state is the registry of pending operations plus at most one FTP and one Telnet
    /// connection, each bound to whichever unit was last requested.
    /// </summary>
    class DirectChannel : IChannel
    {
        /// <summary>
        /// Used for a Telnet retry only when the failed command carried no answer wait time of its
        /// own.
        /// </summary>
        private const long DefaultWaitAnswerTimeoutMs = 180000;
        /// <summary>
        /// Failures are counted in the context's RetryCount and the operation ends once the count
        /// exceeds this value. From 0, failures make it 1 and 2, which are retried, and 3, which
        /// ends it, so there are two retries. Preset to 1, the count reaches 2 and is retried, then
        /// 3 and ends, so there is one retry.
        /// </summary>
        private const int MaxRetryCount = 2;

        /// <summary>
        /// Guards _operations, the cached _ftp and _telnet fields and _secondChannel, the unit they
        /// are picked for; callbacks arrive from the connection side, so every access to these goes
        /// through this lock.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// Pending operations keyed by OperationContext.Id. An entry lives from StartOperation
        /// until a final Done or failure, and callbacks for ids not present here are logged and
        /// ignored.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, OperationContext> _operations;

        private readonly AgentController _controllerAgent;

        private IFtp _ftp;
        private ITelnet _telnet;
        /// <summary>
        /// Unit the cached connections were last selected for. FtpConnection and TelnetConnection
        /// overwrite it on every call, and the Same... and Create... helpers read it to choose the
        /// host and password.
        /// </summary>
        private bool _secondChannel;

        public DirectChannel(AgentController controllerAgent, bool secondChannel)
        {
            _guard = new object();
            _operations = new System.Collections.Generic.Dictionary<int, OperationContext>();
            _controllerAgent = controllerAgent;
            _secondChannel = secondChannel;
        }

        public IOperation BeginRecieveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            // The unit (main or reserve) is kept with the operation and handed to the connection,
            // which selects it under the lock, so the host and password of this operation and of its
            // retries follow its own request, not another caller's.
            var ctx = new OperationContext { Operation = new Operation(), SecondChannel = hotReserveType == KP_HotReserveType.Reserve };
            // Subscribed before anything else, so the handler also sees an immediate Error from a
            // failed connect.
            ctx.Operation.StateChanged += handler;

            // Registered before the connection is requested, so a callback that arrives at once
            // still finds the context by Id.
            StartOperation(ctx);

            var dstFileName = FileSrv.GetDstFilePath(fileName);
            IFtp ftp;
            try
            {
                ftp = FtpConnection(ctx.SecondChannel);
                // A null connection is turned into a socket error so that it takes the same
                // failure path as a refused connection: state Failed, context removed, operation
                // still returned. A connection whose server does not answer in time (the FTP
                // client's TimeoutException) takes it too.
                if (ftp == null)
                    throw new SocketException(10057);
            }
            catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
            {
                if (ctx?.Operation != null)
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                EndOperation(ctx);
                return ctx.Operation;
            }
            // The context Id travels with the request and comes back in the callback, where it is
            // used to find this context.
            ftp.BeginGetFile(ctx.Id, dstFileName, OnRecieveFileResult);

            return ctx.Operation;
        }

        /// <summary>
        /// Same order as BeginRecieveFile: register, get the connection, start. A connection
        /// failure returns an operation already in Error instead of throwing.
        /// </summary>
        public IOperation BeginRemoveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            var ctx = new OperationContext { Operation = new Operation(), SecondChannel = hotReserveType == KP_HotReserveType.Reserve };
            ctx.Operation.StateChanged += handler;

            StartOperation(ctx);
            IFtp ftp;
            var dstFileName = FileSrv.GetDstFilePath(fileName);
            try
            {
                ftp = FtpConnection(ctx.SecondChannel);
                if (ftp == null)
                    throw new SocketException(10057);
            }
            catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
            {
                if (ctx?.Operation != null)
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                EndOperation(ctx);
                return ctx.Operation;
            }
            ftp.BeginRemoveFile(ctx.Id, dstFileName, OnRemoveFileResult);

            return ctx.Operation;
        }

        public IOperation BeginSendFile(string fileName, byte[] data, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            var dstFileName = FileSrv.GetDstFilePath(fileName);
            // A null data array sends an empty file. The stream stays with the FTP request, so a
            // retry can rewind it and send it again.
            var content = data != null ? new System.IO.MemoryStream(data) : new System.IO.MemoryStream();
            var isExecutable = FileSrv.IsExecutable(System.IO.Path.GetFileName(fileName));

            var ctx = new OperationContext { Operation = new Operation(), SecondChannel = hotReserveType == KP_HotReserveType.Reserve };
            ctx.Operation.StateChanged += handler;
            // Under the update-software path, a non-executable file gets RetryCount preset to 1,
            // which leaves room for one retry instead of two. Executable files keep the normal
            // count.
            if (FileSrv.IsUpdateSoftwarePath(fileName))
            {
                if (!isExecutable)
                    ctx.RetryCount = 1; //Только 1 доп. попытка чтобы STD быстрее IOP перезагружался
            }
            StartOperation(ctx);

            IFtp ftp;
            try
            {
                ftp = FtpConnection(ctx.SecondChannel);
                if (ftp == null)
                    throw new SocketException(10057);
            }
            catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
            {
                if (ctx?.Operation != null)
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                EndOperation(ctx);
                return ctx.Operation;
            }
            ftp.BeginPutFile(ctx.Id, dstFileName, content, isExecutable, OnPutFileResult);

            return ctx.Operation;
        }

        /// <summary>
        /// Unlike the FTP methods, nothing here catches an error from getting or starting the
        /// Telnet connection, so such an error reaches the caller.
        /// </summary>
        public IOperation BeginExecuteCmd(string commandLine, bool getOutput, bool failIsFine, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            var ctx = new OperationContext { Operation = new Operation(), SecondChannel = hotReserveType == KP_HotReserveType.Reserve };
            ctx.Operation.StateChanged += handler;
            // In OnCommandLineResult, FailIsFine stops retries and ends a failed command as
            // Completed rather than Error.
            ctx.FailIsFine = failIsFine;

            StartOperation(ctx);
            // The TCP timeout from settings goes with each command, which is why Telnet reuse does
            // not compare it.
            TelnetConnection(ctx.SecondChannel).BeginCommandLine(ctx.Id, commandLine, getOutput,
                Settings().AppConfig_Protocol_TCP_Timeout_MS, OnCommandLineResult);

            return ctx.Operation;
        }

        /// <summary>
        /// Same as BeginExecuteCmd but also passes exTimeoutMs to BeginCommandLine. A retry passes
        /// the context's WaitExTimeMs instead, or 0 when that is null.
        /// </summary>
        public IOperation BeginExecuteCmdWithExTimeout(string commandLine, bool getOutput, bool failIsFine, long exTimeoutMs,
            EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            var ctx = new OperationContext { Operation = new Operation(), SecondChannel = hotReserveType == KP_HotReserveType.Reserve };
            ctx.Operation.StateChanged += handler;
            ctx.FailIsFine = failIsFine;

            StartOperation(ctx);
            TelnetConnection(ctx.SecondChannel).BeginCommandLine(ctx.Id, commandLine, getOutput,
                Settings().AppConfig_Protocol_TCP_Timeout_MS, exTimeoutMs, OnCommandLineResult);

            return ctx.Operation;
        }

        /// <summary>
        /// Parameter reads and writes and TU commands are not available on this channel, and these
        /// members throw NotSupportedException.
        /// </summary>
        public IOperation BeginWriteParameter(uint parameterAddress, object value, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            throw new NotSupportedException();
        }

        public IOperation BeginReadParameter(uint parameterAddress, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            throw new NotSupportedException();
        }

        public IOperation BeginSendTuCommand(uint addressTU, int state, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            throw new NotSupportedException();
        }

        public void Cancel(IOperation operation)
        {
            // Only operations created by this class can be cancelled; any other IOperation is
            // ignored.
            if (!(operation is Operation op))
                return;
            // Setting Cancelling raises StateChanged with Progress already 1. OnCommandLineResult
            // later sees this state, skips its retry and leaves the state unchanged.
            op.State = IKPBasis.ICommand.OperationState.Cancelling;
            // Only the Telnet connection is told to cancel; no FTP call is made here.
            _telnet?.Cancel();
        }

        /// <summary>
        /// Each connection is disposed in its own try, so an FTP failure still lets Telnet be
        /// disposed. Both fields are nulled, so the next Begin call builds new connections. Entries
        /// in _operations are left in place.
        /// </summary>
        public void Close()
        {
            lock (_guard)
            {
                try
                {
                    if (_ftp != null)
                    {
                        _ftp.Dispose();
                        _ftp = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }

                try
                {
                    if (_telnet != null)
                    {
                        _telnet.Dispose();
                        _telnet = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
            }
        }

        public Controller Controller => _controllerAgent.Physical;

        /// <summary>
        /// True only when a cached FTP connection already targets the unit in _secondChannel with
        /// the same user, password and TCP timeout. A timeout change in settings therefore forces a
        /// new connection.
        /// </summary>
        private bool SameFtpHostAndCredentials()
        {
            if (_ftp != null)
            {
                var host = _secondChannel ? _controllerAgent.HostMP2 : _controllerAgent.Host;
                var username = ControllerConsts.DefaultUsername(_controllerAgent);
                var password = _secondChannel ? _controllerAgent.PasswordReserve : _controllerAgent.Password;
                return _ftp.Host == host && _ftp.UserName == username && _ftp.Password == password && _ftp.TimeoutAnswer == Settings().AppConfig_Protocol_TCP_Timeout_MS;
            }
            return false;
        }

        /// <summary>
        /// Needs _telnet to be non-null, and TelnetConnection calls it only after that check. The
        /// timeout is not compared here.
        /// </summary>
        private bool SameTelnetHostAndCredentials()
        {
            var host = _secondChannel ? _controllerAgent.HostMP2 : _controllerAgent.Host;
            var username = ControllerConsts.DefaultUsername(_controllerAgent);
            var password = _secondChannel ? _controllerAgent.PasswordReserve : _controllerAgent.Password;
            return _telnet.Host == host && _telnet.UserName == username && _telnet.Password == password;
        }

        /// <summary>
        /// Creates the FTP connection on first use and otherwise reuses it unless
        /// SameFtpHostAndCredentials fails, in which case it disposes and replaces it. For example,
        /// a Main request after a Reserve one sets _secondChannel to false, the host no longer
        /// matches HostMP2, and a new connection to Host is made.
        /// </summary>
        private IFtp FtpConnection(bool secondChannel)
        {
            lock (_guard)
            {
                // Set first because the comparison and the creation below read the unit from this
                // field, all under the same lock.
                _secondChannel = secondChannel;
                if (_ftp == null)
                {
                    _ftp = CreateFtpConnection();
                    return _ftp;
                }

                if (SameFtpHostAndCredentials())
                    return _ftp;

                _ftp.Dispose();
                _ftp = CreateFtpConnection();
                return _ftp;
            }
        }

        private IFtp CreateFtpConnection()
        {
            // Reserve unit uses HostMP2 and PasswordReserve; the main unit uses Host and Password.
            // The user name is the same for both.
            var host = _secondChannel ? _controllerAgent.HostMP2 : _controllerAgent.Host;
            var userName = ControllerConsts.DefaultUsername(_controllerAgent);
            var password = _secondChannel ? _controllerAgent.PasswordReserve : _controllerAgent.Password;
            var timeout = Settings().AppConfig_Protocol_TCP_Timeout_MS;
            var ftp = new QueueFtp();
            ftp.SetUp(host, Settings().AppConfig_Protocol_FTP_PortNumber, userName, password, timeout);
            return ftp;
        }

        /// <summary>
        /// Same caching rule as FtpConnection, applied to the single Telnet connection.
        /// </summary>
        private ITelnet TelnetConnection(bool secondChannel)
        {
            lock (_guard)
            {
                _secondChannel = secondChannel;
                if (_telnet == null)
                {
                    _telnet = CreateTelnetConnection();
                    return _telnet;
                }

                if (SameTelnetHostAndCredentials())
                    return _telnet;

                _telnet.Dispose();
                _telnet = CreateTelnetConnection();
                return _telnet;
            }
        }

        private ITelnet CreateTelnetConnection()
        {
            var host = _secondChannel ? _controllerAgent.HostMP2 : _controllerAgent.Host;
            var username = ControllerConsts.DefaultUsername(_controllerAgent);
            var password = _secondChannel ? _controllerAgent.PasswordReserve : _controllerAgent.Password;
            return new FastTelnet(host, Settings().AppConfig_Protocol_Telnet_PortNumber, username, password, false, Settings().AppConfig_Protocol_TCP_Timeout_MS);
        }

        /// <summary>
        /// Only the lookup runs under the lock; the context and its Operation are then changed
        /// outside it.
        /// </summary>
        private void OnRecieveFileResult(GetFileCallbackArgs operation)
        {
            OperationContext ctx;
            lock (_guard)
            {
                if (!_operations.TryGetValue(operation.Context.Id, out ctx))
                {
                    LogManager.GetCurrentClassLogger().Error($"Получено уведомление о статусе неизвестной операции Ftp id={operation.Context.Id}");
                    return;
                }
            }

            switch (operation.State)
            {
                case OperationState.Failed:
                    ctx.RetryCount++;
                    // For FTP requests FailIsFine ends the first failure as Error with no retry;
                    // it is not turned into Completed the way command lines are.
                    if (ctx.FailIsFine || ctx.RetryCount > MaxRetryCount)
                    {
                        ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                        EndOperation(ctx);
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Error($"Повторяем чтение файла '{operation.Context.FileName}'");

                        IFtp ftp;
                        try
                        {
                            // The retry asks for a connection again using the context's own unit,
                            // so it may reuse or replace whatever connection is cached at that
                            // moment.
                            ftp = FtpConnection(ctx.SecondChannel);
                            if (ftp == null)
                                throw new SocketException(10057);
                        }
                        catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
                        {
                            if (ctx?.Operation != null)
                                ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                            EndOperation(ctx);
                            return;
                        }
                        ftp.BeginGetFile(ctx.Id, operation.Context.FileName, OnRecieveFileResult);
                    }
                    break;

                case OperationState.Done:
                    ctx.Operation.Progress = operation.Progress;
                    // The received content is stored before the state changes, so handlers
                    // reacting to Completed can read ResultData.
                    ctx.Operation.ResultData = operation.FileContent;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Completed;
                    EndOperation(ctx);
                    break;

                // Progress-only notification: the context stays registered and the operation
                // reports InWork.
                case OperationState.Work:
                    ctx.Operation.Progress = operation.Progress;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.InWork;
                    break;
            }
        }

        /// <summary>
        /// Same flow as OnRecieveFileResult, except that the retry calls
        /// FtpConnection(...).BeginRemoveFile directly and Done stores no result data.
        /// </summary>
        private void OnRemoveFileResult(RemoveFileCallbackArgs operation)
        {
            OperationContext ctx;
            lock (_guard)
            {
                if (!_operations.TryGetValue(operation.Context.Id, out ctx))
                {
                    LogManager.GetCurrentClassLogger().Error(
                        $"Получено уведомление о статусе неизвестной операции Ftp id={operation.Context.Id}");
                    return;
                }
            }

            switch (operation.State)
            {
                case OperationState.Failed:
                    ctx.RetryCount++;
                    if (ctx.FailIsFine || ctx.RetryCount > MaxRetryCount)
                    {
                        ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                        EndOperation(ctx);
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Error(
                            $"Повторяем удаление файла '{operation.Context.FileName}'");
                        FtpConnection(ctx.SecondChannel).BeginRemoveFile(ctx.Id, operation.Context.FileName, OnRemoveFileResult);
                    }
                    break;

                case OperationState.Done:
                    ctx.Operation.Progress = operation.Progress;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Completed;
                    EndOperation(ctx);
                    break;

                case OperationState.Work:
                    ctx.Operation.Progress = operation.Progress;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.InWork;
                    break;
            }
        }

        /// <summary>
        /// Same flow as OnRecieveFileResult, but a retry re-sends the stream and executable flag
        /// kept in the callback context.
        /// </summary>
        private void OnPutFileResult(PutFileCallbackArgs operation)
        {
            OperationContext ctx;
            lock (_guard)
            {
                if (!_operations.TryGetValue(operation.Context.Id, out ctx))
                {
                    LogManager.GetCurrentClassLogger().Error($"Получено уведомление о статусе неизвестной операции Ftp id={operation.Context.Id}");
                    return;
                }
            }

            switch (operation.State)
            {
                case OperationState.Failed:
                    ctx.RetryCount++;
                    if (ctx.FailIsFine || ctx.RetryCount > MaxRetryCount)
                    {
                        ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                        EndOperation(ctx);
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Error($"Повторяем запись файла '{operation.Context.FileName}'");
                        // Rewinds the stream read by the failed attempt, so the retry sends the
                        // file from its beginning.
                        operation.Context.FileContent.Seek(0, System.IO.SeekOrigin.Begin);

                        IFtp ftp;
                        try
                        {
                            ftp = FtpConnection(ctx.SecondChannel);
                            if (ftp == null)
                                throw new SocketException(10057);
                        }
                        catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
                        {
                            if (ctx?.Operation != null)
                                ctx.Operation.State = IKPBasis.ICommand.OperationState.Error;
                            EndOperation(ctx);
                            return;
                        }
                        ftp.BeginPutFile(ctx.Id, operation.Context.FileName, operation.Context.FileContent, operation.Context.IsExecutable, OnPutFileResult);
                    }
                    break;

                case OperationState.Done:
                    ctx.Operation.Progress = operation.Progress;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Completed;
                    EndOperation(ctx);
                    break;

                case OperationState.Work:
                    ctx.Operation.Progress = operation.Progress;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.InWork;
                    break;
            }
        }

        /// <summary>
        /// Unlike the FTP callbacks, a final failure here can end as Completed (FailIsFine) and
        /// also reports a lost connection.
        /// </summary>
        private void OnCommandLineResult(CommandLineCallbackArgs operation)
        {
            OperationContext ctx;
            lock (_guard)
            {
                if (!_operations.TryGetValue(operation.Context.Id, out ctx))
                {
                    LogManager.GetCurrentClassLogger().Error($"Получено уведомление о статусе неизвестной операции Telnet id={operation.Context.Id}");
                    return;
                }
            }

            switch (operation.State)
            {
                case OperationState.Failed:
                    ctx.RetryCount++;
                    //При нажатии кнопки "Cancel" - сокет и так уже не работает - а мы еще и ненужные errors не возвращаем
                    if (ctx.FailIsFine || ctx.RetryCount > MaxRetryCount || ctx.Operation.State == IKPBasis.ICommand.OperationState.Cancelling)
                    {
                        // A FailIsFine command is ended as Success even after an error; a cancelled one stays cancelled.
                        if (ctx.Operation.State != IKPBasis.ICommand.OperationState.Cancelling)
                            ctx.Operation.State = ctx.FailIsFine ? IKPBasis.ICommand.OperationState.Completed : IKPBasis.ICommand.OperationState.Error;
                        EndOperation(ctx.Id);
                        // Every final command-line failure, including FailIsFine and cancelled
                        // ones, reports the connection as lost whenever a physical controller is
                        // present.
                        var controller = Controller;
                        if (controller != null)
                            ExtensionsAgent.OnConnectionLost(controller.Agent);
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Error(operation.Error, $"Повторяем командную строку: '{operation.Context.CommandLine}'");
                        // The retry waits for its answer as long as the command did (the default only
                        // where the command gave no time).
                        TelnetConnection(ctx.SecondChannel).BeginCommandLine(ctx.Id, operation.Context.CommandLine, operation.Context.WaitAnswer,
                            operation.Context.WaitAnswerTimeMs ?? DefaultWaitAnswerTimeoutMs, operation.Context.WaitExTimeMs ?? 0, OnCommandLineResult);
                    }
                    break;

                case OperationState.Done:
                    ctx.Operation.Progress = operation.Progress;
                    // The answer is stored only when the command asked for output; otherwise
                    // ResultData keeps its previous value.
                    if (operation.Context.WaitAnswer)
                        ctx.Operation.ResultData = operation.Context.Answer;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.Completed;
                    EndOperation(ctx);
                    break;

                case OperationState.Work:
                    ctx.Operation.Progress = operation.Progress;
                    ctx.Operation.State = IKPBasis.ICommand.OperationState.InWork;
                    break;
            }
        }

        public IOperation BeginReadParameter(string parameterPath, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starting again with an Id already present replaces the earlier entry.
        /// </summary>
        private void StartOperation(OperationContext ctx)
        {
            if (ctx == null) return;
            lock (_guard)
            {
                _operations[ctx.Id] = ctx;
            }
        }

        private void EndOperation(OperationContext ctx)
        {
            if (ctx == null) return;
            EndOperation(ctx.Id);
        }

        /// <summary>
        /// Removing an unknown Id does nothing, so ending the same operation twice has no effect.
        /// </summary>
        private void EndOperation(int idOperation)
        {
            lock (_guard)
            {
                _operations.Remove(idOperation);
            }
        }
    }

    /// <summary>
    /// Event data passed with StateChanged; it carries the operation whose state or progress
    /// changed.
    /// </summary>
    public class OperationStateChangedArgs : System.EventArgs
    {
        public OperationStateChangedArgs(IOperation operation)
        {
            Operation = operation;
        }

        public IOperation Operation { get; private set; }
    }

    /// <summary>
    /// State seen by the caller for one channel request. It raises StateChanged on each real change
    /// of State or Progress.
    /// </summary>
    class Operation : IOperation, IOperationInternals
    {
        private IKPBasis.ICommand.OperationState _state;

        public event EventHandler<OperationStateChangedArgs> StateChanged;

        public IKPBasis.ICommand.OperationState State
        {
            get { return _state; }
            set
            {
                // Assigning the current value again is a no-op and raises no event.
                if (_state == value) return;
                _state = value;
                // Completed, Error and Cancelling set progress to 1 through the field, so the
                // change raises a single StateChanged, with Progress already 1.
                if (value == IKPBasis.ICommand.OperationState.Completed || value == IKPBasis.ICommand.OperationState.Error || value == IKPBasis.ICommand.OperationState.Cancelling)
                    _progress = 1;
                if (StateChanged != null)
                    new OperationStateChangedArgs(this).Raise(this, ref StateChanged);
            }
        }

        public string StateMessage { get; set; }

        private double _progress;
        public double Progress
        {
            get { return _progress; }
            set
            {
                // Values are compared exactly, so any different double raises StateChanged.
                if (_progress == value) return;
                _progress = value;
                if (StateChanged != null)
                    new OperationStateChangedArgs(this).Raise(this, ref StateChanged);
            }
        }

        /// <summary>
        /// Filled by the callbacks before Completed: the file content for a download, or the answer
        /// for a command that requested output.
        /// </summary>
        public object ResultData { get; set; }
    }
}
