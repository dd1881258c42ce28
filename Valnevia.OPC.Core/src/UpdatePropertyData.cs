using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// New value of one property, by property id.
    /// </summary>
    [DataContract]
    public class UpdatePropertyData : Identity
    {
        [DataMember]
        public object Value;

        public UpdatePropertyData()
        {
        }

        public UpdatePropertyData(long id, object value)
        {
            Id = id;
            Value = value;
        }
    }
}
