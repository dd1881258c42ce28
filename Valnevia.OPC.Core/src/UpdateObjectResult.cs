using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Result of a change of one object.
    /// </summary>
    [DataContract]
    public class UpdateObjectResult : ObjectIdentity
    {
        [DataMember]
        public OperationResult Result;
    }
}
