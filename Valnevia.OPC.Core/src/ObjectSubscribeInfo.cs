using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Position of an item named by its full name.
    /// </summary>
    [DataContract]
    public class ObjectSubscribeInfo : ObjectIdentity
    {
    }
}
