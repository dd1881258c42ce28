/*
 * Backs a page that edits the addressing tables of the controller currently selected in a
 * ComponentsConfigViewModel. It keeps three derived lists: the tables (active ones followed by
 * defaults), one filter component per table whose Use choice survives rebuilds, and one
 * measurement addressing row per TOI. Rows that drop out of view are moved into a hidden
 * dictionary rather than discarded, and a later refresh revives them. Controller events, table
 * property changes and filter toggles all route to UpdateTableColumns, which re-raises
 * AddressingTable, and reading that property rebuilds the table list. Commands apply defaults or
 * activity per table, copy an id, and save or load the addressing as a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Melnoro.ViewModel.PageViewModels.Addressing.Components;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;
using Melnoro.ViewModel.Utils;
using Melnoro.ViewModel.CElements;
using Grid;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.Services;
using Melnoro.Strings.Properties;
using Dialogs;
using Melnoro.CfgFiles.RAY.AddressingTableXml;
using System.Windows;
using Melnoro.Model.Iec870;
using Melnoro.Dictionary;
using Melnoro.Logic.KP.Groups;
using Melnoro.IKPBasis.ObjId;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
    /// <summary>
    /// Controller is read through Component.SelectedController on every access, so members act on
    /// whichever controller is selected at the time of the call, not one captured at construction.
    /// </summary>
    public class AddressingTablesConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Supplies the selected controller and the selected modules used by CurrentMeters.
        /// </summary>
        protected readonly ComponentsConfigViewModel Component;
        #region New

        /// <summary>
        /// Holds a key of MeasurementTypes: DefaultFilterMeasurementType (-1) means no type filter,
        /// and any other value is a SimilarGMeasurement cast to int.
        /// </summary>
        private int _filterMeasurementType;

        /// <summary>
        /// Rebuilt as a new instance by RefreshCommonMeasurementTypes, which is why
        /// MeasurementTypes raises a change notification afterwards.
        /// </summary>
        private Dictionary<int, string> _measurementTypes;

        /// <summary>
        /// Set when a visible row's activity changes while ViewOnlyActive is on, and cleared at the
        /// start of each RefreshMeasurementAddressing.
        /// </summary>
        private bool NeedUpdateMeasurements;

        /// <summary>
        /// Handlers are attached only when a controller and its Addressing exist at construction,
        /// and Cleanup detaches them under the same checks.
        /// </summary>
        public AddressingTablesConfigViewModel(ComponentsConfigViewModel component)
        {
            Title = Resources.SettingUpTables;
            Component = component;
            if (Controller != null)
            {
                Controller.ChangedChannels += Controller_ChangedChannels;
            }

            if (Controller?.Addressing != null)
            {
                Controller.Addressing.TablesChanged += Addressing_TablesChanged;
            }

            // Assigned through the field so the ViewOnlyActive setter, which would refresh the
            // rows, does not run during construction.
            _viewOnlyActive = true;
            IsEnabledTable = true;
            NeedUpdateMeasurements = true;
            NeedUpdateTables = true;
            SelectedAddressingItems = new List<MeasurementAddressingConfigViewModel>();
            RefreshCommonMeasurementTypes();
            // Written to the field after RefreshCommonMeasurementTypes, so the page starts on "all
            // types" and the setter's refresh is not triggered here.
            _filterMeasurementType = DefaultFilterMeasurementType;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            if (Controller != null)
            {
                Controller.ChangedChannels -= Controller_ChangedChannels;
            }

            if (Controller?.Addressing != null)
            {
                Controller.Addressing.TablesChanged -= Addressing_TablesChanged;
            }
        }

        /// <summary>
        /// Rebuilds the tables and then the rows each time the page is shown; the count is raised
        /// last because it is derived from MeasurementAddressing.
        /// </summary>
        public override void Show()
        {
            base.Show();
            UpdateTableColumns();
            RefreshMeasurementAddressing();
            RaisePropertyChanged(() => MeasurementAddressingCount);
        }

        internal override PageID ID
        {
            get { return PageID.AddressingTablesConfig; }
        }

        public override Grid.TagID Function
        {
            get { return Grid.TagID.AddressingTableConfig; }
        }

        /// <summary>
        /// True only when tagID equals this page's Function, so the default argument Undefined
        /// yields false.
        /// </summary>
        public override bool FunctionSupported(Grid.TagID tagID = Grid.TagID.Undefined)
        {
            return tagID == Function;
        }

        /// <summary>
        /// Intentionally empty body: navigating to an object does nothing on this page.
        /// </summary>
        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
        }

        //Блок выбора таблицы
        private bool _isEnabledTable;

        /// <summary>
        /// Gates MeasurementAddressing: while false the rows property returns null and the count
        /// reads 0, so the setter raises both properties along with its own.
        /// </summary>
        public bool IsEnabledTable
        {
            get { return _isEnabledTable; }
            set
            {
                _isEnabledTable = value;
                RaisePropertyChanged(() => IsEnabledTable);
                RaisePropertyChanged(() => MeasurementAddressing);
                RaisePropertyChanged(() => MeasurementAddressingCount);
            }
        }

        private bool _isLoading;

        /// <summary>
        /// Backed by _isLoading; UpdateTableColumns sets it true and raises its change just before
        /// raising AddressingTable.
        /// </summary>
        public bool NeedUpdateTables    /// Хак но так проще
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => NeedUpdateTables);
            }
        }

        /// <summary>
        /// Exposes this same instance as a bindable property.
        /// </summary>
        public AddressingTablesConfigViewModel DataBroadcast => this;

        /// <summary>
        /// Null when no controller is selected; only the constructor and Cleanup test for that, and
        /// the other members here use it directly.
        /// </summary>
        public Melnoro.Model.KP.Controller Controller => Component.SelectedController;

        /// <summary>
        /// A repeated value is ignored; otherwise the rows are rebuilt. That rebuild can reset the
        /// filter to -1 through RefreshCommonMeasurementTypes when the chosen type no longer
        /// occurs, which re-enters this setter.
        /// </summary>
        public int FilterMeasurementType
        {
            get { return _filterMeasurementType; }
            set
            {
                if (_filterMeasurementType == value) return;
                _filterMeasurementType = value;
                RaisePropertyChanged(() => FilterMeasurementType);
                RefreshMeasurementAddressing();
                RaisePropertyChanged(() => MeasurementAddressingCount);
            }
        }

        public IDictionary<int, string> MeasurementTypes => _measurementTypes;

        /// <summary>
        /// Builds a fresh sequence on every read, with display text formed as value, " : ",
        /// description; for example Value 3 with description "X" gives "3 : X".
        /// </summary>
        public IEnumerable<EnumElementViewModel> DataTypeIEC60870 => Controller.Addressing.DataTypeIEC60870.Select(ev => new EnumElementViewModel(
                    ev.ValueDescription, ev.Value + " : " + ev.ValueDescription, ev.OPCValue));

        private ObservableCollection<AddressingTableComponentViewModel> _componentsTableAddressing;

        public ObservableCollection<AddressingTableComponentViewModel> ComponentsTableAddressing => _componentsTableAddressing;

        private ObservableCollection<AddressingTableViewModel> _tableAddressing;

        /// <summary>
        /// Reading this rebuilds the list in place: it detaches handlers from the old items, clears
        /// the same collection instance, adds the active tables and then the defaults, and resyncs
        /// the filter components. Every AddressingTable notification therefore causes a full
        /// rebuild when a binding re-reads it.
        /// </summary>
        public ObservableCollection<AddressingTableViewModel> AddressingTable
        {
            get
            {
                if (!_tableAddressing.IsNullOrEmpty())
                {
                    foreach (var t in _tableAddressing)
                    {
                        // Default tables never had the handler attached; removing a delegate that
                        // is not attached has no effect, so one loop covers both kinds.
                        t.PropertyChanged -= Addressing_TablesChanged;
                    }
                }
                if (_tableAddressing == null)
                {
                    _tableAddressing = new ObservableCollection<AddressingTableViewModel>();
                }
                else
                {
                    _tableAddressing.Clear();
                }
                var activeAddressingTables =
                    Controller.GetActiveAddressingTables();
                if (!activeAddressingTables.IsNullOrEmpty())
                {
                    foreach (var t in activeAddressingTables)
                    {
                        var addressing = new AddressingTableViewModel(t, Controller);
                        // A property change on an active table calls UpdateTableColumns, which
                        // raises this property again and so rebuilds the list.
                        addressing.PropertyChanged += Addressing_TablesChanged;
                        _tableAddressing.Add(addressing);
                    }

                }
                // Defaults are appended after the active tables without a PropertyChanged handler,
                // so edits on them do not trigger a rebuild.
                var defaults = Controller.GetDefaultAddressingTables(true);
                if (!defaults.IsNullOrEmpty())
                {
                    foreach (var table in defaults)
                    {
                        var addressing = new AddressingTableViewModel(table, Controller);
                        _tableAddressing.Add(addressing);
                    }
                }
                // Must run after the list is filled, because it creates one filter component per
                // table in _tableAddressing.
                RefreshFilterTables();
                return _tableAddressing;
            }
        }

        public int MeasurementAddressingCount => MeasurementAddressing?.Count ?? 0;

        private const int MaxTableAddressingCount = 245;

        private ObservableCollection<MeasurementAddressingConfigViewModel> _measurementAddressing;

        /// <summary>
        /// Returns null rather than an empty collection while IsEnabledTable is false.
        /// </summary>
        public ObservableCollection<MeasurementAddressingConfigViewModel> MeasurementAddressing =>
                   _isEnabledTable ? _measurementAddressing : null;

        /// <summary>
        /// One entry per parent object or relay object, found or created by the GetUniqueSource
        /// overloads; this class only ever adds to it.
        /// </summary>
        private ObservableCollection<SourceMeasurementViewModel> _sourceMeasurements;

        public ObservableCollection<SourceMeasurementViewModel> SourceMeasurements => _sourceMeasurements;

        /// <summary>
        /// Target of the single-row commands; when it is null those commands do nothing.
        /// </summary>
        public MeasurementAddressingConfigViewModel SelectedAddressing { get; set; }

        public List<MeasurementAddressingConfigViewModel> SelectedAddressingItems { get; private set; }

        /// <summary>
        /// Синхронизация с колонками групповых параметров
        /// </summary>
        private void RefreshFilterTables()
        {
            // Collects the IDs of components the user left checked, so the choice can be carried
            // over to the rebuilt components.
            var lastIds = new HashSet<int>();
            var initFirst = _componentsTableAddressing == null;
            // True only when at least one table exists and every table is fixed.
            var filterFixed = !_tableAddressing.IsNullOrEmpty() && (!_tableAddressing.Any(t => !t.FixedTable));
            if (initFirst)
            {
                _componentsTableAddressing = new ObservableCollection<AddressingTableComponentViewModel>();
            }
            else
            {
                foreach (var t in _componentsTableAddressing)
                {
                    if (t.Use)
                    {
                        lastIds.Add(t.ID);
                    }
                    // Detached before Clear so discarded components no longer trigger table
                    // rebuilds.
                    t.ActivityChanged -= TableComponentFilter_ActivityChanged;
                }
                _componentsTableAddressing.Clear();
            }
            try
            {
                // Returning inside try still runs the finally block, so ComponentsTableAddressing
                // is announced even when there are no tables.
                if (_tableAddressing.IsNullOrEmpty())
                {
                    return;
                }
                foreach (var table in _tableAddressing)
                {
                    var component = new AddressingTableComponentViewModel(table);
                    // First build: if all tables are fixed, every one starts checked; otherwise
                    // only non-fixed tables start checked (A fixed and B not gives A off, B on).
                    // Later builds check a component only if its ID was checked before, so newly
                    // added tables start unchecked.
                    component.Use = initFirst ? (filterFixed ? table.FixedTable : !table.FixedTable) 
                            : lastIds.Any(id => id == component.ID);
                    component.ActivityChanged += TableComponentFilter_ActivityChanged;
                    _componentsTableAddressing.Add(component);
                }
            }
            finally
            {
                RaisePropertyChanged(() => ComponentsTableAddressing);
            }
        }

        /// <summary>
        /// Toggling a table in the filter rebuilds AddressingTable.
        /// </summary>
        private void TableComponentFilter_ActivityChanged(object sender, EventArgs e)
        {
            UpdateTableColumns();
        }

        /// <summary>
        /// Reconciles the rows with the controller. hsTOImeasurement starts as every visible TOI,
        /// each Add method removes the TOI it keeps or creates, and whatever remains is moved to
        /// the hidden dictionary. The finally block republishes the rows even if a step throws.
        /// </summary>
        private void RefreshMeasurementAddressing()
        {
            try
            {
                NeedUpdateMeasurements = false;
                var useFilterTypeMeas = FilterMeasurementType != DefaultFilterMeasurementType;

                if (_sourceMeasurements == null)
                {
                    _sourceMeasurements = new ObservableCollection<SourceMeasurementViewModel>();
                }
                if (_measurementAddressing == null)
                {
                    _measurementAddressing = new ObservableCollection<MeasurementAddressingConfigViewModel>();
                }

                if (_dicMeasurementAddressing == null)
                {
                    _dicMeasurementAddressing = new Dictionary<TOI, MeasurementAddressingConfigViewModel>();
                }
                if(_dicHiddenMeasurementAddressing == null)
                {
                    _dicHiddenMeasurementAddressing = new Dictionary<TOI, MeasurementAddressingConfigViewModel>();
                }
                // Both dictionaries exist at this point, so this copy holds exactly the currently
                // visible keys.
                var hsTOImeasurement = new HashSet<TOI>(_dicMeasurementAddressing.Keys?.ToArray());

                // The second argument passes the ViewOnlyActive flag, which is why toggling it
                // changes which measurements come back.
                var allMeasurements = Controller.GetAnyMeasurements(true, _viewOnlyActive);
                // When nothing is returned allGroups stays null, and RefreshCommonMeasurementTypes
                // then lists every type.
                var allGroups = allMeasurements.IsNullOrEmpty() ? null 
                    : allMeasurements.Select(i => i.GroupType().CommonGroupMeasurement()).Distinct();
                // Runs before filtering and can reset FilterMeasurementType to -1 if the current
                // type is absent from allGroups.
                RefreshCommonMeasurementTypes(allGroups);
                // Deferred query: with no filter every measurement passes, otherwise only those
                // whose common group equals the filter value; the predicate reads
                // FilterMeasurementType when it is enumerated.
                var filtered = allMeasurements.Where(i => 
                useFilterTypeMeas && i.GroupType().CommonGroupMeasurement() == (SimilarGMeasurement)FilterMeasurementType 
                    || !useFilterTypeMeas);
                if (!filtered.IsNullOrEmpty())
                {
               
                    foreach (var InOutput in filtered)
                    {
                        // Each measurement may yield two rows, one for its command TOI and one for
                        // its common TOI.
                        AddMeasurementAddressing(InOutput, ref hsTOImeasurement);
                    }
                }
                // Relay objects are added only when no type filter is set or the filter is
                // Retransmition; under any other filter they stay in the leftover set and get hidden.
                if (useFilterTypeMeas&&FilterMeasurementType!=(int)SimilarGMeasurement.Retransmition)
                {
                    // Returning from try still runs PrepareMeasurementAddressing in the finally
                    // block.
                    HideMeasurementAddressing(hsTOImeasurement);
                    return;
                }
                // Relay objects are reconciled against the same leftover set, so a relay row seen
                // again stays visible.
                var uniqueRelayAddressed = Controller.GetUniqueAddressingRelayObjects();
                foreach (var mea in uniqueRelayAddressed)
                {
                    AddRelayObject(mea, ref hsTOImeasurement);
                }
                HideMeasurementAddressing(hsTOImeasurement);
            }
            finally
            {
                PrepareMeasurementAddressing();
            }
        }

        /// <summary>
        /// Copies the visible dictionary into the bound collection, keeping the same collection
        /// instance, in dictionary enumeration order. It then forces a full garbage collection
        /// every time the rows are rebuilt.
        /// </summary>
        private void PrepareMeasurementAddressing()
        {
            if (_measurementAddressing == null)
            {
                _measurementAddressing =
                    new ObservableCollection<MeasurementAddressingConfigViewModel>();
            }
            else
            {
                _measurementAddressing.Clear();
            }
            foreach (var t in _dicMeasurementAddressing.Values)
            {
                _measurementAddressing.Add(t);
            }
            RaisePropertyChanged(() => SourceMeasurements);
            RaisePropertyChanged(() => MeasurementAddressing);
            GC.Collect();
        }

        private bool _viewOnlyActive;

        /// <summary>
        /// Toggling rebuilds the tables, then the rows, because the flag changes which measurements
        /// the controller returns.
        /// </summary>
        public bool ViewOnlyActive
        {
            get { return _viewOnlyActive; }
            set
            {
                if (value == _viewOnlyActive)
                {
                    return;
                }
                _viewOnlyActive = value;
                UpdateTableColumns();
                RaisePropertyChanged(() => ViewOnlyActive);
                RefreshMeasurementAddressing();
                RaisePropertyChanged(() => MeasurementAddressingCount);
            }
        }

        private ICommand _setDefaultValueCommand;

        /// <summary>
        /// The command parameter is the table id handed to the selected row's SetDefaultAddress.
        /// </summary>
        public ICommand SetDefaultValueCommand => _setDefaultValueCommand ??
                                                  (_setDefaultValueCommand = new MelnoroCommand<int>(SetDefaultAddressMeasure));

        private ICommand _copyOIDMEasureCommand;

        public ICommand CopyOIDMEasureCommand => _copyOIDMEasureCommand ??
                                                 (_copyOIDMEasureCommand = new MelnoroCommand(CopyOIDMEasure));

        /// <summary>
        /// Resolved from the service locator on every read rather than cached.
        /// </summary>
        public ICommand ViewReportCommand => Service.GetInstance<ServiceViewModel>().ReportAddressCommand;

        private ICommand _saveAddressingToCommand;

        public ICommand SaveAddressingToCommand => _saveAddressingToCommand ??
                                           (_saveAddressingToCommand = new MelnoroCommand(SaveAddressing));

        private void SetDefaultAddressMeasure(int tableId)
        {
            if (SelectedAddressing == null)
            {
                return;
            }

            SelectedAddressing.SetDefaultAddress(tableId);
        }

        private void CopyOIDMEasure()
        {
            if (SelectedAddressing == null)
            {
                return;
            }
            // Copies the selected row's UniqueOID in numeric string form.
            Clipboard.SetText(SelectedAddressing.UniqueOID.ToStringNumeric());
        }

        /// <summary>
        /// Serializes the whole controller's addressing with AddressingTableXml and writes the
        /// bytes, replacing an existing file. A cancelled dialog and any exception both end in the
        /// same "not saved" message with no detail.
        /// </summary>
        private void SaveAddressing()
        {
            var unswer = Dialogs.Service.SaveFileDialogService("Файл адресации таблиц (*.taddr)|*.taddr", false, true, "table_addr.taddr",
                "Выберите полный путь для сохранения файла адресации таблиц");
            if (!unswer.Confirmed)
            {
                DialogServiceExtentions.MessageBox("Файл адресации не был сохранен", "Сохранение адресации");
                return;
            }
            var path = unswer.FileName;
            try
            {
                var addrToml = new AddressingTableXml();
                var bModel = addrToml.FromModel(Controller, true);
               System.IO.File.WriteAllBytes(path, bModel);
            }
            catch (Exception)
            {
                DialogServiceExtentions.MessageBox("Файл адресации не был сохранен", "Сохранение адресации");
            }
        }

        private ICommand _loadAddressingFromCommand;

        public ICommand LoadAddressingFromCommand => _loadAddressingFromCommand ??
                                           (_loadAddressingFromCommand = new MelnoroCommand(LoadAddressing));

        /// <summary>
        /// Reads the file, checks that it parses, replaces the controller's tables, and then
        /// refreshes tables and rows in the same order as the ViewOnlyActive setter.
        /// </summary>
        private void LoadAddressing()
        {
            var unswer = Dialogs.Service.OpenFileDialogService("Файл адресации таблиц (*.taddr)|*.taddr", true, true, "*.taddr", false,
                "Выберите файл адресации таблиц");
            if (!unswer.Confirmed)
            {
                DialogServiceExtentions.MessageBox("Файл адресации не был загружен", "Загрузка адресации");
                return;
            }

            try
            {
                var bFilebuffer = System.IO.File.ReadAllBytes(unswer.FileName);
                var addrToml = new AddressingTableXml();
                // The file is parsed before the existing tables are cleared, so content that cannot
                // be parsed leaves the current addressing as it was.
                addrToml.ToModel(bFilebuffer);
                // The next call runs with the tables already cleared, so an exception thrown by it
                // reaches the catch block after the old tables are gone.
                Controller.Addressing.ClearTables();
                addrToml.ToModel(Controller, bFilebuffer);
                UpdateTableColumns();
                RaisePropertyChanged(() => ViewOnlyActive);
                RefreshMeasurementAddressing();
                RaisePropertyChanged(() => MeasurementAddressingCount);
            }
            catch (Exception)
            {
                DialogServiceExtentions.MessageBox("Файл адресации не был загружен", "Загрузка адресации");
            }
        }

        private ICommand _setDefaultTypeForTableCommand;
        private ICommand _setDefaultValueForTableCommand;
        private ICommand _activateForTableCommand;
        private ICommand _deactivateForTableCommand;

        public ICommand SetDefaultTypeForTableCommand =>
            _setDefaultTypeForTableCommand ?? (_setDefaultTypeForTableCommand = new MelnoroCommand<SelectedSourceForTable>(SetDefaultTypeForTable));

        public ICommand SetDefaultValueForTableCommand =>
            _setDefaultValueForTableCommand ?? (_setDefaultValueForTableCommand = new MelnoroCommand<SelectedSourceForTable>(SetDefaultValueForTable));


        public ICommand ActivateForTableCommand =>
            _activateForTableCommand ?? (_activateForTableCommand = new MelnoroCommand<SelectedSourceForTable>(ActivateForTable));

        public ICommand DeactivateForTableCommand =>
            _deactivateForTableCommand ?? (_deactivateForTableCommand = new MelnoroCommand<SelectedSourceForTable>(DeactivateForTable));

        /// <summary>
        /// A null pair or a negative TableId is ignored. A null Source applies the default to every
        /// row, otherwise only to rows of that source. Only the rows currently in
        /// _measurementAddressing are touched, not hidden ones.
        /// </summary>
        private void SetDefaultValueForTable(SelectedSourceForTable selectedPair)
        {
            if (selectedPair == null || selectedPair.TableId<0)
            {
                return;
            }
            foreach (var t in _measurementAddressing)
            {
                if (selectedPair.Source==null || t.Source == selectedPair.Source)
                {
                    t.SetDefaultAddress(selectedPair.TableId);
                }
            }
        }
        /// <summary>
        /// Uses the same selection rules as SetDefaultValueForTable, but resets the type rather
        /// than the address.
        /// </summary>
        private void SetDefaultTypeForTable(SelectedSourceForTable selectedPair)
        {
            if (selectedPair == null || selectedPair.TableId < 0)
            {
                return;
            }
            foreach (var t in _measurementAddressing)
            {
                if (selectedPair.Source == null || t.Source == selectedPair.Source)
                {
                    t.SetDefaultType(selectedPair.TableId);
                }
            }
        }

        /// <summary>
        /// Writes the flag into each matching row's ActivityAddressing at index TableId, selecting
        /// rows the same way as the default commands.
        /// </summary>
        private void ChangeActivityForMeasurementsBy(SelectedSourceForTable selectedPair, bool activity)
        {
            if (selectedPair == null || selectedPair.TableId < 0)
            {
                return;
            }
            foreach (var t in _measurementAddressing)
            {
                if (selectedPair.Source == null || t.Source == selectedPair.Source)
                {
                    t.ActivityAddressing[selectedPair.TableId] = activity;
                }
            }
        }

        private void ActivateForTable(SelectedSourceForTable selectedPair)
        {
            ChangeActivityForMeasurementsBy(selectedPair, true);
        }

        private void DeactivateForTable(SelectedSourceForTable selectedPair)
        {
            ChangeActivityForMeasurementsBy(selectedPair, false);
        }

        private const int DefaultFilterMeasurementType = -1;

        /// <summary>
        /// Keeps the selected modules that are AgentMeter instances whose Device is a Meter and
        /// returns those devices. The result is an empty list when there are none.
        /// </summary>
        protected IEnumerable<Meter> CurrentMeters
        {
            get
            {
                var listMeters = new List<Meter>();
                var agDevices = Component.SelectedModules.GetModule().Where(ag => ag is AgentDevice).Distinct();
                if (agDevices != null && agDevices.Any())
                {
                    var agMeters = agDevices.Where(ag =>
                        ag is AgentMeter agM &&
                        ((AgentDevice)agM).Device is Meter).Distinct();
                    if (agMeters != null && agMeters.Any())
                    {
                        listMeters.AddRange(agMeters.Select(ag => ((AgentDevice)(ag as AgentMeter)).Device as Meter));
                    }
                }
                return listMeters;
            }
        }

        /// <summary>
        /// Visible rows keyed by TOI and the source for MeasurementAddressing. A TOI is held in at
        /// most one of this and the hidden dictionary, because every move removes it from the
        /// other.
        /// </summary>
        private Dictionary<TOI, MeasurementAddressingConfigViewModel> _dicMeasurementAddressing;


        /// <summary>
        /// Adds a row of Command type for inputs that have a command TOI. The TOI is first removed
        /// from the leftover set so an existing row stays visible. A hidden row is revived by
        /// reattaching its handler, calling Init and moving it back; otherwise a new row is
        /// created.
        /// </summary>
        private void AddMeasurementAddressingWithCommandAddress(InputOutput input, ref HashSet<TOI> toDeleteTOI)
        {
            if (input == null || input.GetUniqueToiCommand() == null)
            {
                return;
            }

            var source = GetUniqueSource(input);
            var toiCommand = input.GetUniqueToiCommand();
            toDeleteTOI?.Remove(toiCommand);
            if (_dicMeasurementAddressing.ContainsKey(toiCommand))
            {
                return;
            }
            if (_dicHiddenMeasurementAddressing.TryGetValue(toiCommand, out var oldMeas))
            {
                oldMeas.ActiveChanged += Measurement_ActiveAnyChanged;
                oldMeas.Init();
                _dicMeasurementAddressing.Add(toiCommand, oldMeas);
                _dicHiddenMeasurementAddressing.Remove(toiCommand);

                return;
            }
            var newMeasurement = new MeasurementAddressingConfigViewModel(input, source, 
                ExtensionsIoa.TOIType.Command);
            newMeasurement.ActiveChanged += Measurement_ActiveAnyChanged;
            _dicMeasurementAddressing.Add(toiCommand, newMeasurement);
        }

        /// <summary>
        /// Returns the source entry for the input's parent, creating and registering one the first
        /// time, so rows of the same parent share one source.
        /// </summary>
        private SourceMeasurementViewModel GetUniqueSource(InputOutput input)
        {
            var source = _sourceMeasurements.FirstOrDefault(s => s.SourceObject == input.Parent)
                         ?? new SourceMeasurementViewModel(input.Parent);
            if (_sourceMeasurements.FirstOrDefault(s => s.SourceObject == input.Parent) == null)
            {
                _sourceMeasurements.Add(source);
            }

            return source;
        }
        /// <summary>
        /// The source is resolved before the command row is added, so both rows of an input use the
        /// same entry; the common TOI then follows the same keep, revive or create steps.
        /// </summary>
        private void AddMeasurementAddressing(InputOutput input, ref HashSet<TOI> toDeleteTOI)
        {
            if (input == null)
            {
                return;
            }

            var source = GetUniqueSource(input);
            AddMeasurementAddressingWithCommandAddress(input, ref toDeleteTOI);
            var toi = input.GetToi();
            toDeleteTOI?.Remove(toi);
            if (_dicMeasurementAddressing.ContainsKey(toi))
            {
                return;
            }
            if (_dicHiddenMeasurementAddressing.TryGetValue(toi, out var oldMeas))
            {
                oldMeas.ActiveChanged += Measurement_ActiveAnyChanged;
                oldMeas.Init();
                _dicMeasurementAddressing.Add(toi, oldMeas);
                _dicHiddenMeasurementAddressing.Remove(toi);

                return;
            }
            var newMeasurement = new MeasurementAddressingConfigViewModel(input, source, 
                ExtensionsIoa.TOIType.Common);
            newMeasurement.ActiveChanged += Measurement_ActiveAnyChanged;
            _dicMeasurementAddressing.Add(toi, newMeasurement);
        }

        /// <summary>
        /// Same lookup as the input overload, keyed by the relay object itself instead of a parent.
        /// </summary>
        private SourceMeasurementViewModel GetUniqueSource(RetransmissionInputOutputAddressing relay)
        {
            var source = _sourceMeasurements.FirstOrDefault(s => s.RetransmissionInputAddressing == relay)
            ?? new SourceMeasurementViewModel(relay);
            if (_sourceMeasurements.FirstOrDefault(s => s.RetransmissionInputAddressing == relay) == null)
            {
                _sourceMeasurements.Add(source);
            }

            return source;
        }

        /// <summary>
        /// Relay rows get no ActiveChanged handler, which matches HideMeasurementAddressing
        /// skipping the detach for rows with IsRetransmission set.
        /// </summary>
        private void AddRelayObject(RetransmissionInputOutputAddressing relayMeasurement, ref HashSet<TOI> toDeleteTOI)
        {
            var source = GetUniqueSource(relayMeasurement);
            var toi = relayMeasurement.UniqueTOI;
            toDeleteTOI?.Remove(toi);
            if (_dicMeasurementAddressing.ContainsKey(toi))
            {
                return;
            }
            if (_dicHiddenMeasurementAddressing.TryGetValue(toi, out var oldMeas))
            {
                oldMeas.Init();
                _dicMeasurementAddressing.Add(toi, oldMeas);
                _dicHiddenMeasurementAddressing.Remove(toi);

                return;
            }
            var newMeasurement = new MeasurementAddressingConfigViewModel(Controller, source);
            _dicMeasurementAddressing.Add(toi, newMeasurement);
        }

        /// <summary>
        /// Rows taken out of view, kept so the same objects are reused if their TOI comes back.
        /// </summary>
        private Dictionary<TOI, MeasurementAddressingConfigViewModel> _dicHiddenMeasurementAddressing;
        /// <summary>
        /// For each leftover TOI that is still visible, the row is cleaned up, its activity handler
        /// removed for non-relay rows, and the row moved to the hidden dictionary. TOIs that are
        /// not visible are skipped.
        /// </summary>
        private void HideMeasurementAddressing(IEnumerable<TOI> toiMeasurements)
        {
            if (toiMeasurements.IsNullOrEmpty())
            {
                return;
            }
            if (_dicHiddenMeasurementAddressing == null)
            {
                _dicHiddenMeasurementAddressing = new Dictionary<TOI, MeasurementAddressingConfigViewModel>();
            }
            foreach (var t in toiMeasurements)
            {
                if (_dicMeasurementAddressing.TryGetValue(t, out var meas))
                {
                    meas.Cleanup();
                    if(!meas.IsRetransmission)
                    meas.ActiveChanged -= Measurement_ActiveAnyChanged;
                    _dicHiddenMeasurementAddressing.Add(t, meas);
                    _dicMeasurementAddressing.Remove(t);
                }
            }
        }

        private void Addressing_TablesChanged(object sender, EventArgs e)
        {
            UpdateTableColumns();
        }

        private void Controller_ChangedChannels(object sender, Melnoro.Model.KP.Channels.ChannelKPEventArg e)
        {
            UpdateTableColumns();
        }

        /// <summary>
        /// Only marks that a refresh is needed, and only while ViewOnlyActive is on; it does not
        /// rebuild the rows.
        /// </summary>
        private void Measurement_ActiveAnyChanged(object sender, EventArgs e)
        {
            if (ViewOnlyActive)
            {
                NeedUpdateMeasurements = true;
            }
        }

        /// <summary>
        /// Central trigger for a table rebuild: the raised AddressingTable notification makes its
        /// getter rebuild the list when a binding re-reads it.
        /// </summary>
        private void UpdateTableColumns()
        {
            NeedUpdateTables = true;
            RaisePropertyChanged(() => AddressingTable);
        }
        /// <summary>
        /// Creates a new dictionary with "All" at -1 and every similar group except Undefined,
        /// limited to includeTypes when that is non-empty. For example, includeTypes {A} gives {-1:
        /// All, A}. If the current filter is then missing, it is reset to -1 through the setter,
        /// which refreshes the rows.
        /// </summary>
        private void RefreshCommonMeasurementTypes(IEnumerable<SimilarGMeasurement> includeTypes = null)
        {
            if (_measurementTypes != null)
            {
                // The old instance is emptied before being replaced, so any holder of the previous
                // reference sees an empty dictionary.
                _measurementTypes.Clear();
            }
            _measurementTypes = new Dictionary<int, string>();
            var all = includeTypes.IsNullOrEmpty();
            _measurementTypes[DefaultFilterMeasurementType] = global::Common.Strings.Properties.Resources.All;
            foreach (var el in GMeasExtension.SimilarGroupNames)
            {
                if (el.Key == SimilarGMeasurement.Undefined) continue;
                if (all || includeTypes.Contains(el.Key))
                    _measurementTypes[(int)el.Key] = el.Value;
            }
            RaisePropertyChanged(() => MeasurementTypes);
            if (FilterMeasurementType != DefaultFilterMeasurementType)
            {
                if (!_measurementTypes.Any(d => d.Key == FilterMeasurementType))
                {
                    FilterMeasurementType = DefaultFilterMeasurementType;
                }
            }
        }

        #endregion New
    }
}
