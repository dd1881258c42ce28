/*
 * Builds the Current Data tab as a container of sub-pages for the controller chosen in the shared
 * view state. Refresh reads the first selected object; when it is an AgentController, it rebuilds
 * the list of current-meterings and power-profile pages from tags on the controller's physical
 * object, keeps or picks the selected sub-page, and refreshes every sub-page. The rebuild runs
 * only while a dirty flag is set, and four messenger subscriptions set that flag and refresh at
 * once. The cached controller also drives the Linux support check and the accounting-settings
 * warning.
 */
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Melnoro.ViewModel.PageViewModels.CurrentData
{
    public class CurrentDataMainViewModel : CurrentDataViewModelBase
    {
        private readonly ViewModelState _viewState;
        /// <summary>
        /// Replaced rather than edited on each rebuild, so the view receives a new collection once
        /// CurrentData is raised.
        /// </summary>
        private List<CurrentDataViewModelBase> _current_data;
        private CurrentDataViewModelBase _selectedData;
        AgentController _currentController;
        /// <summary>
        /// Starts true so the first Refresh builds the list. It is cleared after every Refresh that
        /// reaches a controller and set again only by ForceRefresh.
        /// </summary>
        private bool _needRefresh;

        public CurrentDataMainViewModel(IServiceLocator services, IMessenger messenger) : base(services, messenger)
        {
            _current_data = new List<CurrentDataViewModelBase>();
            _viewState = Service.GetInstance<ViewModelState>();
            _needRefresh = true;

            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
            MessengerInstance.Register<ObjectRemovedByUserMessage>(this, OnObjectsRemoved);
            MessengerInstance.Register<ObjectsAddedByUserMessage>(this, OnObjectsAdded);
        }

        public override void Hide()
        {
            base.Hide();
            // Stops work running on the shared view state when the tab leaves the screen.
            _viewState?.StopBackgroundOperations();
        }

        /// <summary>
        /// Skips the controller check if called before any Refresh has set _currentController.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.DefaultBase)
        {
            // On a Linux controller without Linux query support, the tab reports unsupported for
            // every tag.
            if (_currentController != null && _currentController.OnLinux() && !_currentController.SupportQueryOnLinux())
                return false;

            return tagID == Function;
        }

        public override TagID Function { get { return TagID.CurrentDataTab; } }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
           
        }

        private ICommand _ceeMainSettingsCommand;
        public ICommand CeeMainSettingsCommand
        {
            get
            {
                // Created once on first read and reused afterwards.
                return _ceeMainSettingsCommand ?? (_ceeMainSettingsCommand = new MelnoroCommand(GoToCEEMainSettings));
            }
        }

        public bool WarningCeeMainSettingsVisible
        {
            get
            {
                bool res = false;
                // With no controller, or a controller without a physical part, no warning is
                // shown.
                if (_currentController == null || (_currentController.Physical == null))
                    return res;
                // The warning needs at least one Meter device that supports accounting, and it is
                // suppressed again when the accounting space is UseFinalEnergy.
                res = _currentController.Physical.Devices().Any(d => (d is Model.KP.Task.Meter) && (d as Model.KP.Task.Meter).SupportAccounting);
                if (res && _currentController.Physical.Accounting.UchetSpace == Model.Iec870.Uchet.UchetSpace.UseFinalEnergy)
                    res = false;
                return res;
            }
        }

        private void GoToCEEMainSettings()
        {
            ContentControllerViewModel window = Service.GetInstance<ContentControllerViewModel>();
            if (window == null)
                return;
            // Opens the controller's physical object at its CEE main settings page in the content
            // controller.
            window.NavigateTo(_currentController.Physical.Object, PropertyType.CEEMainSettings);
        }

        public IEnumerable<CurrentDataViewModelBase> CurrentData
        {
            get
            {
                return _current_data;
            }
        }

        public CurrentDataViewModelBase SelectedData
        {
            get { return _selectedData; }
            set
            {
                // Reassigning the same page raises no notification and leaves its IsSelected flag
                // untouched.
                if (_selectedData == value)
                    return;

                // Clears the old page's flag before setting the new one, so at most one page in
                // this container is marked selected.
                if (_selectedData != null)
                    _selectedData.IsSelected = false;

                _selectedData = value;

                if (_selectedData != null)
                    _selectedData.IsSelected = true;

                this.RaisePropertyChanged(() => SelectedData);
            }
        }

        public override void Show()
        {
            Refresh();
            // Reapplies the flag because Refresh may keep the same selection, and in that case the
            // setter never runs.
            if (SelectedData != null)
                SelectedData.IsSelected = true;
            base.Show();
        }

        public override void Refresh()
        {
            var controllerQuery = _viewState.SelectedObjectsEx.FirstOrDefault();
            // With nothing selected, or with a non-controller object, the method returns before
            // clearing _needRefresh. A pending rebuild then waits for the next call that finds a
            // controller.
            if (controllerQuery == null)
                return;
            if (!(controllerQuery.BaseObject is Model.KP.AgentController))
                return;
            _currentController = (Model.KP.AgentController)controllerQuery.BaseObject;

            if (_needRefresh)
            {
                // Uses the instances from the service locator when it yields them, and otherwise
                // builds new ones with this page's services and messenger.
                var currentMeterings = Service.GetInstance<CurrentMeteringsMainViewModel>() ?? new CurrentMeteringsMainViewModel(Service, MessengerInstance);
                var powerProfiles = Service.GetInstance<PowerProfilesMainViewModel>() ?? new PowerProfilesMainViewModel(Service, MessengerInstance);

                List<CurrentDataViewModelBase> newCurrentData = new List<CurrentDataViewModelBase>();

                // The meterings page is listed when the object has FunctionCurrentData, and the
                // profiles page when it has ProfileMeas. With both tags the order is meterings
                // then profiles; with neither tag the list is empty.
                if (_currentController.Physical != null && _currentController.Physical.Object.CheckTag(Grid.TagID.FunctionCurrentData))
                    newCurrentData.Add(currentMeterings);

                if (_currentController.Physical != null && _currentController.Physical.Object.CheckTag(Grid.TagID.ProfileMeas))
                    newCurrentData.Add(powerProfiles);

                _current_data = newCurrentData;
                this.RaisePropertyChanged(() => CurrentData);

                // A selection that is still in the new list is kept; otherwise the first entry is
                // chosen. When the list is empty, the first entry is null, fails both type tests,
                // and the old selection stays.
                if (SelectedData == null || !CurrentData.Contains(SelectedData))
                {
                    var defaultSelected = CurrentData.FirstOrDefault();
                    if (defaultSelected is CurrentMeteringsMainViewModel || defaultSelected is PowerProfilesMainViewModel)
                        SelectedData = defaultSelected;
                }
            }


            // Runs on every Refresh, not only on rebuilds, so sub-pages reload their data whenever
            // the tab refreshes.
            foreach (var page in _current_data)
                page.Refresh();

            _needRefresh = false;
            base.Refresh();
            // Raised last because the warning depends on _currentController, which may have just
            // changed.
            this.RaisePropertyChanged(() => WarningCeeMainSettingsVisible);
        }

        private void OnObjectsAdded(ObjectsAddedByUserMessage obj)
        {
            // All four message handlers ignore their payload and perform the same forced rebuild.
            ForceRefresh();
        }

        private void ForceRefresh()
        {
            // Setting the flag first makes the following Refresh rebuild the page list instead of
            // only refreshing the existing pages.
            _needRefresh = true;
            Refresh();
        }

        private void OnObjectsRemoved(ObjectRemovedByUserMessage obj)
        {
            ForceRefresh();
        }

        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            ForceRefresh();
        }

        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            ForceRefresh();
        }
    }
}
