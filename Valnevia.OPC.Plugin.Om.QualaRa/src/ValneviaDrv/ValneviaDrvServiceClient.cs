using System;
using System.ServiceModel;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

namespace Valnevia.OPC.Plugin.Om.QualaRa.ValneviaDrv
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ValneviaDrvServiceClient : DuplexClientBase<IValneviaDrvService>, IValneviaDrvService
    {
        public ValneviaDrvServiceClient(InstanceContext callbackInstance) : 
            base(callbackInstance)
        {

        }

        public ValneviaDrvServiceClient(InstanceContext callbackInstance, string endpointConfigurationName) : 
            base(callbackInstance, endpointConfigurationName)
        {

        }

        public ValneviaDrvServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {

        }

        public ValneviaDrvServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : 
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {

        }

        public ValneviaDrvServiceClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
            base(callbackInstance, binding, remoteAddress)
        {

        }

        public void SetDicProperties(DicProperty[] properties)
        {
            Channel.SetDicProperties(properties);
        }

        public int[] SetSpace(ObjectDescriptor[] objects, PropertyDescriptor[] properties, DateTime startTime, int idHost, bool formulasInHost)
        {
            return Channel.SetSpace(objects, properties, startTime, idHost, formulasInHost);
        }

        public void KeepAlive()
        {
            Channel.KeepAlive();
        }

        public void Subscribe()
        {
            Channel.Subscribe();
        }

        public void Run()
        {
            Channel.Run();
        }

        public void Prepare(int[] properties)
        {
            Channel.Prepare(properties);
        }

        public int[] SetProperties(SetPropertyData[] properties)
        {
            return Channel.SetProperties(properties);
        }

        public void BeforeStop()
        {
            Channel.BeforeStop();
        }

        public void Stop()
        {
            Channel.Stop();
        }

        public void Disconnect()
        {
            Channel.Disconnect();
        }

        public int GetProcessId()
        {
            return Channel.GetProcessId();
        }
    }
}
