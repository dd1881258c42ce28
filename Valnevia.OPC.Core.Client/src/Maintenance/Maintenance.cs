namespace Valnevia.OPC.Core.Client.Maintenance {
    using System.ServiceModel;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Maintenance.IMaintenance", CallbackContract=typeof(IMaintenanceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IMaintenance {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/KeepAlive", ReplyAction="http://tempuri.org/IMaintenance/KeepAliveResponse")]
        void KeepAlive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/SetClientInfo", ReplyAction="http://tempuri.org/IMaintenance/SetClientInfoResponse")]
        void SetClientInfo(Valnevia.OPC.Core.Service.Config.ClientInfo info, System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/Subscribe", ReplyAction="http://tempuri.org/IMaintenance/SubscribeResponse")]
        void Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/IMaintenance/Disconnect", ReplyAction="http://tempuri.org/IMaintenance/DisconnectResponse")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/CancelOperation", ReplyAction="http://tempuri.org/IMaintenance/CancelOperationResponse")]
        void CancelOperation(long id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/HardStop", ReplyAction="http://tempuri.org/IMaintenance/HardStopResponse")]
        OperationState HardStop();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/HardStart", ReplyAction="http://tempuri.org/IMaintenance/HardStartResponse")]
        OperationState HardStart();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/GetClientsCount", ReplyAction="http://tempuri.org/IMaintenance/GetClientsCountResponse")]
        int GetClientsCount();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/GetPluginRunState", ReplyAction="http://tempuri.org/IMaintenance/GetPluginRunStateResponse")]
        PluginRunState GetPluginRunState();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IMaintenanceCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/OnClientsListChanged", ReplyAction="http://tempuri.org/IMaintenance/OnClientsListChangedResponse")]
        void OnClientsListChanged(int clientsCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/OnRunStateChanged", ReplyAction="http://tempuri.org/IMaintenance/OnRunStateChangedResponse")]
        void OnRunStateChanged(PluginRunState runState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMaintenance/OnOperationsStateChanged", ReplyAction="http://tempuri.org/IMaintenance/OnOperationsStateChangedResponse")]
        void OnOperationsStateChanged(OperationState[] states);
    }
}
