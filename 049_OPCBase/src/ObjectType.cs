using System.Runtime.Serialization;

namespace OPCBase
{
    /// <summary>
    /// Data contract enum, serialized by member name, so renaming a member changes the exchanged
    /// data.
    /// </summary>
    [DataContract]
    public enum ObjectType
    {
        [EnumMember]
        Root = -1,
        [EnumMember]
        Channel = 0,
        [EnumMember]
        KP = 1,
        [EnumMember]
        Module = 2,
        [EnumMember]
        Object = 3,
        [EnumMember]
        TimeTask = 4,
        [EnumMember]
        Input = 5,
        [EnumMember]
        Link = 6
    }
}
