/*
 * Holds one time-synchronisation record for display and formats its millisecond values as readable
 * text. ValueStr chooses between two values for the shift: once ExtValue has been assigned, it is
 * used; otherwise ShiftValue is formatted. DiffTimeStr formats DiffTime in the same way.
 */
using System;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.ViewModel.PageViewModels.EventLogs.Records
{
    public class TimeSyncRecordViewModel: ViewModelBase
    {
        private long _extValue;

        public IObjectBase Source { get; set; }

        public string SourceName
        {
            get { return IsInDesignMode ? "КП №1" : Source.Name; }
        }

        public int Index { get; set; }
        
        public string Address { get; set; }
        public DateTime Before { get; set; }
        public string BeforeSeason { get; set; }
        public DateTime After { get; set; }
        public string AfterSeason { get; set; }
        public double ShiftValue { get; set; }
        public bool IsExtendedValue { get; private set; }
        public long ExtValue
        {
            get { return _extValue; }
            set
            {
                // Assigning ExtValue, even zero, marks the record as extended. Nothing clears the
                // flag afterwards, so later ShiftValue changes no longer affect ValueStr.
                IsExtendedValue = true;
                _extValue = value;
            }
        }
        public string ValueStr
        {
            // The cast to long drops the fraction, so 1500.9 ms is formatted as 1500.
            get { return IsExtendedValue ? ExtValue.GetInHumanRepresentationFromMs() : ((long) ShiftValue).GetInHumanRepresentationFromMs(); }
            
        }
        public DateTime ControllerTime { get; set; }
        public string ControllerTimeSeason { get; set; }
        public DateTime DeviceTime { get; set; }
        public string DeviceTimeSeason { get; set; }
        public double DiffTime { get; set; }
        public string DiffTimeStr { get { return ((long)DiffTime).GetInHumanRepresentationFromMs(); }}
        public string EventType { get; set; }
        public string EventSource { get; set; }
        public string Border { get; set; }
        public string SoftwareVersion { get; set; }
    }
}
