/*
 * Write count and timings for one client, covering the last write, the running total, and the
 * slowest write with its time.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class WritesSummary
    {
        [DataMember] public long WritesCount;

        [DataMember] public TimeSpan WriteDuration;

        [DataMember] public DateTimeOffset WriteTime;

        [DataMember] public TimeSpan TotalWritesDuration;

        [DataMember] public TimeSpan MaxWriteDuration;

        [DataMember] public DateTimeOffset MaxWriteDurationTime;
    }
}
