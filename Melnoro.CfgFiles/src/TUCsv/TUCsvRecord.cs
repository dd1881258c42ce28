using System;

namespace Melnoro.CfgFiles.TUCsv
{
    /// <summary>
    /// One remote-control log row. All fields except Index and Time are kept as text as read.
    /// </summary>
    public struct TUCsvRecord
    {
        public int       Index;
        public DateTime  Time;
        public string    SourceItem;
        public string    Event;
        public string    KeyDU;
        public string    Command;
        public string    ObjectItem;
        public string    Value;
    }
}
