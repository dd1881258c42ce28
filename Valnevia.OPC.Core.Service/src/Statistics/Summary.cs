/*
 * Start time plus group and tag counts, returned per client by GetSummary and OnGetSummary.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class Summary
    {
        /// ServiceStartTime
        [DataMember]
        public DateTimeOffset StartTime { get; set; }

        [DataMember]
        public int GroupsCount { get; set; }

        [DataMember]
        public int TagsCount { get; set; }
    }
}
