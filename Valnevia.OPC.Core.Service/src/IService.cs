/*
 * Defines the main duplex runtime contract, which requires a session. Init takes the client's
 * ClientInfo, optionally with a previous id, and returns a Guid. The client then browses the
 * object tree, reads and writes properties, and converts between full names and ids. Subscribe and
 * Unsubscribe calls take object or property ids. The single callback delivers ObjectProperty
 * values as nested sequences.
 */
using System;
using System.ServiceModel;
using Valnevia.OPC.Core.Service.Config;

namespace Valnevia.OPC.Core.Service
{
    [ServiceContract(
        CallbackContract = typeof(IServiceCallbacks),
        SessionMode = SessionMode.Required)]
    public interface IService
    {
        [OperationContract]
        void KeepAlive();

        /// <summary>
        /// oldId defaults to null only for callers compiled against this interface; WCF metadata
        /// does not carry parameter defaults, so generated proxies must pass it.
        /// </summary>
        [OperationContract]
        Guid Init(ClientInfo info, Guid? oldId = null);

        [OperationContract]
        int Start();

        [OperationContract]
        int Stop();

        [OperationContract]
        void Subscribe();

        [OperationContract(IsTerminating = true)]
        void Disconnect();

        [OperationContract]
        ObjectInfo[] GetRoots();
        
        [OperationContract]
        ObjectInfo[] GetObjects(long[] ids);

        [OperationContract]
        ObjectInfo[] GetChildren(long[] ids);

        [OperationContract]
        ObjectInfo[] GetParents(long id);
        
        /// <summary>
        /// The types = null default has the same limit as Init's oldId: it is not part of the
        /// service metadata.
        /// </summary>
        [OperationContract]
        ObjectProperty[] GetProperties(long objectId, long[] types = null);

        [OperationContract]
        ObjectProperty[] GetPropertiesEx(long[] objectsIds, long[] types = null);

        [OperationContract]
        ObjectProperty[] GetPropertiesEx1(long[] propertyIds);

        [OperationContract]
        UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] props);

        [OperationContract]
        PropertyDefinition[] GetPropertyDefinitions();

        [OperationContract]
        PropertyDefinitionFull[] GetSpecificPropertyDefinitions(long[] definitionIds);

        [OperationContract]
        void SubscribeForObjectProperties(long[] objectIds);

        [OperationContract]
        void UnsubscribeForObjectProperties(long[] objectIds);

        [OperationContract]
        void SubscribeForProperties(long[] propertyIds);

        [OperationContract]
        void UnsubscribeForProperties(long[] propertyIds);
        
        [OperationContract]
        string[] GetFullNamesFromIds(params long[] ids);

        [OperationContract]
        ObjectInfoFull[] GetObjectsFromFullNames(params string[] fullNames);

        /// <summary>
        /// Objects come back as the return value and properties through the out array, so one call
        /// returns both kinds.
        /// </summary>
        [OperationContract]
        ObjectInfoFull[] GetObjectsOrPropertiesFromFullNames(string[] fullNames, out ObjectProperty[] properties);

        [OperationContract]
        ObjectSubscribeInfo[] GetSubscribeInfo(string[] items);

        [OperationContract]
        ObjectProperty[] GetFlatProperties(string[] items);

        [OperationContract]
        string GetAddressSpaceGuid();

        [OperationContract]
        byte[] Scan(
            long objectId,
            string filter,
            short dataTypeFilter,
            int accessRightFilter);
    }

    public interface IServiceCallbacks
    {
        /// <summary>
        /// The serializer sends the nested IEnumerable as collections, so the client receives
        /// materialized lists rather than lazy sequences.
        /// </summary>
        [OperationContract]
        void OnPropertiesChanged(System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<ObjectProperty>> callbacks);
    }
}
