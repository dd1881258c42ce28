using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Searching
{
    /// <summary>
    /// Query of a property search started by IServiceConfig.SearchProperties.
    /// </summary>
    [DataContract]
    public class PropertySearchQuery
    {
    }
}
