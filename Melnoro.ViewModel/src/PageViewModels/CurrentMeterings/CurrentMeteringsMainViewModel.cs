/*
 * Hosts the current-meterings page for the selected controller and its sub-pages, called centers,
 * which show that controller's data. Refresh rebuilds the centers only after a message has marked
 * them stale. On a controller that does not run Linux it adds a meters page and an original-data
 * page, then one CurrentMeteringsExViewModel per channel center, and it cleans up the previous
 * set. A run flag loaded from and saved to application settings decides whether centers may
 * collect, and the start and stop commands flip it and pass it on to every center. The chart and
 * phasor commands delegate to the selected center's own commands.
 */
namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using GalaSoft.MvvmLight.Messaging;

    using Grid;

    using CommonServiceLocator;

    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Channels;
    using Melnoro.Model.Services;
    using Melnoro.Model.Services.Data;
    using Melnoro.Strings;
    using Melnoro.ViewModel.Messages;
    using Melnoro.ViewModel.PageViewModels.CurrentData;

    public class CurrentMeteringsMainViewModel : MeteringsViewModelBase
    {
        /// <summary>
        /// PollTimeout bounds in milliseconds: from 500 ms up to 86 400 000 ms, which is 24 hours.
        /// </summary>
        private const int MinPollTimeoutMS = 500;
        private const int MaxPollTimeoutMS = 86400000;

        /// <summary>
        /// Set by the constructor and by every message handler; Refresh rebuilds the centers only
        /// while it is true and clears it afterwards.
        /// </summary>
        private bool _needRefresh;
        private readonly ViewModelState _viewState;
        private readonly bool[] _selectedGroups;

        private InterrogationChannel _selectedChannel;
        private int _pollTimeout;

        private AgentController _currentController;

        private List<MeteringsViewModelBase> _centers;
        private MeteringsViewModelBase _selectedCenter;

        private ICommand _showChartCommand;
        private ICommand _showPhasorCommand;
        private ICommand _startCollectingCommand;
        private ICommand _stopCollectingCommand;

        /// <summary>
        /// Run flag for collection, loaded from settings and written back by the start and stop
        /// commands.
        /// </summary>
        private bool _needData;

        public CurrentMeteringsMainViewModel(IServiceLocator services, IMessenger messenger)
            : base(services, messenger)
        {
            _needRefresh = true;
            // Collection resumes according to the setting saved on the previous run.
            _needData = Melnoro.ViewModel.Properties.Settings.Default.RunDataCollectors;

            _viewState = Service.GetInstance<ViewModelState>();

            _centers = new List<MeteringsViewModelBase>();

            _pollTimeout = MinPollTimeoutMS;
            _selectedChannel = default(InterrogationChannel);

            PollingChannels = new Dictionary<InterrogationChannel, string>();
            // Lists the first nine InterrogationChannel values, 0 through 8, each with its display
            // name.
            for (var i = default(InterrogationChannel); (int)i < 9; i++)
            {
                PollingChannels.Add(i, (i).Name());
            }

            Title = global::Common.Strings.Properties.Resources.CurrentMeterings;

            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
            MessengerInstance.Register<ShutdownNotifyMessage>(this, OnShutdown);
            MessengerInstance.Register<Messages.ObjectRemovedByUserMessage>(this, OnObjectsRemoved);
            MessengerInstance.Register<Messages.ObjectsAddedByUserMessage>(this, OnObjectsAdded);
        }

        #region Overrides of MeteringsViewModelBase
        public override void Show()
        {
            // Refresh may replace the centers, so the selected center is marked after it.
            Refresh();

            if (SelectedCenter != null)
            {
                SelectedCenter.IsSelected = true;
            }

            base.Show();
        }

        public override void Refresh()
        {
            var controllerViewModel = _viewState.SelectedObjectsEx.FirstOrDefault();
            // Without a selected AgentController the method returns before _needRefresh is
            // cleared, so a pending rebuild waits for the next call.
            if (controllerViewModel == null)
            {
                return;
            }

            if (!(controllerViewModel.BaseObject is AgentController))
            {
                return;
            }

            _currentController = (AgentController)controllerViewModel.BaseObject;
              
            if (_needRefresh)
            {
                var stateChannels = _currentController.Physical.Channels.Centers;

                List<MeteringsViewModelBase> newCenters = new List<MeteringsViewModelBase>();
                // The meters and original-data pages are added only when the controller does not
                // run on Linux; numbered centers are added in every case.
                if (!_currentController.OnLinux())
                {
                    var meters = new MetersViewModel(Service, MessengerInstance, global::Melnoro.Strings.Properties.Resources.StateElectricityMeter);
                    newCenters.Add(meters);

                    var originData = new CurrentMeteringsExViewModel(
                        Service, 
                        MessengerInstance, 
                        global::Melnoro.Strings.Properties.Resources.OriginalData);
                    newCenters.Add(originData);
                }

                foreach (var stateChannel in stateChannels)
                {
                    // Each channel center gets its own page, keyed by its section number and
                    // titled with its view name.
                    var center = new CurrentMeteringsExViewModel(Service,
                                                                 MessengerInstance,
                                                                 stateChannel.NumberSection,
                                                                 stateChannel.NameView);
                    newCenters.Add(center);
                }

                // The old pages are cleaned up before being replaced; for a
                // CurrentMeteringsExViewModel this stops its collection.
                foreach (var meteringsViewModelBase in _centers)
                {
                  if (meteringsViewModelBase is CurrentMeteringsExViewModel)
                  { 
                    (meteringsViewModelBase as CurrentMeteringsExViewModel).Cleanup(); 
                  }
                  else if (meteringsViewModelBase is MetersViewModel)
                  {
                    (meteringsViewModelBase as MetersViewModel).Cleanup();
                  }
                }

                _centers = newCenters;
                RaisePropertyChanged(() => Centers);

                // After a rebuild the old selection is not in the new list, because every page is
                // a new instance, so the first center becomes selected; with no centers the
                // selection becomes null.
                if (SelectedCenter == null || !Centers.Contains(SelectedCenter))
                {
                    var newSelectedCenter = new object();

                    // The loop stops at the first item that is one of the two page types; every
                    // item built above is one of them, so it stops at index 0.
                    for (var i = 0; i < Centers.Count() && !(newSelectedCenter is CurrentMeteringsExViewModel || newSelectedCenter is MetersViewModel); ++i)
                    {
                        newSelectedCenter = Centers.ElementAt(i);
                    }

                    if (newSelectedCenter is MetersViewModel)
                    {
                        SelectedCenter = newSelectedCenter as MetersViewModel;
                    }
                    else
                    {
                        SelectedCenter = newSelectedCenter as CurrentMeteringsExViewModel;
                    }
                }
            }

            // AllowCollecting goes to every center, but a CurrentMeteringsExViewModel starts only
            // if it is the selected one.
            if (_needData)
            {
                foreach (var meteringsViewModelBase in Centers)
                {
                    if (meteringsViewModelBase is CurrentMeteringsExViewModel)
                    {
                        (meteringsViewModelBase as CurrentMeteringsExViewModel).AllowCollecting();
                    }
                    else if (meteringsViewModelBase is MetersViewModel)
                    {
                        (meteringsViewModelBase as MetersViewModel).AllowCollecting();
                    }
           
                }
            }

            // Cleared even when nothing was rebuilt; only the message handlers set it again.
            _needRefresh = false;

            base.Refresh();
        }

        public override void Hide()
        {
            // Only the selection flag is cleared here; this method does not stop any collection.
            if (SelectedCenter != null)
            {
                SelectedCenter.IsSelected = false;
            }

            base.Hide();
        }

        public override void Cleanup()
        {
            foreach (var meteringsViewModelBase in _centers)
            {
              if (meteringsViewModelBase is CurrentMeteringsExViewModel)
              { 
                (meteringsViewModelBase as CurrentMeteringsExViewModel).Cleanup(); 
              }
              else if (meteringsViewModelBase is MetersViewModel)
              {
                (meteringsViewModelBase as MetersViewModel).Cleanup();
              }
           
            }

            base.Cleanup();
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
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

        public IEnumerable<MeteringsViewModelBase> Centers
        {
            get
            {
                return _centers;
            }
        }

        public MeteringsViewModelBase SelectedCenter
        {
            get
            {
                return _selectedCenter;
            }

            set
            {
                // Assigning the same center again does nothing, so IsSelected is not toggled.
                if (_selectedCenter == value)
                {
                    return;
                }

                // The old center is deselected before the new one is selected, so this setter
                // leaves at most one center selected.
                if (_selectedCenter != null)
                {
                    _selectedCenter.IsSelected = false;
                }

                _selectedCenter = value;

                if (_selectedCenter != null)
                {
                    _selectedCenter.IsSelected = true;
                }

                RaisePropertyChanged(() => SelectedCenter);
                // The command properties are raised again so bound buttons re-query CanExecute
                // against the new center.
                if (_selectedCenter is CurrentMeteringsExViewModel)
                {
                    RaisePropertyChanged(() => ShowChartCommand);
                    RaisePropertyChanged(() => ShowPhasorCommand);
                }
            }
        }

        public int PollTimeout
        {
            get
            {
                return _pollTimeout;
            }
            set
            {
                // Out-of-range values are ignored without notification and the old timeout stays;
                // for example, 400 keeps the previous value.
                if (value < MinPollTimeoutMS || value > MaxPollTimeoutMS)
                {
                    return;
                }

                _pollTimeout = value;
    
                RaisePropertyChanged(() => PollTimeout);
            }
        }

        public InterrogationChannel SelectedChannel
        {
            get
            {
                return _selectedChannel;
            }
            set
            {
                // PropertyChanged is raised even when the value has not changed.
                _selectedChannel = value;
                RaisePropertyChanged(() => SelectedChannel);
            }
        }

        public IDictionary<InterrogationChannel, string> PollingChannels { get; private set; }

        public ICommand ShowChartCommand
        {
            get
            {
                return _showChartCommand ?? (_showChartCommand = new MelnoroCommand(ShowChart, CanShowChart));
            }
        }

        public ICommand ShowPhasorCommand
        {
            get
            {
                return _showPhasorCommand ?? (_showPhasorCommand = new MelnoroCommand(ShowPhasor, CanShowPhasor));
            }
        }

        public ICommand StartCollectingCommand
        {
            get
            {
                return _startCollectingCommand ?? (_startCollectingCommand = new MelnoroCommand(StartCollecting, CanStartCollecting));
            }
        }

        public ICommand StopCollectingCommand
        {
            get
            {
                return _stopCollectingCommand ?? (_stopCollectingCommand = new MelnoroCommand(StopCollecting, CanStopCollecting));
            }
        }

        public bool NeedData { get { return _needData;} }

        private bool CanShowChart()
        {
            // Every center built by Refresh is a MetersViewModel or a CurrentMeteringsExViewModel,
            // so once MetersViewModel is excluded the cast gives a CurrentMeteringsExViewModel.
            return SelectedCenter != null && !(SelectedCenter is MetersViewModel) && (SelectedCenter as CurrentMeteringsExViewModel).ShowChartCommand.CanExecute(null);
        }

        private void ShowChart()
        {
            if (SelectedCenter == null || (SelectedCenter is MetersViewModel))
            {
                return;
            }

            (SelectedCenter as CurrentMeteringsExViewModel).ShowChartCommand.Execute(null);
        }

        private bool CanShowPhasor()
        {
            return SelectedCenter != null && !(SelectedCenter is MetersViewModel) && (SelectedCenter as CurrentMeteringsExViewModel).ShowPhasorCommand.CanExecute(null);
        }

        private void ShowPhasor()
        {
            if (SelectedCenter == null || (SelectedCenter is MetersViewModel))
            {
                return;
            }

            (SelectedCenter as CurrentMeteringsExViewModel).ShowPhasorCommand.Execute(null);
        }

        private bool CanStartCollecting()
        {
            // Start and stop depend on the same flag, so exactly one of the two commands can
            // execute at a time.
            return !_needData;
        }

        private void StartCollecting()
        {
            // The flag is saved before the centers are notified, so the next launch starts
            // collecting as well.
            Melnoro.ViewModel.Properties.Settings.Default.RunDataCollectors = true;
            Melnoro.ViewModel.Properties.Settings.Default.Save();

            _needData = true;

            foreach (var meteringsViewModelBase in _centers)
            {
                if (meteringsViewModelBase is CurrentMeteringsExViewModel)
                {
                  (meteringsViewModelBase as CurrentMeteringsExViewModel).AllowCollecting();
                }
                else if (meteringsViewModelBase is MetersViewModel)
                {
                  (meteringsViewModelBase as MetersViewModel).AllowCollecting();
                }
            }

            // Просим перерисовать себя
            this.Refresh();

            // Перерисовываем страницу "текущие параметры"
            var cdvm = Service.GetInstance<CurrentDataMainViewModel>();
            // The current-data page is refreshed as well if the locator returns one.
            cdvm?.Refresh();
        }

        private bool CanStopCollecting()
        {
            return _needData;
        }

        private void StopCollecting()
        {
            // The whole stop sequence is guarded; an exception is logged with its message and the
            // remaining steps are skipped.
            try
            {
                Melnoro.ViewModel.Properties.Settings.Default.RunDataCollectors = false;
                Melnoro.ViewModel.Properties.Settings.Default.Save();

                _needData = false;

                foreach (var meteringsViewModelBase in _centers)
                {
                    if (meteringsViewModelBase is CurrentMeteringsExViewModel)
                    {
                      (meteringsViewModelBase as CurrentMeteringsExViewModel).DisallowCollecting();
                    }
                    else if (meteringsViewModelBase is MetersViewModel)
                    {
                      (meteringsViewModelBase as MetersViewModel).DisallowCollecting();
                    }
                }

                // Просим перерисовать себя
                this.Refresh();

                // Перерисовываем страницу "текущие параметры"
                var cdvm = Service.GetInstance<CurrentDataMainViewModel>();
                cdvm?.Refresh();
            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger().Error("{0}: Ошибка при выполнении команды StopCollectingCommand: {1}", GetType().Name, e.Message);
            }
        }

        private void OnObjectsAdded(ObjectsAddedByUserMessage obj)
        {
            ForceRefresh();
        }

        /// <summary>
        /// Marks the centers stale and rebuilds them at once, so each handled message replaces the
        /// center pages.
        /// </summary>
        private void ForceRefresh()
        {
            this._needRefresh = true;
            this.Refresh();
        }

        private void OnObjectsRemoved(ObjectRemovedByUserMessage obj)
        {
            ForceRefresh();
        }

        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            ForceRefresh();
        }

        private void OnShutdown(ShutdownNotifyMessage obj)
        {
            // Shutdown stops every collector and keeps the saved run flag as it was.
            var runDataCollectors = _needData;
            // Stopping through the command saves RunDataCollectors as false; the value captured
            // above is then written back and saved.
            StopCollectingCommand.Execute(null);
            Melnoro.ViewModel.Properties.Settings.Default.RunDataCollectors = runDataCollectors;
            Melnoro.ViewModel.Properties.Settings.Default.Save();
        }

        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            ForceRefresh();
        }
    }
}
