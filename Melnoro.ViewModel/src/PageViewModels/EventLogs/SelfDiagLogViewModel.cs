/*
 * Builds the self-diagnostics log shown for the controllers among the currently selected objects.
 * Refresh rebuilds the whole record list: each controller is read either from its event journal or
 * from its CSV diagnostic files. Each controller's entries are mapped through one of two AddRecord
 * overloads. After the list is built, change notifications are raised for the list and the
 * visibility flags. Errors in one controller's files are logged and do not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Journals.Utils;
using Melnoro.CfgFiles.DiagCsv;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Journals;
using Melnoro.ViewModel.PageViewModels.EventLogs.Records;
using Grid;
using Grid.Logic;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    public class SelfDiagLogViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced wholesale on each refresh rather than mutated in place, so the view only sees
        /// the new rows through the property-change notifications.
        /// </summary>
        private List< SelfDiagLogRecordViewModel > _records;
        private readonly ViewModelState _viewState;

        public SelfDiagLogViewModel()
        {
            _records = new List< SelfDiagLogRecordViewModel >();

            // In design mode the shared view state is never resolved and remains null.
            if ( IsInDesignMode ) return;

            _viewState = Locator().GetInstance< ViewModelState >();
        }

        public void Refresh()
        {
            _records = new List< SelfDiagLogRecordViewModel >();

            var ws = Locator().GetInstance< Workspace >();

            // ToList takes a snapshot of the selection, and objects that are not controllers are
            // skipped.
            foreach ( var controller in _viewState.SelectedObjects.Where( o => o.IsController() ).ToList() ) 
            {
                try
                {
                    // Controllers reporting OnLinux use the event journal, preferring the archived
                    // table and falling back to the plain file when the archive read yields null.
                    if ( ws.ControllerByObject( controller ).OnLinux() )
                    {
                        // Журнал событий КП
                        var data = FileCache.ReadFileFromArchive( controller, @"/KPR/BASE/JRN/events.tgz", "events.tbl" ) ??
                                   FileCache.ReadFile( controller, @"/KPR/BASE/JRN/events.tbl" );

                        var eventsJrn = Valnevia.Melnoro.Journals.KpJournal.FromFile( data, false );
                        var device = FnController.GetDeviceController( controller );

                        // Records are ordered by Id, and only those flagged as valid
                        // self-diagnostic events become rows.
                        if ( eventsJrn != null && !eventsJrn.Items.IsNullOrEmpty() )
                            foreach ( var record in eventsJrn.Items.OrderBy( r => r.Id ) )
                                if ( record.IsValidSelfDiagEvent )
                                    AddRecord( device, record );
                    }
                    else
                    {
                        // Журнал диагностики контроллера
                        var diag = FileCache.ReadFile( controller, @"/TM/JRN/diag.csv" );
                        var bak = FileCache.ReadFile( controller, @"/TM/JRN/diag.csv.bak" );

                        // If the primary CSV is missing, both the file and its backup are taken
                        // from the alternate folder. If that folder also lacks the CSV, the
                        // controller contributes nothing.
                        if ( diag == null )
                        {
                            diag = FileCache.ReadFile( controller, @"/TM/diag.csv" );
                            bak = FileCache.ReadFile( controller, @"/TM/diag.csv.bak" );

                            if ( diag == null ) continue;
                        }

                        var journal = new DiagCsv();

                        // Without a backup file, the backup set is an empty array, so the offset
                        // below becomes zero.
                        var recordsBak = bak != null
                                             ? journal.GetRecords( new System.IO.MemoryStream( bak ) ).ToArray()
                                             : new DiagCsvRecord[ 0 ];
                        var records = journal.GetRecords( new System.IO.MemoryStream( diag ) ).ToArray();

                        var maxIndex  = Math.Max( records.Count(), recordsBak.Count() );
                        // This shifts the current file's indices above every backup index. For
                        // example, with 150 current rows and 40 backup rows, maxIndex is 150. It
                        // has three digits, so the offset is 10^4 = 10000, and current rows are
                        // numbered from 10000 upward.
                        var offset    = recordsBak.Any() ? (int) Math.Pow( 10, maxIndex.ToString().Length + 1 ) : 0;
                        var device    = FnController.GetDeviceController( controller );

                        // Current rows are added before backup rows, and each file is reversed, so
                        // later CSV lines come first.
                        foreach ( var record in records.AsEnumerable().Reverse() ) AddRecord( device, record, offset );
                        foreach ( var record in recordsBak.AsEnumerable().Reverse() ) AddRecord( device, record );
                    }
                }
                catch ( Exception ex )
                {
                    // Rows already added for this controller before the failure stay in the list.
                    LogManager.GetCurrentClassLogger().Error( ex, @"Сбой при обработке журнала событий контроллера для {0}", controller.Name );
                }
            }

            // The property notifications are needed because the list object itself was replaced.
            RaisePropertyChanged( () => Records );
            RaisePropertyChanged( () => SourceVisible );
            RaisePropertyChanged( () => Visible );
            RaisePropertyChanged( () => AdditionalParametersVisible );
        }

        public IEnumerable< SelfDiagLogRecordViewModel > Records
        {
            get { return _records; }
        }

        public bool SourceVisible
        {
            // The source column is shown only when more than one controller is selected.
            get { return IsInDesignMode || _viewState.SelectedObjects.Count(o => o.IsController()) > 1; }
        }

        public bool Visible
        {
            get { return _records.Any(); }
        }

        public bool AdditionalParametersVisible
        {
            get { return !_viewState.SelectedController.OnLinux(); }
        }

        /// <summary>
        /// Journal entries keep their own index, carry no event source, and take their time from
        /// the raw record value parsed by TimeX.
        /// </summary>
        private void AddRecord( IObjectBase source, Valnevia.Melnoro.Journals.KpItem record )
        {
            _records.Add
            (
                new SelfDiagLogRecordViewModel
                {
                    Source    = source,
                    Index     = record.Index,
                    EventType = EventCodesExtensions.ToString( record.EventSelfDiagCode, record.CodeData ),
                    EventCode = record.Code,
                    Timestamp = TimeX.Parse4ms( record.TimeRecord )
                } 
            );
        }

        /// <summary>
        /// The offset defaults to zero, so backup-file rows keep their original indices.
        /// </summary>
        private void AddRecord( IObjectBase source, DiagCsvRecord record, int offset = 0 )
        {
            _records.Add
            (
                new SelfDiagLogRecordViewModel
                {
                    Source      = source,
                    Index       = offset + record.Index,
                    EventSource = DiagControllerJournal.EventSource( record ),
                    EventType   = DiagControllerJournal.EventType( record ),
                    EventCode   = (int) record.Code,
                    Timestamp   = record.TimeStamp
                } 
            );
        }

        private static IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
    }
}
