using System;

namespace Melnoro.CfgFiles.DiagCsv
{
    /// <summary>
    /// One diagnostic log row. TimeStampSummer marks whether TimeStamp is in summer time.
    /// </summary>
    public struct DiagCsvRecord
    {
        public int       Index;
        public DateTime  TimeStamp;
        public bool      TimeStampSummer;
        public string    ObjectName;
        public DiagCode  Code;
        public int       Velocity1;
        public int       Velocity2;
    }
}
