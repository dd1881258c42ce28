/*
 * Carries the outcome of a Register call as an error code plus message text.
 */
using System.Runtime.Serialization;
using Valnevia.Auth.Client.Proxy;

namespace Valnevia.OPC.Core.Service.Authorization
{
    [DataContract]
    public class AuthResult
    {
        [DataMember] public AuthError ErrorCode;
        [DataMember] public string ErrorMessage;
    }
}
