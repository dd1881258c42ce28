/*
 * Defines the duplex configuration contract, which requires a session. A client identifies itself,
 * subscribes, then reads and edits plugin parameters and the object tree of objects, properties,
 * links and definitions. The service pushes matching changes through IServiceConfigCallback. Some
 * edits return arrays of update results. Others, such as recursive adds, masked or file-based
 * deletes, copy, XML import and export, search and value replacement, return an OperationState,
 * the same type the callback's OnOperationsStateChanged delivers. CancelOperation takes a long id.
 * Disconnect ends the session.
 */
using System;
using System.ServiceModel;
using Valnevia.OPC.Core.Searching;

namespace Valnevia.OPC.Core.Service.Config
{
    /// <summary>
    /// SessionMode.Required gives each client channel its own session, which WCF needs for a
    /// callback contract. Calls that take no arguments, such as SearchNext and GetFindedItem, can
    /// therefore only act on earlier calls in that session or on service-wide state.
    /// </summary>
    [ServiceContract(
        CallbackContract = typeof(IServiceConfigCallback),
        SessionMode = SessionMode.Required
    )]
    public interface IServiceConfig
    {
        [OperationContract]
        void KeepAlive();

        [OperationContract]
        void SetClientInfo(ClientInfo info, Guid clientId);

        [OperationContract]
        void Subscribe();

        /// <summary>
        /// IsTerminating closes the session once this call completes; any later call on the same
        /// channel fails.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Disconnect();

        /// <summary> 
        /// Возвращает список установленных плагинов, который может быть использован для получения информации о плагине.
        /// </summary>
        [OperationContract]
        PluginInfo[] GetPlugins();

        [OperationContract]
        Parameter[] GetParameters(int pluginId);

        /// <summary>
        /// params is only a C# calling convenience; on the wire it is an ordinary array, so proxies
        /// generated from metadata take an array.
        /// </summary>
        [OperationContract]
        UpdateParameterResult[] UpdateParameters(params UpdateParameter[] updates);

        [OperationContract]
        object[] GetParameterRecentValues(ParameterIdentity parameter);

        [OperationContract]
        UpdateObjectResult[] UpdateObjects(params UpdateObjectData[] updates);

        /// <summary>
        /// Возвращает корневые объекты (имплементирующие интерфейс IPluginsRootItem в своих плагинах) или IPLCServer)
        /// </summary>
        [OperationContract]
        ObjectInfoFull[] RootObjects();

        [OperationContract]
        ObjectInfoFull[] GetObjects(long[] ids);

        [OperationContract]
        ObjectInfoFull[] GetChildren(long[] ids);

        [OperationContract]
        ObjectInfoFull[] GetParents(long id);

        [OperationContract]
        ObjectInfoFull[] GetIncomingLinks(long id);

        [OperationContract]
        ObjectDefinitionFull[] GetObjectDefinitions(params long[] definitionIds);

        [OperationContract]
        long[] GetObjectSupportedChildrenTypes(long definitionId);

        [OperationContract]
        long[] GetObjectSupportedPropertiesTypes(long definitionId);

        [OperationContract]
        long[] GetAllObjectSupportedPropertiesTypes(long[] objectIds);

        /// <summary>
        /// Takes the same arguments and returns the same result type as AddObjects.
        /// </summary>
        [OperationContract]
        UpdateObjectResult[] CanAddObjects(long objectId, params NewObjectData[] objects);

        /// <summary>
        /// Takes the same arguments and returns the same result type as AddProperties.
        /// </summary>
        [OperationContract]
        UpdatePropertyResult[] CanAddProperties(long[] objectIds, params long[] propertyTypeIds);

        [OperationContract]
        UpdateObjectResult[] DeleteObjects(params long[] objectIds);

        [OperationContract]
        OperationState DeleteObjectsByMask(string maskRegExp, params long[] objectIds);

        [OperationContract]
        OperationState DeleteObjectsByListFromFile(long[] rootIds, long fileId);

        [OperationContract]
        UpdatePropertyResult[] DeleteProperties(params long[] propertyIds);

        [OperationContract]
        UpdatePropertyResult[] DeletePropertiesEx(long[] objectIds, params long[] propertyTypeIds);

        [OperationContract]
        UpdatePropertyResult[] AddProperties(long[] objectIds, params long[] propertyTypeIds);

        [OperationContract]
        UpdatePropertyResult[] AddAllProperties(params long[] objectIds);

        [OperationContract]
        OperationState AddPropertiesRecursively(long[] objectIds, params long[] propertyTypeIds);

        [OperationContract]
        UpdateObjectResult[] AddObjects(long objectId, params NewObjectData[] objects);

        [OperationContract]
        UpdateObjectResultEx[] AddObjectsEx(long objectId, AddMode mode, NewObjectDataEx[] objects);

        /// <summary>
        /// The count = 1 default, like the -1 defaults on SetLink and SearchItem, exists only for
        /// callers compiled against this interface. WCF metadata does not carry parameter defaults,
        /// so generated proxies must pass the value explicitly.
        /// </summary>
        [OperationContract]
        OperationState CopyObject(long id, long toId, bool withChildren, int count = 1);

        [OperationContract]
        UpdateObjectResult MoveObject(long id, long toId);

		[OperationContract]
		OperationState ExportToXML(long objectId);

		[OperationContract]
        OperationState ImportFromXML(long objectId, int? startNumber, int count, long fileId, string originalFileName, AddMode mode);

        [OperationContract]
        void CancelOperation(long id);
        
        [OperationContract]
        UpdateObjectResult SetLink(long referenceId, long targetId = -1);

        [OperationContract]
        OperationState SearchItem(string searchString, long rootId = -1);

        /// <summary>
        /// Takes no search handle, so which search it continues is not passed in and has to come
        /// from earlier calls on this session.
        /// </summary>
        [OperationContract]
        OperationState SearchNext();

        [OperationContract]
        AddressSpaceItemIdentity GetFindedItem();

        [OperationContract]
        void CloseSearch();

        /// <summary>
        /// Takes the same arguments as SetDefaultPropertyValuesRecursively. This form returns
        /// update results directly, while the recursive one returns an OperationState.
        /// </summary>
        [OperationContract]
        UpdatePropertyResult[] SetDefaultPropertyValues(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings);

        [OperationContract]
        OperationState SetDefaultPropertyValuesRecursively(long[] objectIds, long[] propertyTypeIds, bool useValues, bool useSettings);

        [OperationContract]
        UpdateObjectResult[] ReplaceLinks(
            long searchRootObjectId, string searchString, string replaceString
            );

        [OperationContract]
        UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] updates);
        
        [OperationContract]
        OperationState ReplaceValues(ValueReplaceArgs args);

        [OperationContract]
        OperationState SearchProperties(PropertySearchQuery query);
    }

    /// <summary>
    /// Operations the service invokes on the client channel. None is marked IsOneWay, so each call
    /// waits for the client handler to return.
    /// </summary>
    public interface IServiceConfigCallback
    {
        [OperationContract]
        void OnParametersUpdated(params UpdateParameter[] updates);

        [OperationContract]
        void OnObjectsUpdated(params UpdateObjectData[] updates);

        [OperationContract]
        void OnObjectsAdded(params ObjectInfoFull[] objects);

        [OperationContract]
        void OnObjectsDeleted(params long[] objectIds);

        [OperationContract]
        void OnChildrenListReseted(params long[] objectIds);

        [OperationContract]
        void OnPropertiesAdded(params PropertyIdentity[] properties);

        [OperationContract]
        void OnPropertiesDeleted(params PropertyIdentity[] properties);

        [OperationContract]
        void OnOperationsStateChanged(params OperationState[] states);

        [OperationContract]
        void OnAddressSpaceTotallyChanged();

        /// <summary>
        /// Unlike OnAddressSpaceTotallyChanged, which takes no arguments, this carries a long
        /// operation id.
        /// </summary>
        [OperationContract]
        void OnAddressSpaceTotallyChangeBegin(long operationId);

        [OperationContract]
        void OnPropertySearchComplete(PropertySearchResult searchResult);
    }
}
