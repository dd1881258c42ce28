/*
 * Builds time-correction rows for every selected controller from the tdiffIVKE.tbl journal in the
 * file cache. Refresh follows the same steps as the event log: a new list, Linux controllers only,
 * the head into the shared Header, records newest first through AddRecord, then change
 * notifications. AddRecord fills the fields every record has, then adds event type, source and
 * border according to the record's runtime type. Unlike the other logs, DetailView keeps its own
 * field and passes each change on to the header.
 */
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using CfgFiles.Common.TdiffTbl;
    using Grid;
    using Grid.Logic;
    using Model.KP;
    using Model.Services;
    using Model.Services.Journals;
    using Melnoro.ViewModel.PageViewModels.EventLogs.Records;

    using GalaSoft.MvvmLight;

    using CommonServiceLocator;

    using NLog;

    public class IVKETimeSyncLogViewModel : ViewModelBase
    {
        private List<TimeSyncRecordViewModel> _records;
        private readonly ViewModelState _viewState;
        private bool _detailView;
        private readonly EventLogHeaderViewModel _header;
        public IVKETimeSyncLogViewModel()
        {
            _records = new List<TimeSyncRecordViewModel>();
            _header = new EventLogHeaderViewModel();
            if (IsInDesignMode) return;
            // Design mode stops here, so _viewState is null and Refresh cannot run in the
            // designer.
            _viewState = Locator().GetInstance<ViewModelState>();
        }

        public void Refresh()
        {
            _records = new List<TimeSyncRecordViewModel>();
            var workspace = Locator().GetInstance<Workspace>();
            var objs = _viewState.SelectedObjects.Where(o => o.IsController()).ToList();
            Header.Visible = objs.Count == 1;
            foreach (var obj in objs)
            {
                try
                {
                    byte[] data = null;
                    Controller controller = workspace.ControllerByObject(obj);
                    if (controller.OnLinux())
                        data = FileCache.ReadFile(obj, "/KPR/BASE/JRN/tdiffIVKE.tbl");
                    if (data == null) continue;
                    var devices = new CachedDevicesJournal(controller);
                    var tdiff = new TdiffTbl();

                    var stream = new MemoryStream(data);
                    var head = tdiff.GetHead(stream);
                    // A missing head skips the controller before the Header is touched.
                    if(head == null) continue;

                    Header.Fill(head);
                    var device = obj.GetDeviceController();
                    var records = tdiff.GetRecords(stream);

                    if (records.IsNullOrEmpty()) continue;
                    foreach (var rec in records.Reverse())
                    {
                        AddRecord(device, rec, devices);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex, "Сбой при обработке журнала коррекции времени ИВКЭ для " + obj.Name);
                }
            }
            RaisePropertyChanged(() => Records);
            RaisePropertyChanged(() => SourceVisible);
            RaisePropertyChanged(() => Visible);
        }
        public IEnumerable<TimeSyncRecordViewModel> Records => _records;

        private void AddRecord(IObjectBase source, TdiffTblRecord record, CachedDevicesJournal devices)
        {
            // ShiftValue is the jump in milliseconds: before 12:00:00.000 and after 12:00:01.250
            // give 1250, and a clock moved back gives a negative value.
            var rec = new TimeSyncRecordViewModel
                {
                    Source = source,
                    Index = record.Index,
                    Address = devices.NameDevice(record.Address),

                    Before = record.TimeBefore,
                    BeforeSeason = TimeCorrectionJournal.NameSeason(record.TimeBeforeSeason),

                    After = record.TimeAfter,
                    AfterSeason = TimeCorrectionJournal.NameSeason(record.TimeAfterSeason),

                    ControllerTime = record.TimeMark,
                    ControllerTimeSeason = TimeCorrectionJournal.NameSeason(record.TimeMarkSeason),

                    ShiftValue = (record.TimeAfter - record.TimeBefore).TotalSeconds * 1000.0,
                    SoftwareVersion = record.VerPO.ToString()
                };
            // A record that is neither RecordKP nor RecordCEE is added with only the common
            // fields, so its event type, source and border stay unset.
            var recordKP = record as RecordKP;
            if (recordKP != null)
            {
                rec.EventType = TimeCorrectionJournal.EventType(recordKP);
                rec.EventSource = TimeCorrectionJournal.EventSource(recordKP);
                // The delta is shown as text followed by a unit suffix, so 500 becomes "500 мс".
                rec.Border = recordKP.SyncEventDelta.ToString() + " мс";
            }
            else
            {
                var recordCee = record as RecordCEE;
                if (recordCee != null)
                {
                    rec.EventType = TimeCorrectionJournal.EventType(recordCee);
                    rec.EventSource = TimeCorrectionJournal.EventSource(recordCee);

                    rec.DeviceTime = recordCee.TimeCEE;
                    rec.DeviceTimeSeason = TimeCorrectionJournal.NameSeason(recordCee.TimeCEESeason);

                    // DiffTime is the controller's time mark minus the device time, in
                    // milliseconds: a mark of 10:00:02.000 against a device time of 10:00:00.500
                    // gives 1500, positive when the device is behind.
                    rec.DiffTime = (recordCee.TimeMark - recordCee.TimeCEE).TotalSeconds * 1000.0;
                    rec.Border = TimeCorrectionJournal.Border(recordCee);
                }
            }
            _records.Add(rec);
        }

        /// <summary>
        /// True when more than one controller is selected; in design mode it returns true without
        /// touching the null _viewState.
        /// </summary>
        public bool SourceVisible { get { return IsInDesignMode || _viewState.SelectedObjects.Count(o => o.IsController()) > 1; } }

        public bool DetailView
        {
            get
            {
                // The designer always sees the detail view.
                if (IsInDesignMode)
                    return true;

                return _detailView;
            }
            set
            {
                // An unchanged value raises no notification and leaves the header as it is.
                if (_detailView == value)
                    return;

                _detailView = value;
                _header.DetailView = value;
                RaisePropertyChanged(() => DetailView);
            }
        }
        public EventLogHeaderViewModel Header { get { return _header; } }

        public bool Visible => _records.Any();

        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }

}
