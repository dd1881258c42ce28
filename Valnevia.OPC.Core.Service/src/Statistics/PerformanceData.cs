/*
 * Memory and CPU figures reported for one client through GetPerformanceData and its callback twin.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class PerformanceData
    {
        [DataMember] public long WorkingSet { get; set; }

        [DataMember] public long AllocatedMemory { get; set; }

        [DataMember] public TimeSpan CpuTime { get; set; }

        [DataMember] public float CpuUsage { get; set; }
    }
}
