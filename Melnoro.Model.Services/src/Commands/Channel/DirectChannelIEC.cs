using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.IEC60870;
using ICommand = Melnoro.IKPBasis.ICommand;

namespace Melnoro.Model.Services.Commands.Channel
{
    /// <summary>
    /// Channel to a Linux controller over IEC 60870-5-104 (IECConnectionService over Iec10X): files
    /// go by their number from filesrv.ini (one with no number by name), command lines through the device's command file, and
    /// parameters and TU by their address. One connection is kept per channel and each operation
    /// runs on a worker task, reporting through the operation's StateChanged.
    /// </summary>
    class DirectChannelIEC : IChannel
    {
        private readonly object _guard;
        private readonly AgentControllerIEC _agent;
        private bool _secondChannel;
        private bool _connectedSecond;
        private Iec10X _connection;
        private CancellationTokenSource _cancellation;

        public DirectChannelIEC(AgentControllerIEC agent, bool secondChannel)
        {
            _guard = new object();
            _agent = agent;
            _secondChannel = secondChannel;
            _cancellation = new CancellationTokenSource();
        }

        public virtual Controller Controller => _agent.Physical;

        public IOperation BeginSendFile(string fileName, byte[] data, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, hotReserveType, (connection, operation) =>
            {
                var number = NOF_Converter.ToNOF(fileName);
                // a file with no number goes by name, into its folder made first, as an FTP put makes it
                if (number == 0)
                    return IECConnectionService.WriteFileByName(connection, fileName, data, true, out var error) || Fail(operation, error);
                var size = data?.Length ?? 0;
                return connection.WriteFile(number, data ?? new byte[0],
                    (num, sended) => { if (size > 0) operation.Progress = (double)sended / size; });
            });
        }

        public IOperation BeginRecieveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, hotReserveType, (connection, operation) =>
            {
                var number = NOF_Converter.ToNOF(fileName);
                byte[] data = null;
                string error = null;
                if (number != 0 ? !connection.ReadFile(number, ref data) : !IECConnectionService.ReadFileByName(connection, fileName, out data, out error))
                    return Fail(operation, error);
                operation.ResultData = data;
                return true;
            });
        }

        public IOperation BeginRemoveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, hotReserveType, (connection, operation) =>
                connection.ExecuteSystemCommand("rm -f " + FileSrv.GetDstFilePath(fileName)) != null);
        }

        public IOperation BeginExecuteCmd(string commandLine, bool getOutput, bool failIsFine, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, hotReserveType, (connection, operation) =>
            {
                var answer = connection.ExecuteSystemCommand(commandLine);
                // The answer text is returned only when the caller asked for output; a command
                // that may fail is reported as a success all the same.
                if (getOutput)
                    operation.ResultData = answer;
                return answer != null || failIsFine;
            });
        }

        public IOperation BeginExecuteCmdWithExTimeout(string commandLine, bool getOutput, bool failIsFine, long exTimeoutMs,
            EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return BeginExecuteCmd(commandLine, getOutput, failIsFine, handler, hotReserveType);
        }

        public virtual IOperation BeginWriteParameter(uint parameterAddress, object value, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, hotReserveType, (connection, operation) =>
            {
                var parameter = ToParamVariant(value);
                if (parameter == null)
                    return Fail(operation, string.Format("Значение параметра {0} не задано", parameterAddress));
                return connection.WriteParam((int)parameterAddress, parameter);
            });
        }

        public virtual IOperation BeginReadParameter(uint parameterAddress, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, hotReserveType, (connection, operation) =>
            {
                var value = new lib60870.ParamVariant();
                if (!connection.ReadParam((int)parameterAddress, ref value))
                    return false;
                // The value read is handed on as a plain value (not the ParamVariant), so the
                // executor can serialize it into the command.
                operation.ResultData = value.Value;
                return true;
            });
        }

        public virtual IOperation BeginReadParameter(string parameterPath, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            // Parameters of a Linux controller are addressed by IOA only.
            return Start(operationStateHandler, hotReserveType, (connection, operation) =>
                Fail(operation, string.Format("Параметр '{0}' не имеет адреса МЭК 60870", parameterPath)));
        }

        public IOperation BeginSendTuCommand(uint addressTU, int state, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, hotReserveType, (connection, operation) =>
                IECConnectionService.SendTUCommand(connection, (int)addressTU, state));
        }

        public void Cancel(IOperation operation)
        {
            if (!(operation is Operation op))
                return;
            op.State = ICommand.OperationState.Cancelling;
            // The running exchange is interrupted through the connection's token at once (Execute holds
            // _guard for the whole operation); Execute then drops the connection, which the next operation
            // opens again.
            _cancellation.Cancel();
        }

        public void Close()
        {
            lock (_guard)
            {
                _connection?.Disconnect();
                _connection = null;
            }
        }

        protected IOperation Start(EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType,
            Func<Iec10X, Operation, bool> work)
        {
            var secondChannel = hotReserveType == KP_HotReserveType.Reserve;
            var operation = new Operation();
            operation.StateChanged += handler;
            Task.Factory.StartNew(() => Execute(operation, secondChannel, work));
            return operation;
        }

        private void Execute(Operation operation, bool secondChannel, Func<Iec10X, Operation, bool> work)
        {
            // The end state is set once _guard is left: its handlers complete the command, which takes the command
            // manager's lock, under which the manager's Dispose (and StopFor) closes this channel, taking _guard.
            ICommand.OperationState? end = null;
            try
            {
                lock (_guard)
                {
                    // each operation's exchange runs under a token of its own, the one Cancel cancels
                    _cancellation = new CancellationTokenSource();
                    if (operation.State == ICommand.OperationState.Cancelling)
                        return;
                    operation.State = ICommand.OperationState.InWork;
                    // the kit is the one this operation was started for, taken under the lock with the connection
                    _secondChannel = secondChannel;
                    var connection = Connection(out var failCause);
                    if (connection == null)
                    {
                        Fail(operation, failCause);
                        end = ICommand.OperationState.Error;
                        return;
                    }

                    var success = work(connection, operation);
                    if (operation.State == ICommand.OperationState.Cancelling)
                    {
                        _connection?.Disconnect();
                        _connection = null;
                        return;
                    }
                    if (!success && string.IsNullOrEmpty(operation.StateMessage))
                        operation.StateMessage = connection.ErrorMessage();
                    end = success ? ICommand.OperationState.Completed : ICommand.OperationState.Error;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                operation.StateMessage = ex.Message;
                end = ICommand.OperationState.Error;
            }
            finally
            {
                if (end != null)
                    operation.State = end.Value;
            }
        }

        private Iec10X Connection(out string failCause)
        {
            failCause = string.Empty;
            // The open connection is reused only when it is to the kit asked for; one to the other kit is closed.
            if (_connection != null && _connectedSecond == _secondChannel && _connection.IsSafetyConnected())
            {
                _connection.SetCancellation(_cancellation.Token);
                return _connection;
            }
            _connection?.Disconnect();

            _connectedSecond = _secondChannel;
            var hotReserveType = _secondChannel ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            _connection = Connect(hotReserveType, out failCause);
            if (_connection == null)
                return null;
            _connection.SetCancellation(_cancellation.Token);
            _connection.SetSafetyConnection(true);
            if (_connection.IsConnected())
                return _connection;

            if (string.IsNullOrWhiteSpace(failCause))
                failCause = _connection.ErrorMessage();
            _connection.Disconnect();
            _connection = null;
            return null;
        }

        /// <summary>
        /// Opens the IEC 104 connection to the kit asked for.
        /// </summary>
        protected virtual Iec10X Connect(KP_HotReserveType hotReserveType, out string failCause)
        {
            return IECConnectionService.ConnectTo(_agent, hotReserveType, out failCause);
        }

        protected static bool Fail(Operation operation, string message)
        {
            operation.StateMessage = message;
            return false;
        }

        /// <summary>
        /// The write command carries the value as it was deserialized: a ParamVariant goes as it is,
        /// a plain value is put into one of the type it has.
        /// </summary>
        protected static lib60870.ParamVariant ToParamVariant(object value)
        {
            if (value is lib60870.ParamVariant parameter)
                return parameter;
            var result = new lib60870.ParamVariant();
            switch (value)
            {
                case bool v: result.SetValue(v); break;
                case byte v: result.SetValue(v); break;
                case short v: result.SetValue(v); break;
                case ushort v: result.SetValue(v); break;
                case int v: result.SetValue(v); break;
                case uint v: result.SetValue(v); break;
                case float v: result.SetValue(v); break;
                case double v: result.SetValue(v); break;
                case string v: result.SetValue(v); break;
                case byte[] v: result.SetValue(v); break;
                default: return null;
            }
            return result;
        }
    }
}
