/*
 * Holds one KP time-synchronisation log row: the clock values before and after, their
 * TimeBeforeSummer and TimeAfterSummer strings, the difference in DiffMs, the source time and the
 * time zone. SourceName needs Source to be set outside the designer.
 */
using System;
using GalaSoft.MvvmLight;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class SyncKPLogRecordViewModel : ViewModelBase
    {
        public IObjectBase Source { get; set; }

        public string SourceName
        {
            get { return IsInDesignMode ? "КП №1" : Source.Name; }
        }

        public int Index { get; set; }
        public DateTime TimeAfter { get; set; }
        public DateTime TimeBefore { get; set; }
        public string TimeAfterSummer { get; set; }
        public string TimeBeforeSummer { get; set; }
        public double DiffMs { get; set; }
        public string SourceTime { get; set; }
        public string TimeZone { get; set; }
    }
}
