using System.Runtime.Serialization;

namespace Valnevia.Auth.Client.Proxy
{
    /// <summary>
    /// Error code of an authorization call.
    /// </summary>
    [DataContract] public enum AuthError {[EnumMember]SomeError}
}
