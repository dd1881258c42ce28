using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// An object of the address space as the runtime sees it.
    /// </summary>
    [DataContract]
    public class ObjectInfo : ObjectIdentity
    {
        [DataMember]
        public string Name;
    }
}
