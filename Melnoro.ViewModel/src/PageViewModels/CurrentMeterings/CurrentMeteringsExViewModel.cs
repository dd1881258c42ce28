/*
 * Shows the live metering values of one controller for one center number, or for the controller's
 * original data when built without a number (center -1). Two gates control collection:
 * AllowCollecting and DisallowCollecting set the _needData flag, and Start runs only while the
 * page is selected. Start binds to the first selected object if it is an AgentController, asks
 * CurrentDataService for its collector and builds one MeteringViewModel per active input/output
 * from the service cache. Stop undoes this, and a SelectionChangedMessage that arrives while the
 * page is selected runs Stop then Start to rebind. The chart and phasor commands open dialogs over
 * the current selection and clean the dialog view model up when it closes.
 */
namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;

    using Grid;

    using CommonServiceLocator;

    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.KP;
    using Melnoro.Model.Services;
    using Melnoro.Model.Services.Data;
    using Melnoro.Strings;
    using Melnoro.ViewModel.Messages;

    public class CurrentMeteringsExViewModel : MeteringsViewModelBase
    {
        private CurrentDataService _dataService;
        private ViewModelState _viewState;

        /// <summary>
        /// Center number passed to the data service for both the collector and the cache; -1 marks
        /// the original-data page, which Hide leaves running.
        /// </summary>
        private readonly int _centerNumber;
        /// <summary>
        /// Lock object shared by Start and Stop, so binding and unbinding the controller and its
        /// collector do not interleave.
        /// </summary>
        private object _guard;
        /// <summary>
        /// Set only by AllowCollecting and DisallowCollecting; while it is false, Start only
        /// reports the stopped state.
        /// </summary>
        private bool _needData;

        /// <summary>
        /// Controller whose collector this page is subscribed to; a non-null value means started,
        /// and Start returns early while it is set.
        /// </summary>
        private AgentController _currentController;

        /// <summary>
        /// Replaced as a whole by CreateMeterings on each Start; Stop cleans up its items but keeps
        /// the list itself.
        /// </summary>
        private List<MeteringViewModel> _meterings;

        private string _state;
        private bool _haveError;

        private ICommand _showChartCommand;
        private RelayCommand _showPhasorCommand;

        public CurrentMeteringsExViewModel(IServiceLocator services, IMessenger messenger, string title)
            : base(services, messenger)
        {
            _centerNumber = -1;
            Title = title;
            Init();
        }

        public CurrentMeteringsExViewModel(IServiceLocator services, IMessenger messenger, int centerNumber, string title)
            : base(services, messenger)
        {
            _centerNumber = centerNumber;
            Title = title;
            Init();
        }

        #region Overrides of MeteringsViewModelBase

        public override void Show()
        {
            // Refresh starts collection only if IsSelected is already true when Show is called.
            Refresh();
            base.Show();
        }

        public override void Refresh()
        {
            if (IsSelected)
            {
                Start();
            }

            base.Refresh();
        }

        public override void Cleanup()
        {
            Stop();
            base.Cleanup();
        }

        public override void Hide()
        {
            // Only numbered centers stop on hide; the original-data page (-1) keeps its collector
            // and subscription while hidden.
            if (_centerNumber >= 0)
            {
                Stop();
            }

            base.Hide();
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            // Only TagID.Works is supported, so the default TagID.None returns false.
            return tagID == Function;
        }

        public override TagID Function
        {
            get
            {
                return TagID.Works;
            }
        }

        #endregion

        public IEnumerable<MeteringViewModel> Meterings
        {
            get
            {
                return _meterings;
            }
        }

        public MeteringViewModel SelectedMetering { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<object> SelectedMeterings { get; set; }

        /// <summary>
        /// Lookup from TOI to metering used by GetByToi; CreateMeterings writes each metering under
        /// its Id, so a later metering with the same Id replaces the earlier entry.
        /// </summary>
        public Dictionary<TOI, MeteringViewModel> _meteringsMap { get; set; }

        public override string State
        {
            get
            {
                return _state;
            }

            set
            {
                // Unchanged values raise no PropertyChanged.
                if (_state == value)
                {
                    return;
                }

                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public bool HaveError
        {
            get
            {
                return _haveError;
            }
            set
            {
                if (_haveError == value)
                {
                    return;
                }

                _haveError = value;
                RaisePropertyChanged(() => HaveError);
            }
        }

        public ICommand ShowChartCommand
        {
            get
            {
                return _showChartCommand ?? (_showChartCommand = new MelnoroCommand(
                        () =>
                        {
                            // With nothing selected the command does nothing, which matches its
                            // CanExecute.
                            if (SelectedMeterings == null || SelectedMeterings.Count == 0)
                            {
                                return;
                            }

                            // Only the type of the first selected item is checked; any other
                            // non-metering items are dropped later by OfType.
                            if (!(SelectedMeterings[0] is MeteringViewModel))
                            {
                                return;
                            }

                            string title;
                            if (SelectedMeterings.Count == 1)
                            {
                                // A single selection is titled from SelectedMetering, formatted as
                                // "module: name".
                                title = string.Format("{0}: {1}", SelectedMetering.ModuleName, SelectedMetering.Name);
                            }
                            else
                            {
                                // Several selected meterings get a title built from the resource
                                // template and the current controller's name.
                                title = string.Format(global::Melnoro.Strings.Properties.Resources.ChartsForControllerTitle, _currentController.Name);
                            }

                            var vm = new CurrentMeteringsGraphViewModel(SelectedMeterings.OfType<MeteringViewModel>().ToList());
                            Dialogs.Service.Show(ViewModelLocator.Instance.CurrentMainVM, vm, title, System.Windows.MessageBoxButton.OK,
                                                 new Dialogs.Config {
                                                     ClosedHandler = () =>
                                                     {
                                                         // Cleanup on close unsubscribes every series of the
                                                         // graph from its metering data source.
                                                         vm.Cleanup();
                                                     }
                                                 });
                        }, 
                        () =>
                        {
                            // Не показываем, если ничего не выделено
                            return SelectedMeterings != null && SelectedMeterings.Count != 0;
                        }));
            }
        }

        public ICommand ShowPhasorCommand
        {
            get
            {
                return _showPhasorCommand ?? (_showPhasorCommand = new MelnoroCommand(
                       () =>
                       {
                           // Without a selected metering the command does nothing.
                           if (SelectedMetering == null)
                           {
                               return;
                           }

                           // The cache is taken for the same controller and center number that
                           // Start collects for, so the diagram reads the values this page
                           // gathers.
                           var cache = _dataService.GetCache(_currentController.Physical, _centerNumber);
                           var vm = new VectorDiagramViewModel(SelectedMetering.Device, cache);
                           Dialogs.Service.Show(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, System.Windows.MessageBoxButton.OK, 
                                                new Dialogs.Config {
                                                    ClosedHandler = () =>
                                                    {
                                                        vm.Cleanup();
                                                    }
                                                });
                       }, 
                       () =>
                       {
                           // Не показываем, если ничего не выделено
                           if (SelectedMetering == null)
                           {
                               return false;
                           }

                           // The phasor diagram is offered only for devices whose
                           // SupportAccounting returns true.
                           if (!SelectedMetering.Device.SupportAccounting())
                           {
                               return false;
                           }

                           return true;
                       }));
            }
        }

        public override int CenterNumber
        {
            get
            {
                return _centerNumber;
            }
        }

        internal void AllowCollecting()
        {
            // The flag is set before Start is called, because Start returns at once while it is
            // false.
            _needData = true;

            if (IsSelected)
            {
                Start();
            }
        }

        internal void DisallowCollecting()
        {
            _needData = false;

            // Stop returns early if nothing was started, so calling this on an idle page only
            // clears the flag.
            Stop();
        }

        internal override MeteringViewModel GetByToi(TOI toi)
        {
            // A null key or a null map gives null without a lookup.
            if (toi == null || _meteringsMap == null)
            {
                return null;
            }

            MeteringViewModel res;
            return _meteringsMap.TryGetValue(toi, out res) ? res : null;
        }

        private void Init()
        {
            _dataService = Service.GetInstance<CurrentDataService>();
            _viewState = Service.GetInstance<ViewModelState>();

            // Each selection change goes to OnSelectionChanged, which rebinds only while this page
            // is selected.
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
   
            _needData = false;
            _guard = new object();
            _meterings = new List<MeteringViewModel>();
            _meteringsMap = new Dictionary<TOI, MeteringViewModel>();
        }

        private void Start()
        {
            lock (_guard)
            {
                // When collection is not allowed, only the stopped state is shown and nothing is
                // bound.
                if (!_needData)
                {
                    State = global::Common.Strings.Properties.Resources.DataCollectionIsStoped;
                    return;
                }

                // While a controller is already bound, a second Start keeps the existing
                // subscription, so rebinding needs Stop first.
                if (_currentController != null)
                {
                    return;
                }

                // Only the first selected object is considered, and only if it wraps an
                // AgentController.
                var compViewModel = _viewState.SelectedObjectsEx.FirstOrDefault();
                if (compViewModel == null)
                {
                    return;
                }

                if (!(compViewModel.BaseObject is AgentController))
                {
                    return;
                }

                _currentController = (AgentController)compViewModel.BaseObject;

                State = global::Common.Strings.Properties.Resources.WaitingData;

                // The collector is obtained from the service for this controller and center
                // number, and OnCollectorStateChanged handles its StateChanged.
                var collector = _dataService.StartCollecting(_currentController, _centerNumber);
                collector.StateChanged += OnCollectorStateChanged;
                // A collector that has surveyed already (before the subscription, or started by
                // another page) raises no StateChanged for what it holds: its state is taken here.
                if (collector.Error || collector.DataGeneration != 0 || collector.ControllerTimestamp != default(System.DateTime))
                    OnCollectorStateChanged(collector, new CurrentDataCollectorEventArgs(collector));
                // Meterings are built after the collector is started; Meterings is then raised so
                // bound views pick up the new list.
                CreateMeterings();
                RaisePropertyChanged(() => Meterings);
            }
        }

        private void OnCollectorStateChanged(object sender, CurrentDataCollectorEventArgs e)
        {
            var collector = e.Collector;
            // HaveError follows the collector's flag on every event, so it clears again once reads
            // succeed.
            HaveError = collector.Error;
            if (collector.Error)
            {
                State = global::Common.Strings.Properties.Resources.ErrorReading;
                return;
            }

            // On success the state shows the data generation and the controller timestamp through
            // the resource template.
            State = string.Format(global::Melnoro.Strings.Properties.Resources.CurrentDataStateTemplate,
                                  collector.DataGeneration,
                                  collector.ControllerTimestamp);
        }

        private void CreateMeterings()
        {
            // Each active input/output that has a TOI gets one metering bound to its cache entry;
            // those without a TOI are skipped.
            var inputOutputs = _currentController.Physical.ActiveInputOutputs().ToArray();
            var cache = _dataService.GetCache(_currentController.Physical, _centerNumber);

            _meterings = inputOutputs
                .Where(p => p.GetToi() != null)
                .Select(p => new MeteringViewModel(p, cache.Get(p.GetToi()))).ToList();

            foreach (var meteringViewModel in _meterings)
            {
                _meteringsMap[meteringViewModel.Id] = meteringViewModel;
            }
        }

        private void Stop()
        {
            lock (_guard)
            {
                // не активирован
                if (_currentController == null)
                {
                    return;
                }

                // Each metering is cleaned up before the collector is released; the list stays
                // until the next Start replaces it.
                foreach (var meteringView in _meterings)
                {
                    meteringView.Cleanup();
                }

                // StartCollecting is called again here to reach the collector for unsubscribing;
                // the handler is removed only from the instance it returns.
                _dataService.StartCollecting(_currentController, _centerNumber).StateChanged -= OnCollectorStateChanged;
                _dataService.StopCollecting(_currentController, _centerNumber);
                // Clearing the controller lets the next Start bind again.
                _currentController = null;

                State = global::Common.Strings.Properties.Resources.DataCollectionIsStoped;
            }
        }

        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            // Stop then Start rebinds to the newly selected controller; Start alone would return
            // early because a controller is still set.
            if (IsSelected)
            {
                Stop();
                Start();
            }
        }
    }
}
