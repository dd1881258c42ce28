using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// A property with its current value, timestamp and quality.
    /// </summary>
    [DataContract]
    public class ObjectProperty : PropertyIdentity
    {
        [DataMember]
        public object Value;

        [DataMember]
        public System.DateTime Timestamp;

        [DataMember]
        public short Quality;
    }
}
