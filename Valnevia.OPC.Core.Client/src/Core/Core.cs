namespace Valnevia.OPC.Core.Client.Core {
    using System.ServiceModel;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Core.IService", CallbackContract=typeof(IServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/KeepAlive", ReplyAction="http://tempuri.org/IService/KeepAliveResponse")]
        void KeepAlive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Init", ReplyAction="http://tempuri.org/IService/InitResponse")]
        System.Guid Init(Valnevia.OPC.Core.Service.Config.ClientInfo info, System.Nullable<System.Guid> oldId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Start", ReplyAction="http://tempuri.org/IService/StartResponse")]
        int Start();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Stop", ReplyAction="http://tempuri.org/IService/StopResponse")]
        int Stop();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Subscribe", ReplyAction="http://tempuri.org/IService/SubscribeResponse")]
        void Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/IService/Disconnect", ReplyAction="http://tempuri.org/IService/DisconnectResponse")]
        void Disconnect();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetRoots", ReplyAction="http://tempuri.org/IService/GetRootsResponse")]
        ObjectInfo[] GetRoots();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetObjects", ReplyAction="http://tempuri.org/IService/GetObjectsResponse")]
        ObjectInfo[] GetObjects(long[] ids);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetChildren", ReplyAction="http://tempuri.org/IService/GetChildrenResponse")]
        ObjectInfo[] GetChildren(long[] ids);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetParents", ReplyAction="http://tempuri.org/IService/GetParentsResponse")]
        ObjectInfo[] GetParents(long id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetProperties", ReplyAction="http://tempuri.org/IService/GetPropertiesResponse")]
        ObjectProperty[] GetProperties(long objectId, long[] types);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetPropertiesEx", ReplyAction="http://tempuri.org/IService/GetPropertiesExResponse")]
        ObjectProperty[] GetPropertiesEx(long[] objectsIds, long[] types);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetPropertiesEx1", ReplyAction="http://tempuri.org/IService/GetPropertiesEx1Response")]
        ObjectProperty[] GetPropertiesEx1(long[] propertyIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/UpdateProperties", ReplyAction="http://tempuri.org/IService/UpdatePropertiesResponse")]
        UpdatePropertyResult[] UpdateProperties(UpdatePropertyData[] props);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetPropertyDefinitions", ReplyAction="http://tempuri.org/IService/GetPropertyDefinitionsResponse")]
        PropertyDefinition[] GetPropertyDefinitions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetSpecificPropertyDefinitions", ReplyAction="http://tempuri.org/IService/GetSpecificPropertyDefinitionsResponse")]
        PropertyDefinitionFull[] GetSpecificPropertyDefinitions(long[] definitionIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SubscribeForObjectProperties", ReplyAction="http://tempuri.org/IService/SubscribeForObjectPropertiesResponse")]
        void SubscribeForObjectProperties(long[] objectIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/UnsubscribeForObjectProperties", ReplyAction="http://tempuri.org/IService/UnsubscribeForObjectPropertiesResponse")]
        void UnsubscribeForObjectProperties(long[] objectIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SubscribeForProperties", ReplyAction="http://tempuri.org/IService/SubscribeForPropertiesResponse")]
        void SubscribeForProperties(long[] propertyIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/UnsubscribeForProperties", ReplyAction="http://tempuri.org/IService/UnsubscribeForPropertiesResponse")]
        void UnsubscribeForProperties(long[] propertyIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetFullNamesFromIds", ReplyAction="http://tempuri.org/IService/GetFullNamesFromIdsResponse")]
        string[] GetFullNamesFromIds(long[] ids);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetObjectsFromFullNames", ReplyAction="http://tempuri.org/IService/GetObjectsFromFullNamesResponse")]
        ObjectInfoFull[] GetObjectsFromFullNames(string[] fullNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetObjectsOrPropertiesFromFullNames", ReplyAction="http://tempuri.org/IService/GetObjectsOrPropertiesFromFullNamesResponse")]
        ObjectInfoFull[] GetObjectsOrPropertiesFromFullNames(out ObjectProperty[] properties, string[] fullNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetSubscribeInfo", ReplyAction="http://tempuri.org/IService/GetSubscribeInfoResponse")]
        ObjectSubscribeInfo[] GetSubscribeInfo(string[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetFlatProperties", ReplyAction="http://tempuri.org/IService/GetFlatPropertiesResponse")]
        ObjectProperty[] GetFlatProperties(string[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetAddressSpaceGuid", ReplyAction="http://tempuri.org/IService/GetAddressSpaceGuidResponse")]
        string GetAddressSpaceGuid();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Scan", ReplyAction="http://tempuri.org/IService/ScanResponse")]
        byte[] Scan(long objectId, string filter, short dataTypeFilter, int accessRightFilter);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/OnPropertiesChanged", ReplyAction="http://tempuri.org/IService/OnPropertiesChangedResponse")]
        void OnPropertiesChanged(ObjectProperty[][] callbacks);
    }
}
