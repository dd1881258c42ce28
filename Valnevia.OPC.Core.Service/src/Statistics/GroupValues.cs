/*
 * Values of a group's items, stamped with the group generation and the last callback number.
 */
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class GroupValues
    {
        [DataMember] public int GroupGeneration;

        [DataMember] public long LastCallbackNumber;

        [DataMember] public GroupItemValue[] Values;
    }
}
