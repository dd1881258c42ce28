namespace Valnevia.OPC.Core.Client.Statistics {
    using System.ServiceModel;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Statistics.IStatistics", CallbackContract=typeof(IStatisticsCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IStatistics {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetClients", ReplyAction="http://tempuri.org/IStatistics/GetClientsResponse")]
        Valnevia.OPC.Core.Service.Statistics.ServiceClientInfo[] GetClients();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/Subscribe", ReplyAction="http://tempuri.org/IStatistics/SubscribeResponse")]
        void Subscribe(System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/IStatistics/Disconnect", ReplyAction="http://tempuri.org/IStatistics/DisconnectResponse")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/KeepAlive", ReplyAction="http://tempuri.org/IStatistics/KeepAliveResponse")]
        void KeepAlive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetSummary", ReplyAction="http://tempuri.org/IStatistics/GetSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.Summary GetSummary(System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetPerformanceData", ReplyAction="http://tempuri.org/IStatistics/GetPerformanceDataResponse")]
        Valnevia.OPC.Core.Service.Statistics.PerformanceData GetPerformanceData(System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetCallbacksSummary", ReplyAction="http://tempuri.org/IStatistics/GetCallbacksSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.CallbacksSummary GetCallbacksSummary(System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetWritesSummary", ReplyAction="http://tempuri.org/IStatistics/GetWritesSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.WritesSummary GetWritesSummary(System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetGroupsSummary", ReplyAction="http://tempuri.org/IStatistics/GetGroupsSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupSummary[] GetGroupsSummary(System.Guid clientId, int[] groupsIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetGroupDetails", ReplyAction="http://tempuri.org/IStatistics/GetGroupDetailsResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupDetails GetGroupDetails(System.Guid clientId, int groupId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetGroupValues", ReplyAction="http://tempuri.org/IStatistics/GetGroupValuesResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupValues GetGroupValues(System.Guid clientId, int groupId, long callbackNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/FilterGroup", ReplyAction="http://tempuri.org/IStatistics/FilterGroupResponse")]
        bool FilterGroup(System.Guid clientId, int groupId, string filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetLastCallback", ReplyAction="http://tempuri.org/IStatistics/GetLastCallbackResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupCallback GetLastCallback(System.Guid clientId, long processedCallbackNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/GetCallbacksSummaryServerSide", ReplyAction="http://tempuri.org/IStatistics/GetCallbacksSummaryServerSideResponse")]
        Valnevia.OPC.Core.Service.Statistics.CallbacksSummary GetCallbacksSummaryServerSide(System.Guid clientId);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IStatisticsCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetSummary", ReplyAction="http://tempuri.org/IStatistics/OnGetSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.Summary OnGetSummary();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetPerformanceData", ReplyAction="http://tempuri.org/IStatistics/OnGetPerformanceDataResponse")]
        Valnevia.OPC.Core.Service.Statistics.PerformanceData OnGetPerformanceData();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetCallbacksSummary", ReplyAction="http://tempuri.org/IStatistics/OnGetCallbacksSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.CallbacksSummary OnGetCallbacksSummary();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetWritesSummary", ReplyAction="http://tempuri.org/IStatistics/OnGetWritesSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.WritesSummary OnGetWritesSummary();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetGroupsSummary", ReplyAction="http://tempuri.org/IStatistics/OnGetGroupsSummaryResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupSummary[] OnGetGroupsSummary(int[] groupsIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetGroupDetails", ReplyAction="http://tempuri.org/IStatistics/OnGetGroupDetailsResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupDetails OnGetGroupDetails(int groupId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetGroupValues", ReplyAction="http://tempuri.org/IStatistics/OnGetGroupValuesResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupValues OnGetGroupValues(int groupId, long callbackNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnFilterGroup", ReplyAction="http://tempuri.org/IStatistics/OnFilterGroupResponse")]
        bool OnFilterGroup(int groupId, string filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStatistics/OnGetLastCallback", ReplyAction="http://tempuri.org/IStatistics/OnGetLastCallbackResponse")]
        Valnevia.OPC.Core.Service.Statistics.GroupCallback OnGetLastCallback(long processedCallbackNumber);
    }
}
