/*
 * Drives the ribbon's tab strip for the configuration view. It keeps a fixed list of every tab
 * and, whenever the tree selection changes, shows only the tabs whose Support accepts every
 * selected object. The shown list and the selected tab are tied together: replacing Tabs reselects
 * the tab last remembered for the kind of object selected (controller or other). Each selection
 * that passes the guards is remembered and published to the shared ViewModelState. Code-driven
 * selections raise _notUserSelectedTab around the assignment, so choosing the back tab opens the
 * controllers list only when the user clicks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Main.Ribbon.Tabs;
using Melnoro.ViewModel.Messages;
using Grid;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon
{
    public class ConfigRibbonViewModel : NavigatedViewModel
    {
        #region Fields

        /// <summary>
        /// Sentinel function value. SetFirstTab skips tabs that carry it, and RefreshSelectedTab
        /// treats a remembered controller tab equal to it as absent.
        /// </summary>
        private const TagID FeatureSelectionFunction = (TagID)(-1);

        private IEnumerable<TabViewModelBase> _tabs;
        private TabViewModelBase _selectedTab;
        /// <summary>
        /// Every tab in fixed order. The first item is the back tab, which RefreshTreeSelection
        /// shows alone when nothing is selected.
        /// </summary>
        private readonly List<TabViewModelBase> _allTabs;
        private ConfigTabViewModel _configTab;
        private HelpTabViewModel _helpTab;
        ICommand _openHelpCommand;
        ICommand _openManualCommand;
        /// <summary>
        /// True only while Tabs raises its change notification, so selections pushed by bindings at
        /// that moment do not overwrite the remembered tabs.
        /// </summary>
        private bool _updatingTabsList;
        /// <summary>
        /// True while code, not the user, assigns SelectedTab. The SelectedTab setter checks it
        /// before opening the controllers list for the back tab.
        /// </summary>
        private bool _notUserSelectedTab;
        #endregion

        #region Constructors

        public ConfigRibbonViewModel()
        {
            _notUserSelectedTab = false;
            _configTab = new ConfigTabViewModel();
            _helpTab = new HelpTabViewModel();

			_allTabs = new List<TabViewModelBase>
			{
                new BackTabViewModel(),
                _configTab, 
                new CurrentDataTabViewModel(),
                new ServiceTabViewModel(),
                new EventLogsTabViewModel(),
                new OscillogramsTabViewModel(),
                new DiagnosticsTabViewModel(),
                _helpTab
			};

			// Starting memory: non-controller selections return to the back tab's function, and
			// controllers return to the configuration tab.
			LastChannelTab = _allTabs.First().Function;
			LastControllerTab = _configTab.Function;

			// The initial strip holds only the back tab and the help tab. SetFirstTab then tries
			// the first of them that is not the sentinel.
			Tabs = new List<TabViewModelBase> { _allTabs.First(), _helpTab};
			SetFirstTab();

			MessengerInstance.Register<SelectionChangedMessage>(this, msg => RefreshTreeSelection());
			MessengerInstance.Register<SelectedMainWindowChangedMessage>(this, msg => RefreshSelectedTab());
        }		

		#endregion

		#region Commands

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            SelectConfigTab();
        }

        public void SelectConfigTab()
        {
            // Does nothing when the current selection does not allow the configuration tab.
            if (Tabs.Contains(_configTab))
            {
                _notUserSelectedTab = true;
                SelectedTab = _configTab;
                _notUserSelectedTab = false;
            }
        }
		public IEnumerable<TabViewModelBase> Tabs
		{
			get { return _tabs; }
			private set
			{
				_updatingTabsList = true;
				// Copied to a list, so later reads and the SequenceEqual check in
				// RefreshTreeSelection see a fixed snapshot.
				_tabs = value.ToList();
				RaisePropertyChanged(() => Tabs);
                _updatingTabsList = false;

                var lastTab = GetLastTab();

                _notUserSelectedTab = true;
                // Falls back to the first tab, or null on an empty list, when the remembered
                // function is not in the new list.
                SelectedTab = _tabs.Any(t => t.Function == lastTab) ?
                    _tabs.FirstOrDefault(t => t.Function == lastTab) : _tabs.FirstOrDefault();
                _notUserSelectedTab = false;
			}
		}

		public TabViewModelBase SelectedTab
		{
			get { return _selectedTab; }
			set
			{
				if (_selectedTab == value)
					return;
                // The back tab acts as a button and is never stored as the selection. When the
                // user clicks it, the controllers list opens and the previous tab stays selected.
                if (value is BackTabViewModel)
                {
                    if(!_notUserSelectedTab)
                        OpenControllersList();
                    return;
                }

				if (!_updatingTabsList)
				{
					// Only a switch from a tab to nothing, or from one tab to another, is
					// remembered; the first selection from null is not. For example, moving from
					// config to event logs with a controller selected stores the event logs
					// function in LastControllerTab.
					if (value == null && _selectedTab != null)
					{
						SaveLastTab(_selectedTab.Function);
					}
					else if (value != null && _selectedTab != null)
					{
						SaveLastTab(value.Function);
					}
				}

				_selectedTab = value;
				RaisePropertyChanged(() => SelectedTab);

				if (SelectedTab == null)
					return;

				// Publishes the chosen tab's function to the shared state that other view models
				// read.
				Service.GetInstance<ViewModelState>().Function = SelectedTab.Function;
			}
		}

		public TagID LastChannelTab
		{
			get; private set;
		}

		public TagID LastControllerTab
		{
			get; private set;
		}

        public ICommand SaveAddressSpaceCommand
        {
            get
            {
                // Resolved on every read; returns null when the locator yields no
                // ServiceViewModel.
                var serviceTabVM = Service.GetInstance<ServiceViewModel>();
                return serviceTabVM != null ? serviceTabVM.SaveAddressSpaceCommand : null;
            }
        }

        public ICommand SaveAddressSpaceAsCommand
        {
            get
            {
                var serviceTabVM = Service.GetInstance<ServiceViewModel>();
                return serviceTabVM != null ? serviceTabVM.SaveAddressSpaceAsCommand : null;
            }
        }

        public ICommand LoadAddressSpaceCommand
        {
            get
            {
                var serviceTabVM = Service.GetInstance<ServiceViewModel>();
                return serviceTabVM != null ? serviceTabVM.LoadAddressSpaceCommand : null;
            }
        }

        public ICommand OpenHelpCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _openHelpCommand ??
                       (_openHelpCommand = new MelnoroCommand(OpenHelp));
            }
        }

        public ICommand OpenManualCommand
        {
            get
            {
                return _openManualCommand ??
                    (_openManualCommand = new MelnoroCommand(OpenManual));
            }
        }

		#endregion

		#region Methods

		private void SetFirstTab()
		{
		    // Deferred query, evaluated against the current Tabs when FirstOrDefault runs.
		    var filteredTabs = Tabs.Where(t => t.Function != FeatureSelectionFunction);
            _notUserSelectedTab = true;
			SelectedTab = filteredTabs.FirstOrDefault();
            _notUserSelectedTab = false;
		}

		private void SaveLastTab(TagID tab)
		{
			// Only the first selected object decides which memory slot is written. With nothing
			// selected, nothing is saved.
			var selected = Service.GetInstance<ViewModelState>().SelectedObjectsEx.FirstOrDefault();
			if (selected == null)
				return;

			if (selected.BaseObject is AgentController)
			{
				LastControllerTab = tab;
			}
			else
			{
				LastChannelTab = tab;
			}
		}

		private TagID GetLastTab()
		{
			var selected = Service.GetInstance<ViewModelState>().SelectedObjectsEx.FirstOrDefault();
			// With no selection, the non-controller memory is used.
			if (selected == null)
				return LastChannelTab;

			if (selected.BaseObject is AgentController)
			{
				return LastControllerTab;
			}
			else
			{
				return LastChannelTab;
			}
		}

		private void RefreshSelectedTab()
		{
			// Keeps the current tab when the remembered controller tab is a real function still
			// present in the strip. Otherwise it reselects the first tab and rebuilds the strip
			// from the tree.
			if ((LastControllerTab != FeatureSelectionFunction) && Tabs.Any(t => t.Function == LastControllerTab))
				return;
			SetFirstTab();
			RefreshTreeSelection();
		}

		internal void RefreshTreeSelection()
		{
			var state = Service.GetInstance<ViewModelState>();

		    List<TabViewModelBase> newTabs = new List<TabViewModelBase>();

            if (!state.SelectedObjects.Any())
            {
                newTabs.Add(_allTabs.First());
            }
            else
            {
                // A tab stays only if its Support accepts every selected object, and _allTabs
                // order is kept.
                newTabs = _allTabs.Where(
                    tab => state.SelectedObjects.All(tab.Support)).ToList();
            }

		    List<TabViewModelBase> allowedTabs = newTabs;
            
            // An unchanged list (the same tabs in the same order) leaves the selection untouched.
            if (Tabs.SequenceEqual(allowedTabs))
				return;

			Tabs = allowedTabs;

		    // if not exists in allowed tabs - select first or none
			if (Tabs.Contains(SelectedTab))
				return;

            // Covers the case where the Tabs setter could not move the selection, for example when
            // its choice was the back tab, which SelectedTab ignores, leaving a tab that is no
            // longer shown.
            _notUserSelectedTab = true;
			SelectedTab = Tabs.FirstOrDefault();
            _notUserSelectedTab = false;
		}
		private void OpenControllersList()
		{
            // The null-conditional call skips the action when the locator returns no
            // ViewModelState.
            Service.GetInstance<ViewModelState>()?.OpenControllersList();
        }
        private IServiceLocator Service
        {
            get { return ServiceLocator.Current; }
        }

        private void OpenHelp()
        {

            if (_helpTab == null) return;
            // Delegates to the first HelpGroupViewModel among the help tab's groups. Without one,
            // the call does nothing.
            var helpGropup = _helpTab.Groups.Where(g => g is Groups.HelpGroupViewModel);
            if (helpGropup.Count() > 0)
            {
                var result = helpGropup.First() as Groups.HelpGroupViewModel;
                result.OpenHelpCommand.Execute(null);
            }
        }

        private void OpenManual()
        {
            if (_helpTab == null) return;
            // Same lookup as OpenHelp, but runs the manual command instead.
            var helpGropup = _helpTab.Groups.Where(g => g is Groups.HelpGroupViewModel);
            if (helpGropup.Count() > 0)
            {
                var result = helpGropup.First() as Groups.HelpGroupViewModel;
                result.OpenManualCommand.Execute(null);
            }
        }

		#endregion
    }
}
