using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Result of a change of one property.
    /// </summary>
    [DataContract]
    public class UpdatePropertyResult : Identity
    {
        [DataMember]
        public OperationResult Result;
    }
}
