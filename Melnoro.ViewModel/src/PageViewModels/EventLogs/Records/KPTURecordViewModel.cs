/*
 * Lightweight bindable row holding one event-log record for a source object; all properties are
 * plain auto-properties except the computed source name.
 */
using System;
using Grid;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class KPTURecordViewModel : ViewModelBase
    {
        public IObjectBase Source { get; set; }

        /// <summary>
        /// Outside design mode this dereferences Source, so Source must be assigned before a
        /// binding reads the name.
        /// </summary>
        public string SourceName
        {
            get
            {
                return ( IsInDesignMode ) ? "КП №1" : Source.Name;
            }
        }

        public int Index { get; set; }

        public string EventSource { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Code { get; set; }

        public string ProtocolData { get; set; }

        public int Value { get; set; }
    }
}
