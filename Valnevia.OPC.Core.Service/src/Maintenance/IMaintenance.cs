/*
 * Defines the duplex maintenance contract, which requires a session. Through it a client can
 * identify itself, subscribe, hard-stop or hard-start the service, read the client count and
 * plugin run state, and cancel an operation by id. The callback pushes changes to those same
 * values. Disconnect ends the session.
 */
using System;
using System.ServiceModel;
using Valnevia.OPC.Core.Service.Config;

namespace Valnevia.OPC.Core.Service.Maintenance
{
    [ServiceContract(
        CallbackContract = typeof(IMaintenanceCallback),
        SessionMode = SessionMode.Required)]
    public interface IMaintenance
    {
        [OperationContract]
        void KeepAlive();

        [OperationContract]
        void SetClientInfo(ClientInfo info, Guid clientId);

        [OperationContract]
        void Subscribe();

        [OperationContract(IsTerminating = true)]
        void Disconnect();
        
        [OperationContract]
        void CancelOperation(long id);

        /// <summary>
        /// Returns an OperationState, the same type OnOperationsStateChanged carries.
        /// </summary>
        [OperationContract]
        OperationState HardStop();

        [OperationContract]
        OperationState HardStart();

        [OperationContract]
        int GetClientsCount();

        [OperationContract]
        PluginRunState GetPluginRunState();
    }

    public interface IMaintenanceCallback
    {
        [OperationContract]
        void OnClientsListChanged(int clientsCount);

        [OperationContract]
        void OnRunStateChanged(PluginRunState runState);

        [OperationContract]
        void OnOperationsStateChanged(params OperationState[] states);
    }
}
