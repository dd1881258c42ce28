/*
 * Defines a duplex WCF contract that requires a session. Through it a client identifies itself
 * with Init, keeps the channel alive, and reads or changes the user registered with the
 * authorization server. It can also list user names and check rights. The service calls back
 * through OnUserChanged with a user name. Disconnect is terminating, so the session closes once it
 * returns and later calls on that channel fail.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Valnevia.Auth.Client.Proxy;

namespace Valnevia.OPC.Core.Service.Authorization
{
    [ServiceContract(
        CallbackContract = typeof(IAuthorizationCallback),
        SessionMode = SessionMode.Required)]
    public interface IAuthorization
    {
        [OperationContract]
        void Init(Guid clientId, SessionId sessionId, string clientName);

        [OperationContract]
        void KeepAlive();

        [OperationContract(IsTerminating = true)]
        void Disconnect();

        /// <summary>
        /// Errors come back through the out parameters, so callers should check errorCode before
        /// using the returned array. GetRights and IsRightGranted follow the same pattern.
        /// </summary>
        [OperationContract]
        string[] GetUserNames(out AuthError errorCode, out string errorMessage);

        [OperationContract]
        string GetRegisteredUserName();

        [OperationContract]
        string GetLastUserName();

        [OperationContract]
        bool IsRegistered();

        [OperationContract]
        string GetAuthServer();

        [OperationContract]
        AuthError Unregister(out string errorMessage);

        [OperationContract]
        AuthResult Register(string userName, string password);

        [OperationContract]
        string[] GetRights(out AuthError errorCode, out string errorMessage);

        [OperationContract]
        bool IsRightGranted(string rightName, out AuthError errorCode, out string errorMessage);
    }

    [DataContract]
    public struct SessionId
    {
        [DataMember] public string UserName;
        [DataMember] public string ComputerName;
    }
        
    public interface IAuthorizationCallback
    {
        [OperationContract]
        void OnUserChanged(string userName);
    }
}
