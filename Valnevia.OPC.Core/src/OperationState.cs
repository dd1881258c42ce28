using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// State of a long operation; its progress arrives through OnOperationsStateChanged and CancelOperation stops it by Id.
    /// </summary>
    [DataContract]
    public class OperationState : Identity
    {
        [DataMember]
        public OperationResult Result;
    }
}
