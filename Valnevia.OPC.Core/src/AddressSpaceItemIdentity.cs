using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// The object a search found.
    /// </summary>
    [DataContract]
    public class AddressSpaceItemIdentity : ObjectIdentity
    {
    }
}
