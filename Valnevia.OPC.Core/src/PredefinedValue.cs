using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// One of the values an Enum parameter may take.
    /// </summary>
    [DataContract]
    public class PredefinedValue
    {
    }
}
