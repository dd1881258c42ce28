using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Numeric identity of an item of the address space (a property, a definition, an operation).
    /// </summary>
    [DataContract]
    public class Identity
    {
        [DataMember]
        public long Id;
    }
}
