/*
 * Per-group settings and counts that GetGroupsSummary returns in arrays. Generation shares its
 * name with the fields in GroupDetails and GroupValues.
 */
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class GroupSummary
    {
        [DataMember] public int Id;

        [DataMember] public string Name;

        [DataMember] public bool Active;

        [DataMember] public int ScanRate;

        [DataMember] public int TagsCount;

        [DataMember] public int Deadband;

        [DataMember] public int Generation;
    }
}
