using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Identity of a property: its own id, the object that holds it and its type (definition).
    /// </summary>
    [DataContract]
    public class PropertyIdentity : Identity
    {
        [DataMember]
        public long ObjectId;

        [DataMember]
        public long DefinitionId;
    }
}
