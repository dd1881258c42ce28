/*
 * Levels at which a property is shown, serialized as a data contract.
 */
using System.Runtime.Serialization;

namespace OPCBase
{
    [DataContract]
    public enum PropertyVisibility
    {
        [EnumMember]
        Normal = 0,

        [EnumMember]
        UpperLevel = 1,

        [EnumMember]
        Debug = 2,
    }
}
