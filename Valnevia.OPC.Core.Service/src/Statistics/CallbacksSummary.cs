/*
 * Holds callback counters and timings: totals, the previous and current callback, and the slowest
 * callback with its time and number.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class CallbacksSummary
    {
        [DataMember] public long CallbacksCount;

        [DataMember] public int CallbacksQueueLength;

        [DataMember] public TimeSpan PreviousCallbackDuration;

        [DataMember] public DateTimeOffset PreviousCallbackTime;

        [DataMember] public TimeSpan CurrentCallbackDuration;

        [DataMember] public DateTimeOffset CurrentCallbackTime;

        [DataMember] public TimeSpan TotalCallbackDuration;

        [DataMember] public long TotalCallbackItemsCount;

        [DataMember] public TimeSpan MaxCallbackDuration;

        [DataMember] public DateTimeOffset MaxCallbackDurationTime;

        [DataMember] public long MaxCallbackDurationNumber;

        /// <summary>
        /// MemberwiseClone is a shallow copy, but every field here is a value type, so the clone is
        /// a snapshot that later changes to this object do not affect.
        /// </summary>
        public CallbacksSummary Clone()
        {
            return (CallbacksSummary)this.MemberwiseClone();
        }
    }
}
