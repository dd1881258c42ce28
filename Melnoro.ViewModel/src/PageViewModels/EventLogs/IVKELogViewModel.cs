/*
 * Builds the event-log rows for every selected controller from the eventsIVKE.tbl journal held in
 * the file cache. Refresh replaces the record list and reads the file for each Linux controller.
 * It fills the shared Header from the journal head and passes each record with a valid error code,
 * newest first, to AddRecord. Header is shown only when exactly one controller is selected; with
 * several, each controller's head overwrites the previous one. A failure on one controller is
 * logged and the loop goes on to the next.
 */
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using CfgFiles.Common.EcontTbl;
    using CfgFiles.Common.Wrappers.Tbl;
    using Grid;
    using Grid.Logic;
    using Model.KP;
    using Model.Services;
    using Model.Services.Journals;
    using Melnoro.ViewModel.PageViewModels.EventLogs.Records;

    using GalaSoft.MvvmLight;

    using CommonServiceLocator;

    using NLog;

    public class IVKELogViewModel : ViewModelBase
    {
        private List<ControllerLogRecordViewModel> _records;

        private readonly ViewModelState _viewState;

        private readonly EventLogHeaderViewModel _header;
        public IVKELogViewModel()
        {
            _records = new List<ControllerLogRecordViewModel>();
            _header = new EventLogHeaderViewModel();
            // In design mode _viewState stays null; SourceVisible checks IsInDesignMode first so
            // it never reads it there.
            if (IsInDesignMode) return;
            _viewState = Locator().GetInstance<ViewModelState>();
        }

        public void Refresh()
        {
            // A new list rather than a cleared one, so the enumerable bound earlier stays as it
            // was until the change notifications at the end.
            _records = new List<ControllerLogRecordViewModel>();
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
                        data = FileCache.ReadFile(obj, "/KPR/BASE/JRN/eventsIVKE.tbl");
                    if (data == null) continue;
                    var eventJournal = new EventJournal();
                    var cachedDevices = new CachedDevicesJournal(controller);

                    // GetHead and then GetRecords both read from this one stream.
                    var stream = new MemoryStream(data);
                    Header.Fill(eventJournal.GetHead(stream));
                    var device = obj.GetDeviceController();

                    var ierecords = eventJournal.GetRecords(stream);

                    if (ierecords.IsNullOrEmpty()) continue;
                    // Reverse puts the last record of the file first.
                    foreach (var rec in ierecords.Reverse())
                    {
                        if (!rec.IsValidErrorCode) continue;
                        AddRecord(device, rec, cachedDevices);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex, "Сбой при обработке журнала событий ИВКЭ для " + obj.Name);
                }
            }
            RaisePropertyChanged(() => Records);
            RaisePropertyChanged(() => SourceVisible);
            RaisePropertyChanged(() => Visible);
        }

        public bool DetailView { get { return _header.DetailView; } set { _header.DetailView = value; } }
        public EventLogHeaderViewModel Header { get { return _header; } }

        public IEnumerable<ControllerLogRecordViewModel> Records => _records;

        public bool SourceVisible { get { return IsInDesignMode || _viewState.SelectedObjects.Count(o => o.IsController()) > 1; } }

        public bool Visible => _records.Any();
    

    private void AddRecord(IObjectBase source, EcontRecord record, CachedDevicesJournal devices)
    {
        // The address looked up depends on the error code: at 1000 or above bit 15 is cleared,
        // below it bit 15 is set. For example address 0x8005 with code 1200 becomes 0x0005, and
        // address 5 with code 12 becomes 0x8005.
        _records.Add(new ControllerLogRecordViewModel
            {
                Source = source,
                Index = record.Index,
                Address = devices.NameDevice((int) record.ErrorCode >= 1000 ? record.Address & 0x7FFF : record.Address | 0x8000),
                EventSource = EventJournal.EventSource(record),
                EventType = EventJournal.EventType(record),

                EventCode = (int) record.ErrorCode,

                Timestamp = record.TimeStamp
            });
    }

        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }
}
