/*
 * Holds one controller event-log row for display as plain settable values. SourceName returns a
 * fixed sample name in the designer and the name of Source at run time.
 */
using System;
using GalaSoft.MvvmLight;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class ControllerLogRecordViewModel : ViewModelBase
    {
        public IObjectBase Source { get; set; }

        public string SourceName
        {
            // Outside the designer, Source must be set before SourceName is read.
            get { return IsInDesignMode ? "КП №1" : Source.Name; }
        }

        public int Index { get; set; }
        public string Address { get; set; }
        public string EventSource { get; set; }
        public string EventType { get; set; }
        public int EventCode { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
