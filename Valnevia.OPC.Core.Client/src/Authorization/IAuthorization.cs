namespace Valnevia.OPC.Core.Client.Authorization
{
    using System;


    /// <summary>
    /// Класс вызова удалённого сервиса авторизации.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Authorization.IAuthorization", CallbackContract=typeof(IAuthorizationCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAuthorization
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/Init", ReplyAction="http://tempuri.org/IAuthorization/InitResponse")]
        void Init(System.Guid clientId, Valnevia.OPC.Core.Service.Authorization.SessionId sessionId, string clientName);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/KeepAlive", ReplyAction="http://tempuri.org/IAuthorization/KeepAliveResponse")]
        void KeepAlive();

        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/IAuthorization/Disconnect", ReplyAction="http://tempuri.org/IAuthorization/DisconnectResponse")]
        void Disconnect();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/GetUserNames", ReplyAction="http://tempuri.org/IAuthorization/GetUserNamesResponse")]
        string[] GetUserNames(out Valnevia.Auth.Client.Proxy.AuthError errorCode, out string errorMessage);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/GetRegisteredUserName", ReplyAction="http://tempuri.org/IAuthorization/GetRegisteredUserNameResponse")]
        string GetRegisteredUserName();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/GetLastUserName", ReplyAction="http://tempuri.org/IAuthorization/GetLastUserNameResponse")]
        string GetLastUserName();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/IsRegistered", ReplyAction="http://tempuri.org/IAuthorization/IsRegisteredResponse")]
        bool IsRegistered();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/GetAuthServer", ReplyAction="http://tempuri.org/IAuthorization/GetAuthServerResponse")]
        string GetAuthServer();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/Unregister", ReplyAction="http://tempuri.org/IAuthorization/UnregisterResponse")]
        Valnevia.Auth.Client.Proxy.AuthError Unregister(out string errorMessage);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/Register", ReplyAction="http://tempuri.org/IAuthorization/RegisterResponse")]
        Valnevia.OPC.Core.Service.Authorization.AuthResult Register(string userName, string password);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/GetRights", ReplyAction="http://tempuri.org/IAuthorization/GetRightsResponse")]
        string[] GetRights(out Valnevia.Auth.Client.Proxy.AuthError errorCode, out string errorMessage);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/IsRightGranted", ReplyAction="http://tempuri.org/IAuthorization/IsRightGrantedResponse")]
        bool IsRightGranted(out Valnevia.Auth.Client.Proxy.AuthError errorCode, out string errorMessage, string rightName);
    }

    /// <summary>
    /// Класс обратного вызова от сервиса авторизации.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAuthorizationCallback
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorization/OnUserChanged", ReplyAction="http://tempuri.org/IAuthorization/OnUserChangedResponse", IsOneWay=false)]
        void OnUserChanged(string userName);
    }
}
