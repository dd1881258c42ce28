using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service.Statistics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Valnevia.OPC.Core.Client.Statistics
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class StatisticsClient : DuplexClientBase<IStatistics>, IStatistics
    {
        public StatisticsClient(InstanceContext callbackInstance) : base(callbackInstance) { }

        public StatisticsClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }
        public StatisticsClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public StatisticsClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public StatisticsClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) { }

        public Valnevia.OPC.Core.Service.Statistics.ServiceClientInfo[] GetClients()  { return this.Channel.GetClients(); }
        public void Subscribe(System.Guid clientId) { this.Channel.Subscribe(clientId); }
        public void Disconnect() {this.Channel.Disconnect(); }
        public void KeepAlive() { this.Channel.KeepAlive(); }
        public Valnevia.OPC.Core.Service.Statistics.Summary GetSummary(System.Guid clientId) { return this.Channel.GetSummary(clientId); }
        public Valnevia.OPC.Core.Service.Statistics.PerformanceData GetPerformanceData(System.Guid clientId) { return this.Channel.GetPerformanceData(clientId); }
        public Valnevia.OPC.Core.Service.Statistics.CallbacksSummary GetCallbacksSummary(System.Guid clientId) { return this.Channel.GetCallbacksSummary(clientId); }
        public Valnevia.OPC.Core.Service.Statistics.WritesSummary GetWritesSummary(System.Guid clientId) { return this.Channel.GetWritesSummary(clientId); }
        public Valnevia.OPC.Core.Service.Statistics.GroupSummary[] GetGroupsSummary(System.Guid clientId, int[] groupsIds) { return this.Channel.GetGroupsSummary(clientId, groupsIds); }
        public Valnevia.OPC.Core.Service.Statistics.GroupDetails GetGroupDetails(System.Guid clientId, int groupId) { return this.Channel.GetGroupDetails(clientId, groupId); }
        public Valnevia.OPC.Core.Service.Statistics.GroupValues GetGroupValues(System.Guid clientId, int groupId, long callbackNumber) { return this.Channel.GetGroupValues(clientId, groupId, callbackNumber); }
        public bool FilterGroup(System.Guid clientId, int groupId, string filter) { return this.Channel.FilterGroup(clientId, groupId, filter); }
        public Valnevia.OPC.Core.Service.Statistics.GroupCallback GetLastCallback(System.Guid clientId, long processedCallbackNumber) { return this.Channel.GetLastCallback(clientId, processedCallbackNumber); }
        public Valnevia.OPC.Core.Service.Statistics.CallbacksSummary GetCallbacksSummaryServerSide(System.Guid clientId) { return this.Channel.GetCallbacksSummaryServerSide(clientId); }
    }
}
