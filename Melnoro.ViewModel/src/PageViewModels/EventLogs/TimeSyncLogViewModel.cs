/*
 * Builds the rows of the clock-correction page from each selected controller's tdiff journal.
 * Linux units go through the item journal loader, and older units go through TdiffTbl with a head
 * and typed records. Refresh replaces the row list, walks the selected controllers and adds rows
 * through the AddRecord overload that matches the record type. Afterwards it raises every
 * dependent property. Only the older-unit branch fills the shared header. The view model owns the
 * detail flag, copies it into the header, and combines it with the unit generation to decide which
 * columns are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Journals.Entries;
using Melnoro.CfgFiles.Common.Journals.Strings;
using Melnoro.CfgFiles.Common.Journals.Utils;
using Melnoro.CfgFiles.Common.TdiffTbl;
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
    /// Lists clock-correction records for each selected controller, using a different record layout
    /// for each unit generation.
    /// </summary>
    public class TimeSyncLogViewModel : ViewModelBase
    {
        /// <summary>
        /// A new list is made on each Refresh, so rows from an earlier selection never remain.
        /// </summary>
        private List< TimeSyncRecordViewModel > _records;
        private readonly ViewModelState _viewState;
        /// <summary>
        /// Backing field for DetailView. The getter ignores it in the designer.
        /// </summary>
        private          bool _detailView;
        /// <summary>
        /// One header object shared by all controllers. Each older-unit head read fills it again.
        /// </summary>
        readonly         EventLogHeaderViewModel _header;

        public TimeSyncLogViewModel()
        {
            _records = new List< TimeSyncRecordViewModel >();
            _header  = new EventLogHeaderViewModel();

            // Design mode stops here, so _viewState stays null.
            if ( IsInDesignMode ) return;

            _viewState = Locator().GetInstance< ViewModelState >();
        }

        public void Refresh()
        {
            _records = new List< TimeSyncRecordViewModel >();

            // The workspace maps each selected object to its controller model.
            var ws = Locator().GetInstance< Workspace >();

            var controllers = _viewState.SelectedObjects.Where(o => o.IsController()).ToList();
            // Shown only for a single controller. A Linux unit never fills it in this method.
            _header.Visible = controllers.Count == 1;
            foreach ( var controller in controllers )
            {
                try
                {
                    byte[] data;
                    // ctrl decides the branch and also feeds the device-name cache on older units.
                    var ctrl = ws.ControllerByObject(controller);
                    if ( ctrl.OnLinux() )
                    {
                        // Журнал коррекции времени КП
                        data = FileCache.ReadFileFromArchive( controller, @"/KPR/BASE/JRN/tdiff.tgz", "tdiff.tbl" ) ??
                                   FileCache.ReadFile( controller, @"/KPR/BASE/JRN/tdiff.tbl" );

                        // A missing file in both places skips the controller without logging.
                        if ( data == null ) continue;

                        // This device becomes the Source of every row from this controller.
                        var device     = FnController.GetDeviceController( controller );
                        // The true flag differs from the events journal read, which passes false
                        // for the same loader.
                        var syncJrn = Valnevia.Melnoro.Journals.KpJournal.FromFile( data, true );

                        // Every item becomes a row in ascending Id order, with no validity filter,
                        // unlike the events journal reads.
                        if ( syncJrn != null && !syncJrn.Items.IsNullOrEmpty() )
                            foreach ( var record in syncJrn.Items.OrderBy( r => r.Id ) )
                                AddRecord( device, record );
                    }
                    else
                    {
                        // Журнал коррекции времени контроллера
                        data = FileCache.ReadFile( controller, @"/TM/JRN/tdiff.tbl" ) ??
                               FileCache.ReadFile( controller, @"/TM/tdiff.tbl" );

                        if ( data == null ) continue;

                        // Resolves record addresses to device names in AddRecord.
                        var devices    = new CachedDevicesJournal( ctrl );
                        var journal = new TdiffTbl();

                        var reader     = new System.IO.MemoryStream( data );
                        // The head is read first, and GetRecords continues from the position it
                        // leaves.
                        var head = journal.GetHead( reader );
 
                        // A file with no readable head adds no rows and leaves the header as it
                        // was.
                        if ( head == null ) continue;
                        _header.Fill(head);

                        var device     = FnController.GetDeviceController( controller );
                        // Reads the records that follow the head in the same stream.
                        var records    = journal.GetRecords( reader );

                        // Older-unit records are listed in reverse of the file order.
                        if ( !records.IsNullOrEmpty() )
                            foreach ( var record in records.Reverse() ) AddRecord( device, record, devices );
                    }
                }
                catch ( Exception ex )
                {
                    // A failure is logged and the next controller is still read. Rows already
                    // added for this one stay.
                    LogManager.GetCurrentClassLogger().Error( ex, @"Сбой при обработке журнала коррекции времени для {0}", controller.Name );
                }
            }

            RaisePropertyChanged( () => Records );
            RaisePropertyChanged( () => SourceVisible );
            RaisePropertyChanged( () => Visible );
            RaisePropertyChanged( () => AdditionalParametersVisible );
            // MainOrDetailParametersVisible depends on AdditionalParametersVisible, so it is
            // raised here as well.
            RaisePropertyChanged( () => MainOrDetailParametersVisible);
        }

        /// <summary>
        /// Returns the list built by the last Refresh, or an empty list before the first one.
        /// </summary>
        public IEnumerable< TimeSyncRecordViewModel > Records
        {
            get
            {
                return _records;
            }
        }

        /// <summary>
        /// Linux items carry a raw time value, a source code and the shift value as stored.
        /// </summary>
        private void AddRecord( IObjectBase source, Valnevia.Melnoro.Journals.KpItem record )
        {
            string source1;
            // A known source code maps to its text. An unknown one is shown as a message with the
            // numeric code, so no lookup failure stops the row.
            var vm = new TimeSyncRecordViewModel
                        {
                            Source         = source,
                            Index          = record.Index,
                            ControllerTime = TimeX.Parse4ms( record.TimeRecord ),
                            EventSource    = SourceCodesStrings.Str.TryGetValue( ( Melnoro.CfgFiles.Common.Journals.Enums.SourceCodes )record.SourceCode, out source1 ) ? source1 : string.Format( "Неизвестный источник: {0}", record.SourceCode ),
                            ShiftValue     = record.Val
                        };

            // Only extended items carry the extra value; on other items ExtValue stays unset.
            var ex = record as KpItemExtended;
            if ( ex != null ) vm.ExtValue = ex.ValExt;

            _records.Add( vm );
        }

        /// <summary>
        /// The shift is derived from the two clock readings, not read from the file. Example:
        /// before 12:00:00.000 and after 12:00:01.250 give 1.25 s, which is 1250 ms. A clock set
        /// back gives a negative value.
        /// </summary>
        private void AddRecord( IObjectBase source, TdiffTblRecord record, CachedDevicesJournal devices )
        {
            var vm = new TimeSyncRecordViewModel
                        {
                            Source               = source,
                            Index                = record.Index,
                            Address              = devices.NameDevice(record.Address),
                            Before               = record.TimeBefore,
                            BeforeSeason         = TimeCorrectionJournal.NameSeason(record.TimeBeforeSeason),
                            After                = record.TimeAfter,
                            AfterSeason          = TimeCorrectionJournal.NameSeason(record.TimeAfterSeason),
                            ControllerTime       = record.TimeMark,
                            ControllerTimeSeason = TimeCorrectionJournal.NameSeason(record.TimeMarkSeason),
                            ShiftValue           = ( record.TimeAfter - record.TimeBefore ).TotalSeconds * 1000,
                            SoftwareVersion      = record.VerPO.ToString()
                        };

            // Records of neither subtype keep only the common fields, and their event type and
            // source stay empty.
            var recordKP = record as RecordKP;
            // RecordKP is tested first, and its border is the sync delta with a millisecond
            // suffix.
            if (recordKP != null)
            {
                vm.EventType = TimeCorrectionJournal.EventType(recordKP);
                vm.EventSource = TimeCorrectionJournal.EventSource(recordKP);
                vm.Border = recordKP.SyncEventDelta + " мс" ;
            }
            else
            {
                var recordCEE = record as RecordCEE;
                if (recordCEE != null)
                {
                    vm.EventType = TimeCorrectionJournal.EventType(recordCEE);
                    vm.EventSource = TimeCorrectionJournal.EventSource(recordCEE);
                    // Only device-clock records carry the device time and its season.
                    vm.DeviceTime = recordCEE.TimeCEE;
                    vm.DeviceTimeSeason = TimeCorrectionJournal.NameSeason(recordCEE.TimeCEESeason);
                    // A positive value means the controller mark is later than the device clock,
                    // in milliseconds.
                    vm.DiffTime = (record.TimeMark - recordCEE.TimeCEE).TotalSeconds*1000;
                    // The border text for these records comes from the journal helper instead of a
                    // raw delta.
                    vm.Border = TimeCorrectionJournal.Border(recordCEE);
                }
            }
            // The row is added whichever subtype matched.
            _records.Add(vm);
        }


        public bool SourceVisible
        {
            // Counts controllers in the current selection, so it can differ from the rows loaded.
            get { return IsInDesignMode || _viewState.SelectedObjects.Count(o => o.IsController()) > 1; }
        }
        public bool DetailView
        {
            // The getter reports true in the designer, whatever the stored flag holds.
            get
            {
                // The designer always shows the detailed columns.
                if (IsInDesignMode) return true;
                return _detailView;
            }
            set
            {
                // The equality check stops repeated change notifications, and the header view is
                // kept in step with this flag.
                if (_detailView == value) return;
                _detailView = value;
                // Copied into the header so its detail columns follow the same switch.
                _header.DetailView = value;
                RaisePropertyChanged(() => DetailView);
                // MainOrDetailParametersVisible reads DetailView, so a change here must be passed
                // on.
                RaisePropertyChanged(() => MainOrDetailParametersVisible);
            }
        }

        /// <summary>
        /// The same header instance for the page's whole lifetime. Refresh fills it in place.
        /// </summary>
        public EventLogHeaderViewModel Header
        {
            get { return _header; }
        }

        public bool Visible
        {
            // True once at least one row was loaded.
            get { return _records.Any(); }
        }

        public bool AdditionalParametersVisible
        {
            // Throws nothing special in design mode only if a selected controller exists. It
            // follows the single selected controller.
            get { return ! _viewState.SelectedController.OnLinux(); }
        }

        public bool MainOrDetailParametersVisible
        {
            // Columns are shown on newer units, or on older units only when the detailed view is
            // on.
            get { return !AdditionalParametersVisible || DetailView;}
        }

        /// <summary>
        /// ServiceLocator.Current must be set before a view model is built outside design mode.
        /// </summary>
        private static IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }
}
