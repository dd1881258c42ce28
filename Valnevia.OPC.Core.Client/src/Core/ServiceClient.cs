using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service.Config;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Valnevia.OPC.Core.Client.Core
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ServiceClient : DuplexClientBase<IService>, IService
    {
        public ServiceClient(InstanceContext callbackInstance) : base(callbackInstance) { }

        public ServiceClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }
        public ServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public ServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public ServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) { }
        public void KeepAlive() { this.Channel.KeepAlive(); }
        public System.Guid Init(Valnevia.OPC.Core.Service.Config.ClientInfo info, System.Nullable<System.Guid> oldId)  { return this.Channel.Init(info, oldId); }
        public int Start() { return this.Channel.Start(); }
        public int Stop() { return this.Channel.Stop(); }
        public void Subscribe() { this.Channel.Subscribe(); }
        public void Disconnect() { this.Channel.Disconnect(); }
        public ObjectInfo[] GetRoots() { return this.Channel.GetRoots(); }
        public ObjectInfo[] GetObjects(long[] ids) { return this.Channel.GetObjects(ids); }
        public ObjectInfo[] GetChildren(long[] ids) { return this.Channel.GetChildren(ids); }
        public ObjectInfo[] GetParents(long id)  { return this.Channel.GetParents(id); }
        public ObjectProperty[] GetProperties(long objectId, long[] types) { return this.Channel.GetProperties(objectId, types); }
        public ObjectProperty[] GetPropertiesEx(long[] objectsIds, long[] types) { return this.Channel.GetPropertiesEx(objectsIds, types); }
        public ObjectProperty[] GetPropertiesEx1(long[] propertyIds) { return this.Channel.GetPropertiesEx1(propertyIds); }
        public UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] props) {  return this.Channel.UpdateProperties(props); }
        public PropertyDefinition[] GetPropertyDefinitions() { return this.Channel.GetPropertyDefinitions(); }
        public PropertyDefinitionFull[] GetSpecificPropertyDefinitions(long[] definitionIds) { return this.Channel.GetSpecificPropertyDefinitions(definitionIds); }
        public void SubscribeForObjectProperties(long[] objectIds) { this.Channel.SubscribeForObjectProperties(objectIds); }
        public void UnsubscribeForObjectProperties(long[] objectIds) { this.Channel.UnsubscribeForObjectProperties(objectIds); }
        public void SubscribeForProperties(long[] propertyIds)  { this.Channel.SubscribeForProperties(propertyIds); }
        public void UnsubscribeForProperties(long[] propertyIds) {this.Channel.UnsubscribeForProperties(propertyIds); }
        public string[] GetFullNamesFromIds(long[] ids) { return this.Channel.GetFullNamesFromIds(ids); }
        public ObjectInfoFull[] GetObjectsFromFullNames(string[] fullNames) {return this.Channel.GetObjectsFromFullNames(fullNames); }
        public ObjectInfoFull[] GetObjectsOrPropertiesFromFullNames(out ObjectProperty[] properties, string[] fullNames) { return this.Channel.GetObjectsOrPropertiesFromFullNames(out properties, fullNames);  }
        public ObjectSubscribeInfo[] GetSubscribeInfo(string[] items) { return this.Channel.GetSubscribeInfo(items); }
        public ObjectProperty[] GetFlatProperties(string[] items) { return this.Channel.GetFlatProperties(items); }
        public string GetAddressSpaceGuid() { return this.Channel.GetAddressSpaceGuid(); }
        public byte[] Scan(long objectId, string filter, short dataTypeFilter, int accessRightFilter) { return this.Channel.Scan(objectId, filter, dataTypeFilter, accessRightFilter); }
    }
}
