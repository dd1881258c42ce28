using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service.Config;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Valnevia.OPC.Core.Client.Config
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ServiceConfigClient : DuplexClientBase<IServiceConfig>, IServiceConfig
	{
		public ServiceConfigClient(InstanceContext callbackInstance) : base(callbackInstance) { }

        public ServiceConfigClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }
		public ServiceConfigClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) {}
		public ServiceConfigClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
		public ServiceConfigClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) { }
        public void KeepAlive() { this.Channel.KeepAlive(); }
		public void SetClientInfo(Valnevia.OPC.Core.Service.Config.ClientInfo info, System.Guid clientId)  { this.Channel.SetClientInfo(info, clientId); }
        public void Subscribe() { this.Channel.Subscribe(); }
        public void Disconnect() { this.Channel.Disconnect(); }
		public Valnevia.OPC.Core.Service.Config.PluginInfo[] GetPlugins() { return this.Channel.GetPlugins(); }
		public Valnevia.OPC.Core.Service.Config.Parameter[] GetParameters(int pluginId) { return this.Channel.GetParameters(pluginId); }
		public UpdateParameterResult[] UpdateParameters(UpdateParameter[] updates) { return this.Channel.UpdateParameters(updates); }
		public object[] GetParameterRecentValues(ParameterIdentity parameter) { return this.Channel.GetParameterRecentValues(parameter); }
		public UpdateObjectResult[] UpdateObjects(UpdateObjectData[] updates) { return this.Channel.UpdateObjects(updates); }
		public ObjectInfoFull[] RootObjects() { return this.Channel.RootObjects(); }
		public ObjectInfoFull[] GetObjects(long[] ids) { return this.Channel.GetObjects(ids); }
		public ObjectInfoFull[] GetChildren(long[] ids) {  return this.Channel.GetChildren(ids); }
		public ObjectInfoFull[] GetParents(long id) { return this.Channel.GetParents(id); }
		public ObjectInfoFull[] GetIncomingLinks(long id)  { return this.Channel.GetIncomingLinks(id); }
		public ObjectDefinitionFull[] GetObjectDefinitions(long[] definitionIds) { return this.Channel.GetObjectDefinitions(definitionIds); }
		public long[] GetObjectSupportedChildrenTypes(long definitionId) { return this.Channel.GetObjectSupportedChildrenTypes(definitionId); }
		public long[] GetObjectSupportedPropertiesTypes(long definitionId) { return this.Channel.GetObjectSupportedPropertiesTypes(definitionId); }
		public long[] GetAllObjectSupportedPropertiesTypes(long[] objectIds) { return this.Channel.GetAllObjectSupportedPropertiesTypes(objectIds); }
		public UpdateObjectResult[] CanAddObjects(long objectId, NewObjectData[] objects) { return this.Channel.CanAddObjects(objectId, objects); }
		public UpdatePropertyResult[] CanAddProperties(long[] objectIds,long[] propertyTypeIds) {  return this.Channel.CanAddProperties(objectIds, propertyTypeIds);  }
		public UpdateObjectResult[] DeleteObjects(long[] objectIds) { return this.Channel.DeleteObjects(objectIds); }
		public OperationState DeleteObjectsByMask(string maskRegExp, long[] objectIds) { return this.Channel.DeleteObjectsByMask(maskRegExp, objectIds); }
		public OperationState DeleteObjectsByListFromFile(long[] rootIds, long fileId) { return this.Channel.DeleteObjectsByListFromFile(rootIds, fileId); }
		public UpdatePropertyResult[] DeleteProperties(long[] propertyIds) { return this.Channel.DeleteProperties(propertyIds); }
		public UpdatePropertyResult[] DeletePropertiesEx(long[] objectIds, long[] propertyTypeIds) { return this.Channel.DeletePropertiesEx(objectIds, propertyTypeIds); }
		public UpdatePropertyResult[] AddProperties(long[] objectIds, long[] propertyTypeIds) { return this.Channel.AddProperties(objectIds, propertyTypeIds); }
		public UpdatePropertyResult[] AddAllProperties(long[] objectIds) { return this.Channel.AddAllProperties(objectIds); }
		public OperationState AddPropertiesRecursively(long[] objectIds, long[] propertyTypeIds) { return this.Channel.AddPropertiesRecursively(objectIds, propertyTypeIds); }
		public UpdateObjectResult[] AddObjects(long objectId, NewObjectData[] objects) { return this.Channel.AddObjects(objectId, objects); }
		public UpdateObjectResultEx[] AddObjectsEx(long objectId, AddMode mode, NewObjectDataEx[] objects) { return this.Channel.AddObjectsEx(objectId, mode, objects); }
		public OperationState CopyObject(long id, long toId, bool withChildren, int count) { return this.Channel.CopyObject(id, toId, withChildren, count);}
		public UpdateObjectResult MoveObject(long id, long toId) { return this.Channel.MoveObject(id, toId); }
		public OperationState ExportToXML(long objectId) { return this.Channel.ExportToXML(objectId); }
		public OperationState ImportFromXML(long objectId, System.Nullable<int> startNumber, int count, long fileId, string originalFileName, AddMode mode) { return this.Channel.ImportFromXML(objectId, startNumber, count, fileId, originalFileName, mode);}
		public void CancelOperation(long id)  { this.Channel.CancelOperation(id);}
		public UpdateObjectResult SetLink(long referenceId, long targetId) { return this.Channel.SetLink(referenceId, targetId);}
		public OperationState SearchItem(string searchString, long rootId) {  return this.Channel.SearchItem(searchString, rootId); }
		public OperationState SearchNext() { return this.Channel.SearchNext();}
		public AddressSpaceItemIdentity GetFindedItem()  { return this.Channel.GetFindedItem(); }
		public void CloseSearch() { this.Channel.CloseSearch();}
		public UpdatePropertyResult[] SetDefaultPropertyValues(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings) { return this.Channel.SetDefaultPropertyValues(objectIds, propertyTypeIds, useValues, useSettings); }
		public OperationState SetDefaultPropertyValuesRecursively(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings) { return this.Channel.SetDefaultPropertyValuesRecursively(objectIds, propertyTypeIds, useValues, useSettings); }
		public UpdateObjectResult[] ReplaceLinks(long searchRootObjectId, string searchString, string replaceString) { return this.Channel.ReplaceLinks(searchRootObjectId, searchString, replaceString); }
		public UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] updates) { return this.Channel.UpdateProperties(updates); }
		public OperationState ReplaceValues(Valnevia.OPC.Core.Service.Config.ValueReplaceArgs args) { return this.Channel.ReplaceValues(args); }
		public OperationState SearchProperties(Valnevia.OPC.Core.Searching.PropertySearchQuery query) {  return this.Channel.SearchProperties(query); }
    }
}
