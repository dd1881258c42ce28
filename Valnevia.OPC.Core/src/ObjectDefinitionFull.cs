using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// An object type: its id and name.
    /// </summary>
    [DataContract]
    public class ObjectDefinitionFull : Identity
    {
        [DataMember]
        public string Name;
    }
}
