/*
 * Holds one self-diagnostics log row for display as plain settable values. SourceName shows a
 * fixed sample name in the designer and otherwise needs Source to be set.
 */
using System;
using GalaSoft.MvvmLight;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class SelfDiagLogRecordViewModel : ViewModelBase
    {
        public IObjectBase Source { get; set; }

        public string SourceName
        {
            get { return IsInDesignMode ? "КП №1" : Source.Name; }
        }

        public int Index { get; set; }
        public DateTime Timestamp { get; set; }
        public string EventSource { get; set; }
        public string EventType { get; set; }
        public int EventCode { get; set; }
    }
}
