using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// New name of one object.
    /// </summary>
    [DataContract]
    public class UpdateObjectData : ObjectIdentity
    {
        [DataMember]
        public string Name;
    }
}
