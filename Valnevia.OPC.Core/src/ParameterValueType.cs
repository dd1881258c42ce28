/*
 * Enumerates the serializable value kinds a parameter can take, including connection strings.
 */
using System.Runtime.Serialization;


namespace Valnevia.OPC.Core
{
    [DataContract] public enum ParameterValueType {[EnumMember]Boolean, [EnumMember]Integer, [EnumMember]Double, [EnumMember]ConnectionString, [EnumMember]String}
}
