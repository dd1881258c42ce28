/*
 * Access rights for properties; ReadWrite equals 3, the bitwise union of Read (1) and Write (2).
 */
using System.Runtime.Serialization;

namespace OPCBase
{
    [DataContract]
    public enum PropertyAccessRight
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Read = 1,

        [EnumMember]
        Write = 2,

        [EnumMember]
        ReadWrite = 3
    }
}
