/*
 * One numbered callback for a group, carrying the per-item values it delivered.
 */
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class GroupCallback
    {
        [DataMember] public int GroupId;

        [DataMember] public long CallbackNumber;

        [DataMember] public CallbackItem[] Data;
    }
}
