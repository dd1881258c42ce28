using System;
using System.Linq;
using Melnoro.IecLibrary;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.IEC60870;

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
    class DirectChannelIEC_OLD : DirectChannelIEC
    {
        private readonly AgentControllerIEC_OLD _agent;
        private readonly OPCBase.IDictionary _pluginsDictionary;

        public DirectChannelIEC_OLD(AgentControllerIEC_OLD agent, OPCBase.IDictionary pluginsDictionary)
            : base(null, false)
        {
            _agent = agent;
            _pluginsDictionary = pluginsDictionary;
        }

        public override Controller Controller => _agent.Physical;

        public override IOperation BeginWriteParameter(uint parameterAddress, object value, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, hotReserveType, (connection, operation) =>
            {
                var parameter = ToParamVariant(value);
                if (parameter == null)
                    return Fail(operation, string.Format("Значение параметра {0} не задано", NameOf(parameterAddress)));
                return connection.WriteParam((int)parameterAddress, parameter);
            });
        }

        public override IOperation BeginReadParameter(uint parameterAddress, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, hotReserveType, (connection, operation) => ReadParameter(connection, operation, parameterAddress));
        }

        public override IOperation BeginReadParameter(string parameterPath, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            return Start(operationStateHandler, hotReserveType, (connection, operation) =>
            {
                var definition = _pluginsDictionary?.PropertiesDefinition.Values.FirstOrDefault(d => d.Name == parameterPath);
                if (definition == null)
                    return Fail(operation, string.Format("Параметр '{0}' не имеет адреса МЭК 60870", parameterPath));
                return ReadParameter(connection, operation, (uint)definition.ID);
            });
        }

        /// <summary>
        /// The old agent has one device: its host and IEC address on the standard IEC 104 port, whatever kit is asked for.
        /// </summary>
        protected override Iec10X Connect(KP_HotReserveType hotReserveType, out string failCause)
        {
            var host = _agent.Host?.GetTypedValue(string.Empty);
            var address = _agent.AddressIEC?.GetTypedValue(0) ?? 0;
            return IECConnectionService.ConnectToIEC104(address, host, (int)TCPPortType.IEC104, out failCause);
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
    }
}
