using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Service.Authorization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Valnevia.OPC.Core.Client.Authorization
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class AuthorizationClient : DuplexClientBase<IAuthorization>, IAuthorization
    {
        public AuthorizationClient(InstanceContext callbackInstance) : base(callbackInstance) { }

        public AuthorizationClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }
        public AuthorizationClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public AuthorizationClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }
        public AuthorizationClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) { }
        public void Init(System.Guid clientId, Valnevia.OPC.Core.Service.Authorization.SessionId sessionId, string clientName) { this.Channel.Init(clientId, sessionId, clientName); }
        public void KeepAlive() {  this.Channel.KeepAlive(); }
        public void Disconnect() {  this.Channel.Disconnect(); }
        public string[] GetUserNames(out Valnevia.Auth.Client.Proxy.AuthError errorCode, out string errorMessage) { return this.Channel.GetUserNames(out errorCode, out errorMessage); }
        public string GetRegisteredUserName() { return this.Channel.GetRegisteredUserName(); }
        public string GetLastUserName() { return this.Channel.GetLastUserName();  }
        public bool IsRegistered() { return this.Channel.IsRegistered(); }
        public string GetAuthServer() { return this.Channel.GetAuthServer(); }
        public Valnevia.Auth.Client.Proxy.AuthError Unregister(out string errorMessage) { return this.Channel.Unregister(out errorMessage); }
        public Valnevia.OPC.Core.Service.Authorization.AuthResult Register(string userName, string password) { return this.Channel.Register(userName, password); }
        public string[] GetRights(out Valnevia.Auth.Client.Proxy.AuthError errorCode, out string errorMessage) { return this.Channel.GetRights(out errorCode, out errorMessage); }
        public bool IsRightGranted(out Valnevia.Auth.Client.Proxy.AuthError errorCode, out string errorMessage, string rightName) { return this.Channel.IsRightGranted(out errorCode, out errorMessage, rightName); }
    }
}
