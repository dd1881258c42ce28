/*
 * Season of a value; NA is zero, so an unset field reads as NA.
 */
using System.Runtime.Serialization;

namespace OPCBase
{
    [DataContract]
    public enum SeasonType
    {
        [EnumMember] NA = 0,
        [EnumMember] Winter = 1,
        [EnumMember] Summer = 2,
        [EnumMember] Unknown = 3
    }
}
