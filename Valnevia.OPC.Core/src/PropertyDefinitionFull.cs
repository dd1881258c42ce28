using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// A property type with everything the service knows of it.
    /// </summary>
    [DataContract]
    public class PropertyDefinitionFull : PropertyDefinition
    {
    }
}
