using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Identity of an object of the address space.
    /// </summary>
    [DataContract]
    public class ObjectIdentity
    {
        [DataMember]
        public long ObjectId;
    }
}
