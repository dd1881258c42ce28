using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// Result of a change of one parameter.
    /// </summary>
    [DataContract]
    public class UpdateParameterResult : ParameterIdentity
    {
        [DataMember]
        public OperationResult Result;
    }
}
