namespace Valnevia.OPC.Core.Client.Config
{
    using System;
	using System.ServiceModel;

    /// <summary>
    /// Класс доступа к сервису конфигурации.
    /// </summary>

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "Config.IServiceConfig", CallbackContract = typeof(IServiceConfigCallback), SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IServiceConfig
    {

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/KeepAlive", ReplyAction = "http://tempuri.org/IServiceConfig/KeepAliveResponse")]
        void KeepAlive();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SetClientInfo", ReplyAction = "http://tempuri.org/IServiceConfig/SetClientInfoResponse")]
        void SetClientInfo(Valnevia.OPC.Core.Service.Config.ClientInfo info, System.Guid clientId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/Subscribe", ReplyAction = "http://tempuri.org/IServiceConfig/SubscribeResponse")]
        void Subscribe();

        [OperationContractAttribute(IsTerminating = true, Action = "http://tempuri.org/IServiceConfig/Disconnect", ReplyAction = "http://tempuri.org/IServiceConfig/DisconnectResponse")]
        void Disconnect();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetPlugins", ReplyAction = "http://tempuri.org/IServiceConfig/GetPluginsResponse")]
        Valnevia.OPC.Core.Service.Config.PluginInfo[] GetPlugins();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetParameters", ReplyAction = "http://tempuri.org/IServiceConfig/GetParametersResponse")]
        Valnevia.OPC.Core.Service.Config.Parameter[] GetParameters(int pluginId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/UpdateParameters", ReplyAction = "http://tempuri.org/IServiceConfig/UpdateParametersResponse")]
        UpdateParameterResult[] UpdateParameters(UpdateParameter[] updates);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetParameterRecentValues", ReplyAction = "http://tempuri.org/IServiceConfig/GetParameterRecentValuesResponse")]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.ParameterDefinition))]
        [ServiceKnownType(typeof(UpdateParameter))]
        [ServiceKnownType(typeof(UpdateParameterResult))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.Parameter))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.ClientInfo))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.PluginInfo[]))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.PluginInfo))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.Parameter[]))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.ValueReplaceArgs))]
        [ServiceKnownType(typeof(ParameterIdentity))]
        [ServiceKnownType(typeof(ParameterValueType))]
        [ServiceKnownType(typeof(PredefinedValue[]))]
        [ServiceKnownType(typeof(PredefinedValue))]
        [ServiceKnownType(typeof(UpdateParameter[]))]
        [ServiceKnownType(typeof(UpdateParameterResult[]))]
        [ServiceKnownType(typeof(OperationResult))]
        [ServiceKnownType(typeof(UpdateObjectData[]))]
        [ServiceKnownType(typeof(UpdateObjectData))]
        [ServiceKnownType(typeof(ObjectIdentity))]
        [ServiceKnownType(typeof(Identity))]
        [ServiceKnownType(typeof(UpdateObjectResult[]))]
        [ServiceKnownType(typeof(UpdateObjectResult))]
        [ServiceKnownType(typeof(ObjectInfoFull[]))]
        [ServiceKnownType(typeof(ObjectInfoFull))]
        [ServiceKnownType(typeof(ObjectInfo))]
        [ServiceKnownType(typeof(ObjectDefinitionFull[]))]
        [ServiceKnownType(typeof(ObjectDefinitionFull))]
        [ServiceKnownType(typeof(NewObjectData[]))]
        [ServiceKnownType(typeof(NewObjectData))]
        [ServiceKnownType(typeof(UpdatePropertyResult[]))]
        [ServiceKnownType(typeof(UpdatePropertyResult))]
        [ServiceKnownType(typeof(OperationState))]
        [ServiceKnownType(typeof(AddMode))]
        [ServiceKnownType(typeof(NewObjectDataEx[]))]
        [ServiceKnownType(typeof(NewObjectDataEx))]
        [ServiceKnownType(typeof(UpdatePropertyData[]))]
        [ServiceKnownType(typeof(UpdatePropertyData))]
        [ServiceKnownType(typeof(UpdateObjectResultEx[]))]
        [ServiceKnownType(typeof(UpdateObjectResultEx))]
        [ServiceKnownType(typeof(AddressSpaceItemIdentity))]
        [ServiceKnownType(typeof(PropertyIdentity))]
        [ServiceKnownType(typeof(PropertyIdentity[]))]
		[ServiceKnownType(typeof(OperationState[]))]
		[ServiceKnownType(typeof(object[]))]
		[ServiceKnownType(typeof(long[]))]
		[ServiceKnownType(typeof(string[]))]
		[ServiceKnownType(typeof(System.Collections.Generic.Dictionary<Valnevia.OPC.Core.Searching.PropertySearchResult.ObjectName, Valnevia.OPC.Core.Searching.PropertySearchResult.Property[]>))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchQuery))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult.ObjectName))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult.Property[]))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult.Property))]
		object[] GetParameterRecentValues(ParameterIdentity parameter);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/UpdateObjects", ReplyAction = "http://tempuri.org/IServiceConfig/UpdateObjectsResponse")]
        UpdateObjectResult[] UpdateObjects(UpdateObjectData[] updates);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/RootObjects", ReplyAction = "http://tempuri.org/IServiceConfig/RootObjectsResponse")]
        ObjectInfoFull[] RootObjects();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetObjects", ReplyAction = "http://tempuri.org/IServiceConfig/GetObjectsResponse")]
        ObjectInfoFull[] GetObjects(long[] ids);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetChildren", ReplyAction = "http://tempuri.org/IServiceConfig/GetChildrenResponse")]
        ObjectInfoFull[] GetChildren(long[] ids);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetParents", ReplyAction = "http://tempuri.org/IServiceConfig/GetParentsResponse")]
        ObjectInfoFull[] GetParents(long id);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetIncomingLinks", ReplyAction = "http://tempuri.org/IServiceConfig/GetIncomingLinksResponse")]
        ObjectInfoFull[] GetIncomingLinks(long id);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetObjectDefinitions", ReplyAction = "http://tempuri.org/IServiceConfig/GetObjectDefinitionsResponse")]
        ObjectDefinitionFull[] GetObjectDefinitions(long[] definitionIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetObjectSupportedChildrenTypes", ReplyAction = "http://tempuri.org/IServiceConfig/GetObjectSupportedChildrenTypesResponse")]
        long[] GetObjectSupportedChildrenTypes(long definitionId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetObjectSupportedPropertiesTypes", ReplyAction = "http://tempuri.org/IServiceConfig/GetObjectSupportedPropertiesTypesResponse")]
        long[] GetObjectSupportedPropertiesTypes(long definitionId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetAllObjectSupportedPropertiesTypes", ReplyAction = "http://tempuri.org/IServiceConfig/GetAllObjectSupportedPropertiesTypesResponse")]
        long[] GetAllObjectSupportedPropertiesTypes(long[] objectIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/CanAddObjects", ReplyAction = "http://tempuri.org/IServiceConfig/CanAddObjectsResponse")]
        UpdateObjectResult[] CanAddObjects(long objectId, NewObjectData[] objects);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/CanAddProperties", ReplyAction = "http://tempuri.org/IServiceConfig/CanAddPropertiesResponse")]
        UpdatePropertyResult[] CanAddProperties(long[] objectIds, long[] propertyTypeIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/DeleteObjects", ReplyAction = "http://tempuri.org/IServiceConfig/DeleteObjectsResponse")]
        UpdateObjectResult[] DeleteObjects(long[] objectIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/DeleteObjectsByMask", ReplyAction = "http://tempuri.org/IServiceConfig/DeleteObjectsByMaskResponse")]
        OperationState DeleteObjectsByMask(string maskRegExp, long[] objectIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/DeleteObjectsByListFromFile", ReplyAction = "http://tempuri.org/IServiceConfig/DeleteObjectsByListFromFileResponse")]
        OperationState DeleteObjectsByListFromFile(long[] rootIds, long fileId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/DeleteProperties", ReplyAction = "http://tempuri.org/IServiceConfig/DeletePropertiesResponse")]
        UpdatePropertyResult[] DeleteProperties(long[] propertyIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/DeletePropertiesEx", ReplyAction = "http://tempuri.org/IServiceConfig/DeletePropertiesExResponse")]
        UpdatePropertyResult[] DeletePropertiesEx(long[] objectIds, long[] propertyTypeIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/AddProperties", ReplyAction = "http://tempuri.org/IServiceConfig/AddPropertiesResponse")]
        UpdatePropertyResult[] AddProperties(long[] objectIds, long[] propertyTypeIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/AddAllProperties", ReplyAction = "http://tempuri.org/IServiceConfig/AddAllPropertiesResponse")]
        UpdatePropertyResult[] AddAllProperties(long[] objectIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/AddPropertiesRecursively", ReplyAction = "http://tempuri.org/IServiceConfig/AddPropertiesRecursivelyResponse")]
        OperationState AddPropertiesRecursively(long[] objectIds, long[] propertyTypeIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/AddObjects", ReplyAction = "http://tempuri.org/IServiceConfig/AddObjectsResponse")]
        UpdateObjectResult[] AddObjects(long objectId, NewObjectData[] objects);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/AddObjectsEx", ReplyAction = "http://tempuri.org/IServiceConfig/AddObjectsExResponse")]
        UpdateObjectResultEx[] AddObjectsEx(long objectId, AddMode mode, NewObjectDataEx[] objects);
        
        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/CopyObject", ReplyAction = "http://tempuri.org/IServiceConfig/CopyObjectResponse")]
        OperationState CopyObject(long id, long toId, bool withChildren, int count);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/MoveObject", ReplyAction = "http://tempuri.org/IServiceConfig/MoveObjectResponse")]
        [ServiceKnownType(typeof(UpdateObjectResultEx))]
        UpdateObjectResult MoveObject(long id, long toId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/ExportToXML", ReplyAction = "http://tempuri.org/IServiceConfig/ExportToXMLResponse")]
        OperationState ExportToXML(long objectId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/ImportFromXML", ReplyAction = "http://tempuri.org/IServiceConfig/ImportFromXMLResponse")]
        OperationState ImportFromXML(long objectId, System.Nullable<int> startNumber, int count, long fileId, string originalFileName, AddMode mode);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/CancelOperation", ReplyAction = "http://tempuri.org/IServiceConfig/CancelOperationResponse")]
        void CancelOperation(long id);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SetLink", ReplyAction = "http://tempuri.org/IServiceConfig/SetLinkResponse")]
        [ServiceKnownType(typeof(UpdateObjectResultEx))]
        UpdateObjectResult SetLink(long referenceId, long targetId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SearchItem", ReplyAction = "http://tempuri.org/IServiceConfig/SearchItemResponse")]
        OperationState SearchItem(string searchString, long rootId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SearchNext", ReplyAction = "http://tempuri.org/IServiceConfig/SearchNextResponse")]
        OperationState SearchNext();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/GetFindedItem", ReplyAction = "http://tempuri.org/IServiceConfig/GetFindedItemResponse")]
        AddressSpaceItemIdentity GetFindedItem();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/CloseSearch", ReplyAction = "http://tempuri.org/IServiceConfig/CloseSearchResponse")]
        void CloseSearch();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SetDefaultPropertyValues", ReplyAction = "http://tempuri.org/IServiceConfig/SetDefaultPropertyValuesResponse")]
        UpdatePropertyResult[] SetDefaultPropertyValues(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SetDefaultPropertyValuesRecursively", ReplyAction = "http://tempuri.org/IServiceConfig/SetDefaultPropertyValuesRecursivelyResponse")]
        OperationState SetDefaultPropertyValuesRecursively(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/ReplaceLinks", ReplyAction = "http://tempuri.org/IServiceConfig/ReplaceLinksResponse")]
        UpdateObjectResult[] ReplaceLinks(long searchRootObjectId, string searchString, string replaceString);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/UpdateProperties", ReplyAction = "http://tempuri.org/IServiceConfig/UpdatePropertiesResponse")]
        UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] updates);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/ReplaceValues", ReplyAction = "http://tempuri.org/IServiceConfig/ReplaceValuesResponse")]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.ClientInfo))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.PluginInfo[]))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.PluginInfo))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.Parameter[]))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.Parameter))]
        [ServiceKnownType(typeof(Valnevia.OPC.Core.Service.Config.ParameterDefinition))]
        [ServiceKnownType(typeof(ParameterIdentity))]
        [ServiceKnownType(typeof(ParameterValueType))]
        [ServiceKnownType(typeof(PredefinedValue[]))]
        [ServiceKnownType(typeof(PredefinedValue))]
        [ServiceKnownType(typeof(UpdateParameter[]))]
        [ServiceKnownType(typeof(UpdateParameter))]
        [ServiceKnownType(typeof(UpdateParameterResult[]))]
        [ServiceKnownType(typeof(UpdateParameterResult))]
        [ServiceKnownType(typeof(OperationResult))]
        [ServiceKnownType(typeof(UpdateObjectData[]))]
        [ServiceKnownType(typeof(UpdateObjectData))]
        [ServiceKnownType(typeof(ObjectIdentity))]
        [ServiceKnownType(typeof(Identity))]
        [ServiceKnownType(typeof(UpdateObjectResult[]))]
        [ServiceKnownType(typeof(UpdateObjectResult))]
        [ServiceKnownType(typeof(ObjectInfoFull[]))]
        [ServiceKnownType(typeof(ObjectInfoFull))]
        [ServiceKnownType(typeof(ObjectInfo))]
        [ServiceKnownType(typeof(ObjectDefinitionFull[]))]
        [ServiceKnownType(typeof(ObjectDefinitionFull))]
        [ServiceKnownType(typeof(NewObjectData[]))]
        [ServiceKnownType(typeof(NewObjectData))]
        [ServiceKnownType(typeof(UpdatePropertyResult[]))]
        [ServiceKnownType(typeof(UpdatePropertyResult))]
        [ServiceKnownType(typeof(OperationState))]
        [ServiceKnownType(typeof(AddMode))]
        [ServiceKnownType(typeof(NewObjectDataEx[]))]
        [ServiceKnownType(typeof(NewObjectDataEx))]
        [ServiceKnownType(typeof(UpdatePropertyData[]))]
        [ServiceKnownType(typeof(UpdatePropertyData))]
        [ServiceKnownType(typeof(UpdateObjectResultEx[]))]
        [ServiceKnownType(typeof(UpdateObjectResultEx))]
        [ServiceKnownType(typeof(AddressSpaceItemIdentity))]
        [ServiceKnownType(typeof(PropertyIdentity))]
        [ServiceKnownType(typeof(PropertyIdentity[]))]
		[ServiceKnownType(typeof(OperationState[]))]
		[ServiceKnownType(typeof(object[]))]
		[ServiceKnownType(typeof(long[]))]
		[ServiceKnownType(typeof(string[]))]
		[ServiceKnownType(typeof(System.Collections.Generic.Dictionary<Valnevia.OPC.Core.Searching.PropertySearchResult.ObjectName, Valnevia.OPC.Core.Searching.PropertySearchResult.Property[]>))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchQuery))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult.ObjectName))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult.Property[]))]
		[ServiceKnownType(typeof(Valnevia.OPC.Core.Searching.PropertySearchResult.Property))]
		OperationState ReplaceValues(Valnevia.OPC.Core.Service.Config.ValueReplaceArgs args);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/SearchProperties", ReplyAction = "http://tempuri.org/IServiceConfig/SearchPropertiesResponse")]
        OperationState SearchProperties(Valnevia.OPC.Core.Searching.PropertySearchQuery query);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceConfigCallback
    {

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnParametersUpdated", ReplyAction = "http://tempuri.org/IServiceConfig/OnParametersUpdatedResponse")]
        void OnParametersUpdated(UpdateParameter[] updates);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnObjectsUpdated", ReplyAction = "http://tempuri.org/IServiceConfig/OnObjectsUpdatedResponse")]
        void OnObjectsUpdated(UpdateObjectData[] updates);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnObjectsAdded", ReplyAction = "http://tempuri.org/IServiceConfig/OnObjectsAddedResponse")]
        void OnObjectsAdded(ObjectInfoFull[] objects);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnObjectsDeleted", ReplyAction = "http://tempuri.org/IServiceConfig/OnObjectsDeletedResponse")]
        void OnObjectsDeleted(long[] objectIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnChildrenListReseted", ReplyAction = "http://tempuri.org/IServiceConfig/OnChildrenListResetedResponse")]
        void OnChildrenListReseted(long[] objectIds);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnPropertiesAdded", ReplyAction = "http://tempuri.org/IServiceConfig/OnPropertiesAddedResponse")]
        void OnPropertiesAdded(PropertyIdentity[] properties);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnPropertiesDeleted", ReplyAction = "http://tempuri.org/IServiceConfig/OnPropertiesDeletedResponse")]
        void OnPropertiesDeleted(PropertyIdentity[] properties);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnOperationsStateChanged", ReplyAction = "http://tempuri.org/IServiceConfig/OnOperationsStateChangedResponse")]
        void OnOperationsStateChanged(OperationState[] states);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnAddressSpaceTotallyChanged", ReplyAction = "http://tempuri.org/IServiceConfig/OnAddressSpaceTotallyChangedResponse")]
        void OnAddressSpaceTotallyChanged();

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnAddressSpaceTotallyChangeBegin", ReplyAction = "http://tempuri.org/IServiceConfig/OnAddressSpaceTotallyChangeBeginResponse")]
        void OnAddressSpaceTotallyChangeBegin(long operationId);

        [OperationContractAttribute(Action = "http://tempuri.org/IServiceConfig/OnPropertySearchComplete", ReplyAction = "http://tempuri.org/IServiceConfig/OnPropertySearchCompleteResponse")]
		void OnPropertySearchComplete(Valnevia.OPC.Core.Searching.PropertySearchResult searchResult);
    }
}
