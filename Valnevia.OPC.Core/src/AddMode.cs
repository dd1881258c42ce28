/*
 * Declares a serializable enum of three add modes: plain add or two update variants.
 */
using System.Runtime.Serialization;


namespace Valnevia.OPC.Core
{
    [DataContract] public enum AddMode {[EnumMember]Add, [EnumMember]UpdateObject, [EnumMember]UpdateObjectAndProperties }

}
