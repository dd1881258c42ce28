/*
 * Builds the rows of the tu journal for every selected controller. Refresh reads tu.tbl for each
 * Linux controller, preferring the copy inside tu.tar.gz. It fills the shared Header from the
 * journal head and hands the records, newest first, to AddRecord along with a running number.
 * AddRecord turns the record's codes into text through EventCodesExtensions and packs data1 and
 * data2 into one ProtocolData string. Controllers not on Linux add no rows, and a failure on one
 * controller is logged.
 */
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using CfgFiles.Common;
    using CfgFiles.Common.Journals.Enums;
    using CfgFiles.Common.TUTbl;
    using Grid;
    using Grid.Logic;
    using Logic;
    using Model.KP;
    using Model.Services;
    using Model.Services.Journals;
    using Melnoro.ViewModel.PageViewModels.EventLogs.Records;

    using GalaSoft.MvvmLight;

    using CommonServiceLocator;

    using NLog;

    public class KPTUViewModel : ViewModelBase
    {
        private List<KPTURecordViewModel> _records;

        private readonly ViewModelState _viewState;

        private readonly EventLogHeaderViewModel _header;

        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }

        public EventLogHeaderViewModel Header { get { return _header; } }

        public IEnumerable<KPTURecordViewModel> Records => _records;

        public bool Visible => _records.Any();

        public KPTUViewModel()
        {
            _records = new List<KPTURecordViewModel>();
            _header = new EventLogHeaderViewModel();
            if (IsInDesignMode) return;
            _viewState = Locator().GetInstance<ViewModelState>();

        }

        public bool DetailView { get { return _header.DetailView; } set { _header.DetailView = value; } }

        /// <summary>
        /// In design mode it returns true before reading _viewState, which stays null there.
        /// </summary>
        public bool SourceVisible { get { return IsInDesignMode || _viewState.SelectedObjects.Count(o => o.IsController()) > 1; } }

        private void AddRecord(IObjectBase source, KPTURecord record, CachedDevicesJournal devices,int i)
        {
            // Only the low 16 bits of data2 are used; zero drops the trailing part of
            // ProtocolData, which then ends in a period.
            var addr = record.data2 & 0xFFFF;
            // ProtocolData takes the top byte of data1 as ASDU and its low 24 bits as the address:
            // data1 0x0100002A gives ASDU = 1 and Адрес = 42, and data2 0x00050003 adds a last
            // part with 3.
            _records.Add(new KPTURecordViewModel
            {
                Source = source,
                Index = i,
                EventSource = EventCodesExtensions.ToString(record.protoSource),
                TimeStamp = record.TimeStamp,
                Code = EventCodesExtensions.ToString(record.code),
                ProtocolData = "["+EventCodesExtensions.ToString(record.protoName)+"] ASDU = "+(record.data1 >> 24).ToString()+ ", Адрес = "+ (record.data1 & 0xFFFFFF).ToString()+((addr != 0)? ", Причина = "+addr.ToString():"."),
                Value = record.value
            });

        }

        public void Refresh()
        {
            _records = new List<KPTURecordViewModel>();
            var workspace = Locator().GetInstance<Workspace>();
            var objs = _viewState.SelectedObjects.Where(o => o.IsController()).ToList();
            // Header is shown only for a single controller; with several, each Fill overwrites the
            // previous one.
            Header.Visible = objs.Count == 1;
            foreach (var obj in objs)
            {
                try
                {
                    byte[] data;
                    var controller = workspace.ControllerByObject(obj);
                    if (controller.OnLinux())
                    {
                        // The archived tu.tbl is tried first; the plain file is read only when
                        // that returns null.
                        data = FileCache.ReadFileFromArchive(obj, "/KPR/BASE/JRN/tu.tar.gz", "tu.tbl") ??
                               FileCache.ReadFile(obj, "/KPR/BASE/JRN/tu.tbl");

                        if (data == null) continue;

                        var stream = new MemoryStream(data);
                        var eventJournal = new KPTUJournal();
                        Header.Fill(eventJournal.GetHead(stream));
                        var cachedDevices = new CachedDevicesJournal(controller);
                        var device = obj.GetDeviceController();
                        var kiErecords = eventJournal.GetRecords(stream);
                        if (kiErecords.IsNullOrEmpty()) continue;
                        // Index is the position in display order starting at 1, so the newest
                        // record gets 1.
                        int i = 1;
                        foreach (var rec in kiErecords.Reverse())
                        {
                            AddRecord(device,rec,cachedDevices,i);
                            i++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex,"Сбой при обработке журнала событий ту контроллера для " + obj.Name);
                }
            }
            RaisePropertyChanged(() => Records);
            RaisePropertyChanged(() => SourceVisible);
            RaisePropertyChanged(() => Visible);
        }
    }

}
