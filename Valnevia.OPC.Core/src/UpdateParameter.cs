using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// New value of one parameter.
    /// </summary>
    [DataContract]
    public class UpdateParameter : ParameterIdentity
    {
        [DataMember]
        public object Value;
    }
}
