/*
 * Value types a property can hold. Utils.GetValueType maps each member to a CLR type,
 * GetTypedValue parses stored text into that type, and EncodedValue writes it back as text.
 */
using System.Runtime.Serialization;

namespace OPCBase
{
    [DataContract]
    public enum PropertyValueType
    {
        [EnumMember]
        I1 = 16,
        [EnumMember]
        I2 = 2,
        [EnumMember]
        I4 = 3,
        [EnumMember]
        R4 = 4,
        [EnumMember]
        R8 = 5,
        [EnumMember]
        String = 8,
        [EnumMember]
        UI1 = 17,
        [EnumMember]
        UI2 = 18,
        [EnumMember]
        UI4 = 19,
        [EnumMember]
        Date = 7,
        [EnumMember]
        Bool = 51,

        [EnumMember]
        Currency = 6,
        [EnumMember]
        Array = 56
    }
}
