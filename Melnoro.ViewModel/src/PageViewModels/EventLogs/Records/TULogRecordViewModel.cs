/*
 * Bindable row for one command-log record; the values are plain settable text and time fields,
 * with a read-only display name taken from the source object.
 */
using System;
using Grid;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class TULogRecordViewModel : ViewModelBase
    {
        public IObjectBase Source { get; set; }

        /// <summary>
        /// In design mode it returns a fixed literal, and otherwise Source.Name, which requires
        /// Source to be non-null.
        /// </summary>
        public string SourceName
        {
            get
            {
                return IsInDesignMode ? "КП №1" : Source.Name;
            }
        }

        public int Index { get; set; }

        public DateTime Time { get; set; }

        public string SourceItem { get; set; }

        public string KeyDu { get; set; }

        public string Event { get; set; }

        public string Command { get; set; }

        public string Object { get; set; }

        public string Value { get; set; }
    }
}
