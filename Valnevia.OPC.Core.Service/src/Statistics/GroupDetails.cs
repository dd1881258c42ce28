/*
 * Describes a group's named items together with the last callback number and generation they
 * reflect.
 */
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class GroupDetails
    {
        [DataMember] public int Id;

        [DataMember] public GroupItem[] Items;

        [DataMember] public long LastCallbackNumber;

        [DataMember] public int Generation;
    }
}
