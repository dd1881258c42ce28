/*
 * Builds the rows of the controller events page from each selected controller's journal file.
 * Whether the unit runs on Linux decides the file set and parser. Refresh replaces the row list,
 * resolves each selected controller through the workspace and reads the journal bytes from the
 * file cache. It fills the shared header from each journal head and adds one row per event through
 * the AddRecord overload that matches the record type. It then raises notifications for the
 * properties that depend on the list. The constructor resolves the view state outside design mode,
 * and Refresh and the visibility properties read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Journals.Utils;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Journals;
using Melnoro.ViewModel.PageViewModels.EventLogs.Records;
using Grid;
using Grid.Logic;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    /// <summary>
    /// Lists controller events for each selected controller, together with a journal header.
    /// </summary>
    public class ControllerLogViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced by a new list on each Refresh instead of being cleared, and Records hands out
        /// this instance.
        /// </summary>
        private List< ControllerLogRecordViewModel > _records;
        /// <summary>
        /// Stays null in design mode, because the constructor returns before resolving it.
        /// </summary>
        private readonly ViewModelState _viewState;
        readonly EventLogHeaderViewModel _header;

        public ControllerLogViewModel()
        {
            _records = new List< ControllerLogRecordViewModel >();
            _header  = new EventLogHeaderViewModel();

            // The designer never touches the service locator, so it can show the page without the
            // model services.
            if ( IsInDesignMode ) return;

            _viewState = Locator().GetInstance< ViewModelState >();
        }

        public void Refresh()
        {
            _records = new List< ControllerLogRecordViewModel >();

            // The workspace maps each selected object to its controller model, which is needed for
            // the generation check.
            var ws = Locator().GetInstance< Workspace >();

            // ToList takes one snapshot, so the header rule and the loop see the same controllers.
            var controllers = _viewState.SelectedObjects.Where( o => o.IsController() ).ToList();
            // The header only applies when exactly one controller is selected, although each
            // journal read still fills it.
            _header.Visible = controllers.Count == 1;

            foreach ( var controller in controllers )
            {
                try
                {
                    byte[] data;
                    // ctrl serves both the generation check and, on older units, the address-name
                    // cache.
                    var ctrl = ws.ControllerByObject(controller);
                    if ( ctrl.OnLinux() )
                    {
                        // Журнал событий КП
                        data = FileCache.ReadFileFromArchive( controller, @"/KPR/BASE/JRN/events.tgz", "events.tbl" ) ??
                               FileCache.ReadFile( controller, @"/KPR/BASE/JRN/events.tbl" );

                        // The packed archive copy is preferred, and the plain table is read only
                        // when the archive gives nothing.
                        var jrn = Valnevia.Melnoro.Journals.KpJournal.FromFile( data, false );
                        // Without a header the journal is skipped completely, even if it has
                        // items.
                        if (jrn == null || jrn.Header == null) continue;
                        _header.Fill(jrn.Header);

                        // This device object becomes the Source of every row from this controller.
                        var device = FnController.GetDeviceController( controller );

                        // Rows are sorted by Id, and only items flagged as controller events are
                        // turned into rows.
                        if ( !jrn.Items.IsNullOrEmpty() )
                            foreach ( var record in jrn.Items.OrderBy( r => r.Id ) )
                                if ( record.IsValidKPEvent )
                                    AddRecord( device, record );
                    }
                    else
                    {
                        // Журнал (вн.) событий контроллера
                        data = FileCache.ReadFile( controller, @"/TM/JRN/econt.tbl" ) ??
                               FileCache.ReadFile( controller, @"/TM/econt.tbl" );
                        // If neither location has econt.tbl, the controller adds no rows and the
                        // header is not filled from it.
                        if ( data == null ) continue;

                        var          journal = new EventJournal();
                        // Turns record addresses into device names when rows are built.
                        var          devices = new CachedDevicesJournal(ctrl);
                        // The same stream is used first for the head and then for the records, so
                        // GetHead must come before GetRecords.
                        var reader  = new System.IO.MemoryStream( data );
                        _header.Fill(journal.GetHead(reader));

                        var device = FnController.GetDeviceController( controller );
                        // Reads on from where GetHead left the stream position.
                        var records = journal.GetRecords( reader );

                        // Records are added in reverse order, the same as the older
                        // self-diagnostic journal.
                        if ( !records.IsNullOrEmpty() )
                            foreach ( var record in records.Reverse() )
                                AddRecord( device, record, devices );
                    }
                }
                catch ( Exception ex )
                {
                    // A failure is logged and the loop moves on to the next controller, and rows
                    // already added for this one stay.
                    LogManager.GetCurrentClassLogger().Error( ex, @"Сбой при обработке журнала событий контроллера для {0}", controller.Name );
                }
            }

            // Notifications are raised once, after every controller has been processed.
            RaisePropertyChanged( () => Records );
            RaisePropertyChanged( () => SourceVisible );
            RaisePropertyChanged( () => Visible );
            RaisePropertyChanged( () => AdditionalParametersVisible );
        }


        /// <summary>
        /// The flag is held only by the header, and this setter raises no change notification of
        /// its own.
        /// </summary>
        public bool DetailView
        {
            get { return _header.DetailView; }
            set { _header.DetailView = value; }
        }

        public EventLogHeaderViewModel Header
        {
            get { return _header; }
        }

        public IEnumerable< ControllerLogRecordViewModel > Records
        {
            get { return _records; }
        }

        public bool SourceVisible
        {
            // Counts controllers in the current selection, not in the one used by the last
            // Refresh.
            get { return IsInDesignMode || _viewState.SelectedObjects.Count(o => o.IsController()) > 1; }
        }

        public bool AdditionalParametersVisible
        {
            // Follows the single selected controller, whatever mix of units was loaded.
            get { return !_viewState.SelectedController.OnLinux(); }
        }

        public bool Visible
        {
            get { return _records.Any(); }
        }

        /// <summary>
        /// Rows from the Linux events journal take their type text from the controller event code
        /// and their time from the raw TimeRecord. Address and EventSource stay unset.
        /// </summary>
        private void AddRecord( IObjectBase source, Valnevia.Melnoro.Journals.KpItem record )
        {
            _records.Add
            (
                new ControllerLogRecordViewModel
                {
                    Source    = source,
                    Index     = record.Index,
                    EventType = EventCodesExtensions.ToString( record.EventKPCode ),
                    EventCode = record.Code,
                    Timestamp = TimeX.Parse4ms( record.TimeRecord )
                } 
            );
        }

        /// <summary>
        /// Error codes of 1000 and above clear bit 15 of the address, and lower codes set it,
        /// before the name lookup. Example: address 5 with code 1200 looks up 5, and with code 12
        /// it looks up 0x8005 (32773).
        /// </summary>
        private void AddRecord( IObjectBase source, Melnoro.CfgFiles.Common.EcontTbl.EcontRecord record, CachedDevicesJournal devices)
        {
            _records.Add
            (
                new ControllerLogRecordViewModel
                {
                    Source      = source,
                    Index       = record.Index,
                    Address     = devices.NameDevice((int) record.ErrorCode >= 1000 ? record.Address & 0x7FFF : record.Address | 0x8000),
                    EventSource = EventJournal.EventSource( record ),
                    EventType   = EventJournal.EventType( record ),
                    EventCode   = (int) record.ErrorCode,
                    Timestamp   = record.TimeStamp
                } 
            );
        }

        /// <summary>
        /// ServiceLocator.Current has to be configured before a view model is built outside design
        /// mode.
        /// </summary>
        private static IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }
}
