using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// A property type: its id and name.
    /// </summary>
    [DataContract]
    public class PropertyDefinition : Identity
    {
        [DataMember]
        public string Name;
    }
}
