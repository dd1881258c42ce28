using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// An object to add: its type and name.
    /// </summary>
    [DataContract]
    public class NewObjectData
    {
        [DataMember]
        public long DefinitionId;

        [DataMember]
        public string Name;
    }
}
