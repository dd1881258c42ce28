using Valnevia.OPC.Core;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Valnevia.OPC.Core.Client.Maintenance
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class MaintenanceClient : DuplexClientBase<IMaintenance>, IMaintenance
    {
        public MaintenanceClient(InstanceContext callbackInstance) : base(callbackInstance) { }


        public MaintenanceClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }
        public MaintenanceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public MaintenanceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public MaintenanceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) { }
        public void KeepAlive() { this.Channel.KeepAlive(); }
        public void SetClientInfo(Valnevia.OPC.Core.Service.Config.ClientInfo info, System.Guid clientId) { this.Channel.SetClientInfo(info, clientId); }
        public void Subscribe() { this.Channel.Subscribe(); }
        public void Disconnect()  { this.Channel.Disconnect(); }
        public void CancelOperation(long id) { this.Channel.CancelOperation(id); }
        public OperationState HardStop() { return this.Channel.HardStop(); }
        public OperationState HardStart() { return this.Channel.HardStart(); }
        public int GetClientsCount() { return this.Channel.GetClientsCount(); }
        public PluginRunState GetPluginRunState() { return this.Channel.GetPluginRunState(); } 
    }
}
