/*
 * Lists the value types a property can hold, each with an explicit code, and data contract
 * serialization writes the member name rather than the code.
 */
using System;
using System.Runtime.Serialization;

namespace OPCBase
{
    [DataContract]
    public enum PropertyValueType
    {
        [EnumMember] Empty = 0,
        [EnumMember] Null = 1,
        [EnumMember] I2 = 2,
        [EnumMember] I4 = 3,
        [EnumMember] R4 = 4,
        [EnumMember] R8 = 5,
        [EnumMember] Currency = 6,
        [EnumMember] Date = 7,
        [EnumMember] String = 8,
        /// <summary>
        /// The codes skip 9, 10 and 12 to 15, so casting any of those integers gives a value with
        /// no name.
        /// </summary>
        [EnumMember] Bool = 11,
        [EnumMember] I1 = 16,
        [EnumMember] UI1 = 17,
        [EnumMember] UI2 = 18,
        [EnumMember] UI4 = 19,
        [EnumMember] Array = 0x2011
    }
}
