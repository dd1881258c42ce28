using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Config
{
    /// <summary>
    /// Содержит информацию о параметре
    /// </summary>
    [DataContract]
    public class Parameter : ParameterIdentity
    {
        /// <summary>
        /// Текущее значение параметра.
        /// </summary>
        [DataMember]
        public object Value;

        /// <summary>
        /// Definition of the parameter, giving its type, allowed values and bounds.
        /// </summary>
        [DataMember]
        public ParameterDefinition Definition;
    }
}
