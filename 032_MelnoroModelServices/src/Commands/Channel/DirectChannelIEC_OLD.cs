using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.IEC60870;
using ICommand = Melnoro.IKPBasis.ICommand;

namespace Melnoro.Model.Services.Commands.Channel
{
    /// <summary>
    /// Channel to a controller of the old IEC agent (<see cref="AgentControllerIEC_OLD"/>) over
    /// IEC 60870-5-104 (Iec10X). The old agent knows only its host and IEC address, so the
    /// connection always goes to that one device on the standard IEC 104 port, whatever kit is
    /// asked for. Files go by their number from filesrv.ini, command lines through the device's
    /// command file, parameters and TU by their address; a parameter given by path is looked up by
    /// name in the plugins dictionary, whose property ID is the parameter's address.
    /// </summary>
    class DirectChannelIEC_OLD : IChannel
    {
        private readonly object _guard;
        private readonly AgentControllerIEC_OLD _agent;
        private readonly OPCBase.IDictionary _pluginsDictionary;
        private Iec10X _connection;
        private CancellationTokenSource _cancellation;

        public DirectChannelIEC_OLD(AgentControllerIEC_OLD agent, OPCBase.IDictionary pluginsDictionary)
        {
            _guard = new object();
            _agent = agent;
            _pluginsDictionary = pluginsDictionary;
            _cancellation = new CancellationTokenSource();
        }

        public Controller Controller => _agent.Physical;

        public IOperation BeginSendFile(string fileName, byte[] data, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, (connection, operation) =>
            {
                var number = NOF_Converter.ToNOF(fileName);
                if (number == 0)
                    return Fail(operation, string.Format("Неизвестен номер файла '{0}'", fileName));
                var size = data?.Length ?? 0;
                return connection.WriteFile(number, data ?? new byte[0],
                    (num, sended) => { if (size > 0) operation.Progress = (double)sended / size; });
            });
        }

        public IOperation BeginRecieveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, (connection, operation) =>
            {
                var number = NOF_Converter.ToNOF(fileName);
                if (number == 0)
                    return Fail(operation, string.Format("Неизвестен номер файла '{0}'", fileName));
                byte[] data = null;
                if (!connection.ReadFile(number, ref data))
                    return false;
                operation.ResultData = data;
                return true;
            });
        }

        public IOperation BeginRemoveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, (connection, operation) =>
                connection.ExecuteSystemCommand("rm -f " + FileSrv.GetDstFilePath(fileName)) != null);
        }

        public IOperation BeginExecuteCmd(string commandLine, bool getOutput, bool failIsFine, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return Start(handler, (connection, operation) =>
            {
                var answer = connection.ExecuteSystemCommand(commandLine);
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

        public IOperation BeginWriteParameter(uint parameterAddress, object value, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, (connection, operation) =>
            {
                var parameter = ToParamVariant(value);
                if (parameter == null)
                    return Fail(operation, string.Format("Значение параметра {0} не задано", NameOf(parameterAddress)));
                return connection.WriteParam((int)parameterAddress, parameter);
            });
        }

        public IOperation BeginReadParameter(uint parameterAddress, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, (connection, operation) => ReadParameter(connection, operation, parameterAddress));
        }

        public IOperation BeginReadParameter(string parameterPath, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, (connection, operation) =>
            {
                var definition = _pluginsDictionary?.PropertiesDefinition.Values.FirstOrDefault(d => d.Name == parameterPath);
                if (definition == null)
                    return Fail(operation, string.Format("Параметр '{0}' не имеет адреса МЭК 60870", parameterPath));
                return ReadParameter(connection, operation, (uint)definition.ID);
            });
        }

        public IOperation BeginSendTuCommand(uint addressTU, int state, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, (connection, operation) =>
                IECConnectionService.SendTUCommand(connection, (int)addressTU, state));
        }

        public void Cancel(IOperation operation)
        {
            if (!(operation is Operation op))
                return;
            op.State = ICommand.OperationState.Cancelled;
            lock (_guard)
            {
                _cancellation.Cancel();
                _cancellation = new CancellationTokenSource();
                _connection?.Disconnect();
                _connection = null;
            }
        }

        public void Close()
        {
            lock (_guard)
            {
                _connection?.Disconnect();
                _connection = null;
            }
        }

        /// <summary>
        /// The value read is handed on as a plain value (not the ParamVariant), so the executor can
        /// serialize it into the command.
        /// </summary>
        private bool ReadParameter(Iec10X connection, Operation operation, uint parameterAddress)
        {
            var value = new lib60870.ParamVariant();
            if (!connection.ReadParam((int)parameterAddress, ref value))
                return Fail(operation, string.Format("Не удалось прочитать параметр {0}: {1}", NameOf(parameterAddress), connection.ErrorMessage()));
            operation.ResultData = value.Value;
            return true;
        }

        /// <summary>
        /// Name of the parameter from the plugins dictionary, else its address.
        /// </summary>
        private string NameOf(uint parameterAddress)
        {
            if (_pluginsDictionary != null && _pluginsDictionary.PropertiesDefinition.TryGetValue((int)parameterAddress, out var definition))
                return string.Format("'{0}' ({1})", definition.Name, parameterAddress);
            return parameterAddress.ToString();
        }

        /// <summary>
        /// The write command carries the value as it was deserialized: a ParamVariant goes as it is,
        /// a plain value is put into one of the type it has.
        /// </summary>
        private static lib60870.ParamVariant ToParamVariant(object value)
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

        private IOperation Start(EventHandler<OperationStateChangedArgs> handler, Func<Iec10X, Operation, bool> work)
        {
            var operation = new Operation();
            operation.StateChanged += handler;
            Task.Factory.StartNew(() => Execute(operation, work));
            return operation;
        }

        private void Execute(Operation operation, Func<Iec10X, Operation, bool> work)
        {
            try
            {
                lock (_guard)
                {
                    if (operation.State == ICommand.OperationState.Cancelled)
                        return;
                    operation.State = ICommand.OperationState.Started;
                    var connection = Connection(out var failCause);
                    if (connection == null)
                    {
                        Fail(operation, failCause);
                        operation.State = ICommand.OperationState.Failed;
                        return;
                    }

                    var success = work(connection, operation);
                    if (operation.State == ICommand.OperationState.Cancelled)
                        return;
                    if (!success && string.IsNullOrEmpty(operation.StateMessage))
                        operation.StateMessage = connection.ErrorMessage();
                    operation.State = success ? ICommand.OperationState.Success : ICommand.OperationState.Failed;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                operation.StateMessage = ex.Message;
                operation.State = ICommand.OperationState.Failed;
            }
        }

        private Iec10X Connection(out string failCause)
        {
            failCause = string.Empty;
            if (_connection != null && _connection.IsSafetyConnected())
                return _connection;

            var host = _agent.Host?.GetTypedValue(string.Empty);
            var address = _agent.AddressIEC?.GetTypedValue(0) ?? 0;
            _connection = IECConnectionService.ConnectToIEC104(address, host, (int)TCPPortType.IEC104, out failCause);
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

        private static bool Fail(Operation operation, string message)
        {
            operation.StateMessage = message;
            return false;
        }
    }
}
