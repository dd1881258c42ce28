/*
 * Shows a table of meters for the controllers selected in the workspace, with one
 * MetersViewTableRow per meter and a nested MeterReadingViewTableRow per reading, and keeps it
 * current from a live data collector. When collecting is allowed and the page is selected, Start
 * subscribes to a collector from CurrentDataService for the first selected AgentController. Each
 * collector notification, throttled by DataPauseInSeconds, rebuilds the MeteringViewModel list
 * from the data cache and pushes statuses and readings into the rows. Stop undoes the
 * subscription. Start and Stop share _currentController, _unsubscribe and _meterings under the
 * _guard lock, and a selection change runs Stop and then Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services.Data;
using Melnoro.ViewModel.Messages;
using Common.Strings;
using Melnoro.Strings;

namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    using Strings = Melnoro.Strings.Properties.Resources;
    using Resources = global::Common.Strings.Properties.Resources;

    /// <summary>
    /// Page view model for the meter table; collection runs only while _needData is set and a
    /// controller is current.
    /// </summary>
    public class MetersViewModel : MeteringsViewModelBase
    {
        /// <summary>
        /// Bound table contents, created by Init; AddRows, DeleteRows and the row builders work on
        /// this same instance.
        /// </summary>
        public ObservableCollection<MetersViewTableRow> Rows { get; set; }
        
        public MetersViewModel()
            : base()
        {
            // _centerNumber is readonly and is set to -1 in both constructors. The same value is
            // passed to the data service when starting, stopping and reading the cache.
            _centerNumber = -1;
            Title = Strings.ElectricityAccounting;
            Init();

            // The throttle in OnCollectorStateChanged measures elapsed controller time from this
            // value.
            _prev_data_collector_timestamp = System.DateTime.MinValue;
        }

        public MetersViewModel(IServiceLocator services, IMessenger messenger, String title)
            : base(services, messenger)
        {
            _centerNumber = -1;
            Title = title;
            Init();
        }

        public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }

        public override TagID Function { get { return TagID.TrpFndCEEMetering; } }

        /// <summary>
        /// PropertyChanged is raised only when the text actually changes.
        /// </summary>
        public override string State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        /// <summary>
        /// Refresh runs before base.Show, so collection starts here only if IsSelected is already
        /// true at that point.
        /// </summary>
        public override void Show()
        {
            Refresh();
            base.Show();
        }

        /// <summary>
        /// Stop runs first, so the collector handler is removed and collection ended before the
        /// base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            Stop();
            base.Cleanup();
        }

        /// <summary>
        /// Collection is stopped on hide only when the center number is zero or more; Cleanup and
        /// DisallowCollecting call Stop without that check.
        /// </summary>
        public override void Hide()
        {
            if (_centerNumber >= 0)
            {
                Stop();
            }
            base.Hide();
        }

        public override int CenterNumber { get { return _centerNumber; } }

        /// <summary>
        /// Opens the _needData gate that Start checks. Collection begins at once only when the page
        /// is selected; otherwise it begins on the next Refresh or selection change.
        /// </summary>
        internal void AllowCollecting()
        {
            _needData = true;
            if (IsSelected)
            {
                Start();
            }
        }

        /// <summary>
        /// Closes the gate and stops any running collection; after this, Start only sets State to
        /// the stopped text.
        /// </summary>
        internal void DisallowCollecting()
        {
            _needData = false;
            Stop();
        }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // do nothing
        }

        /// <summary>
        /// Start and OnCollectorStateChanged use this to build the table the first time it is
        /// needed.
        /// </summary>
        public bool IsEmpty()
        {
            return Rows.IsNullOrEmpty();
        }

        /// <summary>
        /// A null row is ignored. The Refresh afterwards may start collection if the page is
        /// selected.
        /// </summary>
        public void AddRow(MetersViewTableRow row)
        {
            if (row == null)
            {
                return;
            }

            Rows.Add(row);

            Refresh();
        }

        public void AddRows(MetersViewTableRow[] rows)
        {
            if (rows == null || rows.IsNullOrEmpty())
            {
                return;
            }

            foreach (var row in rows)
            {
                Rows.Add(row);
            }

            Refresh();
        }

        /// <summary>
        /// Clears the collection in place rather than replacing it, then raises a change for Rows.
        /// </summary>
        public void DeleteRows()
        {
            Rows.Clear();
            RaisePropertyChanged(() => Rows);
        }

        /// <summary>
        /// Returns the first row whose ID equals id, or null when none match, including when the
        /// table is empty.
        /// </summary>
        public MetersViewTableRow GetRowByID(int id)
        {
            if (Rows.Count == 0 || !Rows.Where(x => x.ID == id).Select(x => x.ID).Any())
            {
                return null;
            }
            return Rows.First(x => x.ID == id);
        }

        /// <summary>
        /// Start returns early while a controller is current, so repeated refreshes do not
        /// subscribe again.
        /// </summary>
        public override void Refresh()
        {
            if (IsSelected)
            {
                Start();
            }
            base.Refresh();
        }

        /// <summary>
        /// A CEE-module TOI with pin number 0.
        /// </summary>
        public bool IsEventTypeId(TOI toi)
        {
            return (toi != null && toi.Module == EModule.CEE && toi.Pinnum == 0);
        }

        /// <summary>
        /// A CEE-module TOI with pin number 5; UpdateMeterReadings copies its value into the row's
        /// CEETimestamp.
        /// </summary>
        public bool IsTimestampCEEId(TOI toi)
        {
            return (toi != null && toi.Module == EModule.CEE && toi.Pinnum == 5);
        }

        /// <summary>
        /// Copies the readings for one device into its row and returns true when at least one
        /// reading matched a reading row. An empty sequence returns false without touching the
        /// rows, and a missing row triggers CreateMeters once, followed by a second lookup. The row
        /// summary comes from the latest-stamped reading: readings stamped 10:00 and 10:05 leave
        /// the 10:05 reading's name and value in row.Indication.
        /// </summary>
        public bool UpdateMeterReadings(int device_id, IEnumerable<MeteringViewModel> meterings)
        {
            bool result = false;

            if (meterings.Count() == 0)
            {
                return result;
            }

            var row = GetRowByID(device_id);
            if (row == null)
            {
                CreateMeters();
                RaisePropertyChanged(() => Rows);

                row = GetRowByID(device_id);
                if (row == null)
                {
                    return result;
                }
            }

            // Count can be zero, if only events are occured, not readings.
            if (row.Meters.Count == 0)
            {
                CreateMeters();
                RaisePropertyChanged(() => Rows);
            }

            // Seeded with the first reading, then replaced by any matched reading that has a later
            // timestamp.
            var last_metering = meterings.FirstOrDefault();
            foreach(var item_meter in meterings)
            {
                try
                {
                    // First throws InvalidOperationException when no reading row has this TOI; the
                    // catch below skips such readings.
                    var metering = row.Meters.First(x => x.Toi.Equals(item_meter.Id));
                    if (metering == null)
                    {
                        continue;
                    }

                    if (last_metering.Timestamp < item_meter.Timestamp)
                    {
                        last_metering = item_meter;
                    }

                    // Обновляем время последней синхронизации дата-кода с контроллером (для ЦЭЭ).
                    if (IsTimestampCEEId(item_meter.Id))
                    {
                        row.CEETimestamp = item_meter.Value;
                    }

                    metering.Indication = item_meter.Value;
                    // DateTime.MinValue marks a reading with no timestamp, and it is shown as an
                    // empty string.
                    metering.IndicationTimestamp = (item_meter.Timestamp != System.DateTime.MinValue) ? item_meter.Timestamp.ToString("dd.MM.yyyy HH:mm:ss tt") : String.Empty;
                    result = true;
                }
                catch (System.InvalidOperationException) // if item not found
                {
                    // do nothing
                }
            }

            // Обновляем время импульсов.
            if (last_metering != null && last_metering.Timestamp != System.DateTime.MinValue)
            {
                row.Indication = last_metering.Name + ": " + last_metering.Value;
                row.IndicationTimestamp = (last_metering.Timestamp != System.DateTime.MinValue) ? last_metering.Timestamp.ToString("dd.MM.yyyy HH:mm:ss tt") : String.Empty;
            }           

            return result;
        }

        #region Private members
        /// <summary>
        /// Controller being collected from. A non-null value means collection is running, and Start
        /// returns early while it is set.
        /// </summary>
        private AgentController _currentController;
        private readonly int _centerNumber;
        private CurrentDataService _dataService;
        private ViewModelState _viewState;
        /// <summary>
        /// Minimum gap in controller time, in seconds, between two rebuilds of the readings.
        /// </summary>
        public const int DataPauseInSeconds = 2;
        /// <summary>
        /// Lock object held by Start and Stop around the collector state.
        /// </summary>
        private object _guard;
        /// <summary>
        /// Gate set by AllowCollecting and cleared by DisallowCollecting; Start will not subscribe
        /// while it is false.
        /// </summary>
        private bool _needData;
        /// <summary>
        /// Readings rebuilt by CreateMeterings on each accepted notification. CreateMeters and
        /// UpdateAllMeters read them, and Stop cleans them up.
        /// </summary>
        private List<MeteringViewModel> _meterings;
        private String _state;
        /// <summary>
        /// Controller time of the last accepted notification.
        /// </summary>
        private System.DateTime _prev_data_collector_timestamp;
        /// <summary>
        /// Removes the StateChanged handler from the collector that Start subscribed to; null when
        /// nothing is subscribed.
        /// </summary>
        private Action _unsubscribe;

        /// <summary>
        /// Shared by both constructors. It creates the collections and registers for
        /// SelectionChangedMessage, so it must run before any row or reading method is used.
        /// </summary>
        private void Init()
        {
            Rows = new ObservableCollection<MetersViewTableRow>();
            _dataService = Service.GetInstance<CurrentDataService>();
            _viewState = Service.GetInstance<ViewModelState>();
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
            _needData = false;
            _guard = new object();
            _meterings = new List<MeteringViewModel>();
            _meteringsMap = new Dictionary<TOI, MeteringViewModel>();
        }

        /// <summary>
        /// Builds rows if the table is empty. Then, under the lock, it subscribes only if
        /// collection is allowed, no controller is current and the first selected object is an
        /// AgentController. On each early exit nothing is subscribed, and only the _needData exit
        /// changes State.
        /// </summary>
        private void Start()
        {
            if (IsEmpty())
            {
                CreateMeters();
                RaisePropertyChanged(() => Rows);
            }

            lock (_guard)
            {
                if (!_needData)
                {
                    State = Resources.DataCollectionIsStoped;
                    return;
                }
                if (_currentController != null)
                {
                    return;
                }
                var first = _viewState.SelectedObjectsEx.FirstOrDefault();
                if (first == null)
                {
                    return;
                }
                if (!(first.BaseObject is AgentController))
                {
                    return;
                }

                _currentController = (AgentController)first.BaseObject;
                State = Resources.WaitingData;
                // The same controller and _centerNumber are passed to StopCollecting in Stop,
                // which pairs the two calls.
                var collector = _dataService.StartCollecting(_currentController, _centerNumber);
                collector.StateChanged += OnCollectorStateChanged;
                _unsubscribe = () => { collector.StateChanged -= OnCollectorStateChanged; };
                // A collector that has surveyed already (before the subscription, or started by
                // another page) raises no StateChanged for what it holds: its state is taken here.
                if (collector.Error || collector.DataGeneration != 0 || collector.ControllerTimestamp != default(DateTime))
                    OnCollectorStateChanged(collector, new CurrentDataCollectorEventArgs(collector));
            }
        }

        /// <summary>
        /// An error state sets an error message and leaves the rows unchanged. Otherwise State
        /// shows the data generation and controller time. Rows are rebuilt or updated only when the
        /// controller time has advanced by at least DataPauseInSeconds: if the last accepted time
        /// was 12:00:00, a notification at 12:00:01 gives 1 s and is skipped, while one at 12:00:02
        /// gives 2 s and is processed.
        /// </summary>
        private void OnCollectorStateChanged(object sender, CurrentDataCollectorEventArgs e)
        {
            var collector = e.Collector;

            if (collector.Error)
            {
                State = Resources.ErrorReading;
                return;
            }

            State = string.Format(Strings.CurrentDataStateTemplate, collector.DataGeneration, collector.ControllerTimestamp);

            TimeSpan ts = collector.ControllerTimestamp.ToUniversalTime() - _prev_data_collector_timestamp.ToUniversalTime();
            if (ts.TotalSeconds < DataPauseInSeconds)
            {
                return;
            }
            // Stored before the rebuild, so the next notification is measured from this one.
            _prev_data_collector_timestamp = collector.ControllerTimestamp;
            CreateMeterings();

            // When the table is still empty, the new readings go into freshly created rows instead
            // of being applied as an update.
            if (IsEmpty())
            {
                CreateMeters();
                RaisePropertyChanged(() => Rows);
                return;
            }

            UpdateAllMeters();
        }

        /// <summary>
        /// Unlike Start, which collects for the first selected object only, this covers every
        /// selected controller. For each Meter whose device number is not -1, it copies connection
        /// state, state text and last event into the matching row. It then passes the readings for
        /// that device number to UpdateMeterReadings, which can create missing rows.
        /// </summary>
        private void UpdateAllMeters()
        {
            var selected = Service.GetInstance<ViewModelState>().SelectedObjects.Where(o => o.IsController()).ToList();
            var arch = Service.GetInstance<Workspace>();

            foreach (var item in selected)
            {
                foreach (var dev in arch.ControllerByObject(item).Accounting.AllDevices())
                {
                    var meter = dev as Meter;
                    if (meter != null)
                    {
                        short id_dev = meter.Devnum;

                        if (id_dev != -1)
                        {
                            var rowTable = GetRowByID(id_dev);
                            if (rowTable != null)
                            {
                                rowTable.CEEStatus = meter.CEEConnectState;
                                rowTable.CEEStatusTimestamp = (meter.CEEStateTimestamp != System.DateTime.MinValue) ? meter.CEEStateTimestamp.ToString("dd.MM.yyyy HH:mm:ss tt") : String.Empty;
                                rowTable.CEEStatusText = meter.CEEStateText;
                                rowTable.EventOrError = meter.CEEEventText;
                                rowTable.EventTimestamp = (meter.CEEEventTimestamp != System.DateTime.MinValue) ? meter.CEEEventTimestamp.ToString("dd.MM.yyyy HH:mm:ss tt") : String.Empty;
                            }

                            UpdateMeterReadings(id_dev, _meterings.Where(x => x.Device.Devnum == id_dev));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a row, named after the device, for each Meter with a device number other than -1
        /// that has no row yet; status fields are filled only when collecting is allowed. For each
        /// such device, whether its row is new or existing, one reading row is appended per entry
        /// in _meterings with the same device number. Readings therefore appear only after
        /// CreateMeterings has run.
        /// </summary>
        private void CreateMeters()
        {
            var selected = Service.GetInstance<ViewModelState>().SelectedObjects.Where(o => o.IsController()).ToList();
            var arch = Service.GetInstance<Workspace>();

            foreach (var item in selected)
            {
                foreach (var dev in arch.ControllerByObject(item).Accounting.AllDevices())
                {
                    var meter = dev as Meter;
                    if (meter != null)
                    {
                        short id_dev = meter.Devnum;

                        if (id_dev != -1)
                        {
                            bool row_in_list = false;
                            var rowTable = GetRowByID(id_dev);
                            if (rowTable != null)
                            {
                                row_in_list = true;
                            }

                            if (!row_in_list)
                            {
                                rowTable = new MetersViewTableRow();
                                rowTable.ID = id_dev;
                                rowTable.MeterName = dev.Name;

                                if (_needData)
                                {
                                    rowTable.CEEStatus = meter.CEEConnectState;
                                    rowTable.CEEStatusTimestamp = (meter.CEEStateTimestamp != System.DateTime.MinValue) ? meter.CEEStateTimestamp.ToString("dd.MM.yyyy HH:mm:ss tt") : String.Empty;
                                    rowTable.CEEStatusText = meter.CEEStateText;
                                }
                            }

                            foreach (var item_meter in _meterings)
                            {
                                if (item_meter.Device.Devnum == dev.Devnum)
                                {
                                    var meter_row = new MeterReadingViewTableRow();
                                    meter_row.Toi = item_meter.Id;
                                    meter_row.Name = item_meter.Name;
                                    meter_row.Indication = item_meter.Value;
                                    meter_row.MeasureUnit = item_meter.Units;
                                    meter_row.IndicationTimestamp = (item_meter.Timestamp != System.DateTime.MinValue) ? item_meter.Timestamp.ToString("dd.MM.yyyy HH:mm:ss tt") : String.Empty;

                                    rowTable.AddMetering(meter_row);
                                }
                            }
                            // A new row is added to Rows only after its readings are attached.
                            if (!row_in_list)
                            {
                                Rows.Add(rowTable);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs _currentController to be set, as it is between Start and Stop. Each active input
        /// or output with a TOI becomes a MeteringViewModel holding the cached value for that TOI.
        /// The old list is replaced, while _meteringsMap keeps its earlier entries and overwrites
        /// those with the same TOI.
        /// </summary>
        private void CreateMeterings()
        {
            var inputOutputs = _currentController.Physical.ActiveInputOutputs().ToArray();
            var cache = _dataService.GetCache(_currentController.Physical, _centerNumber);

            _meterings = inputOutputs.Where(p => p.GetToi() != null)
                .Select(p => new MeteringViewModel(p, cache.Get(p.GetToi()))).ToList();

            foreach (var metering in _meterings)
            {
                _meteringsMap[metering.Id] = metering;
            }
        }

        /// <summary>
        /// Does nothing when no controller is current. Otherwise it cleans up the readings, stops
        /// the collection started with the same controller and center number, and removes the
        /// handler. It then clears _currentController so a later Start can subscribe again.
        /// </summary>
        private void Stop()
        {
            lock (_guard)
            {
                if (_currentController == null)
                {
                    return;
                }
                foreach (var metering in _meterings)
                {
                    metering.Cleanup();
                }
                _dataService.StopCollecting(_currentController, _centerNumber);
                // The handler is removed from the collector that Start subscribed to.
                if (_unsubscribe != null)
                {
                    _unsubscribe();
                    _unsubscribe = null;
                }
                _currentController = null;
                State = Resources.DataCollectionIsStoped;
            }
        }

        /// <summary>
        /// Stop must come first, because Start returns early while a controller is current; without
        /// Stop, the page would keep collecting from the old controller.
        /// </summary>
        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            if (IsSelected)
            {
                Stop();
                Start();
            }
        }

        /// <summary>
        /// Readings keyed by TOI, filled by CreateMeterings; Stop does not clear it.
        /// </summary>
        public Dictionary<TOI, MeteringViewModel> _meteringsMap { get; set; }
        #endregion
    }

    /// <summary>
    /// One table row per meter, with ID holding the device number. Status, event text and their
    /// timestamps raise PropertyChanged only when the value changes, while Indication,
    /// IndicationTimestamp and CEETimestamp raise it on every assignment.
    /// </summary>
    public class MetersViewTableRow : ObservableObject
    {
        private string _event_or_error;
        private string _event_timestamp;
        private string _indication;
        private string _indication_timestamp;
        private string _cee_timestamp;
        private int _cee_status;
        private string _cee_status_timestamp;
        private string _cee_status_text;

        public int ID { get; set; }

        public string MeterName { get; set; }

        public int CEEStatus
        {
            get
            {
                return _cee_status;
            }
            set
            {
                if (value == _cee_status)
                {
                    return;
                }

                _cee_status = value;
                RaisePropertyChanged(() => CEEStatus);
            }
        }

        public string CEEStatusTimestamp
        {
            get
            {
                return _cee_status_timestamp;
            }
            set
            {
                if (value == _cee_status_timestamp)
                {
                    return;
                }

                _cee_status_timestamp = value;
                RaisePropertyChanged(() => CEEStatusTimestamp);
            }
        }

        public string CEEStatusText
        {
            get
            {
                return _cee_status_text;
            }
            set
            {
                if (value == _cee_status_text)
                {
                    return;
                }

                _cee_status_text = value;
                RaisePropertyChanged(() => CEEStatusText);
            }
        }

        public string EventOrError
        {
            get
            {
                return _event_or_error;
            }
            set
            {
                if (value == _event_or_error)
                {
                    return;
                }

                _event_or_error = value;
                RaisePropertyChanged(() => EventOrError);
            }
        }

        public string EventTimestamp
        {
            get
            {
                return _event_timestamp;
            }
            set
            {
                if (value == _event_timestamp)
                {
                    return;
                }

                _event_timestamp = value;
                RaisePropertyChanged(() => EventTimestamp);
            }
        }

        public string Indication
        {
            get
            {
                return _indication;
            }
            set
            {
                _indication = value;
                RaisePropertyChanged(() => Indication);
            }
        }

        public string IndicationTimestamp
        {
            get
            {
                return _indication_timestamp;
            }
            set
            {
                _indication_timestamp = value;
                RaisePropertyChanged(() => IndicationTimestamp);
            }
        }

        public string CEETimestamp
        {
            get
            {
                return _cee_timestamp;
            }
            set
            {
                _cee_timestamp = value;
                RaisePropertyChanged(() => CEETimestamp);
            }
        }

        /// <summary>
        /// Created by the constructor; AddMetering also raises a change for this property after
        /// each addition.
        /// </summary>
        public ObservableCollection<MeterReadingViewTableRow> Meters { get; set; }

        public void AddMetering(MeterReadingViewTableRow metering)
        {
            Meters.Add(metering);
            RaisePropertyChanged(() => Meters);
        }

        /// <summary>
        /// ID is not a parameter, so callers set it after construction, as CreateMeters does.
        /// </summary>
        public MetersViewTableRow(String MeterName = "", int CEEStatus = 0, String CEEStatusText = "", String CEEStatusTimestamp = "", String EventOrError = "", String EventTimestamp = "", String Indication = "", String IndicationTimestamp = "", String CEETimestamp = "")
        {
            this.MeterName = MeterName;
            this.CEEStatus = CEEStatus;
            this.CEEStatusText = CEEStatusText;
            this.CEEStatusTimestamp = CEEStatusTimestamp;
            this.EventOrError = EventOrError;
            this.EventTimestamp = EventTimestamp;
            this.Indication = Indication;
            this.IndicationTimestamp = IndicationTimestamp;
            this.CEETimestamp = CEETimestamp;
            this.Meters = new ObservableCollection<MeterReadingViewTableRow>();
        }
    }

    /// <summary>
    /// One reading line under a meter row, matched to collector readings by Toi in
    /// UpdateMeterReadings.
    /// </summary>
    public class MeterReadingViewTableRow : ObservableObject
    {
        private string _indication;
        private string _indication_timestamp;

        public TOI Toi { get; set; }

        public string Name { get; set; }

        public string MeasureUnit { get; set; }

        public string Indication
        {
            get
            {
                return _indication;
            }
            set
            {
                _indication = value;
                RaisePropertyChanged(() => Indication);
            }
        }

        public string IndicationTimestamp
        {
            get
            {
                return _indication_timestamp;
            }
            set
            {
                _indication_timestamp = value;
                RaisePropertyChanged(() => IndicationTimestamp);
            }
        }

        /// <summary>
        /// An overload for this type that compares Toi, Name, Indication and IndicationTimestamp
        /// field by field; MeasureUnit is not compared, and object.Equals is not overridden.
        /// </summary>
        public bool Equals(MeterReadingViewTableRow other)
        {
            return (Toi.Equals(other.Toi) && Name == other.Name && Indication == other.Indication && IndicationTimestamp == other.IndicationTimestamp);
        }
    }
}
