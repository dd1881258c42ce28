/*
 * Where a property is shown; zero is Anywhere, so an unset field means Anywhere, and serialization
 * writes member names.
 */
using System.Runtime.Serialization;

namespace OPCBase
{
    [DataContract]
    public enum PropertyVisibility
    {
        [EnumMember]
        Anywhere = 0x0,
        [EnumMember]
        InClients = 0x1,
        [EnumMember]
        Nowhere = 0x2,
    }
}
