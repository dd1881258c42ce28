/*
 * Holds one record as a mutable struct with public fields. Assigning or passing a record copies
 * it.
 */
using System;
using Melnoro.CfgFiles.Common;

namespace Melnoro.CfgFiles.TimeCsv
{
    public struct TimeCsvRecord
    {
        public int       Index;
        public DateTime  TimeAfter;
        public DateTime  TimeBefore;
        public bool      TimeAfterSummer;
        public bool      TimeBeforeSummer;
        public Common.TdiffTbl.TimeSources SourceTime;
        public short     TimeZone;
    }
}
