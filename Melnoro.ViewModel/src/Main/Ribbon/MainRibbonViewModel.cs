/*
 * Holds the ribbon's tab list and its selected tab, and narrows the tabs to those that support
 * every selected tree object whenever a SelectionChangedMessage arrives. It remembers the last
 * chosen tab separately for controller selections and for other selections, so a rebuilt list can
 * reselect the matching tab by its Function. The flags _updatingTabsList and _notUserSelectedTab
 * tell the SelectedTab setter whether a change comes from list rebuilding or from code rather than
 * from the user. The help and manual commands delegate to the first help group of the help tab,
 * and the address-space commands are read from ServiceViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using Grid;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Main.Ribbon.Groups;
using Melnoro.ViewModel.Main.Ribbon.Tabs;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.Main.Ribbon
{
    public class MainRibbonViewModel : NavigatedViewModel
    {
        #region Fields

        /// <summary>
        /// Fixed, ordered set of candidate tabs. RefreshTreeSelection filters it and keeps this
        /// order, and its first entry is the fallback tab when nothing is selected.
        /// </summary>
        private readonly IList<TabViewModelBase> _allTabs;
        private readonly HelpTabViewModel _helpTab;
        private IEnumerable<TabViewModelBase> _tabs;
        private TabViewModelBase _selectedTab;

        private ICommand _openHelpCommand;
        private ICommand _openManualCommand;
        /// <summary>
        /// Set only while the Tabs setter raises its change notification, so SelectedTab changes
        /// made during that notification are not saved as the last tab.
        /// </summary>
        private bool _updatingTabsList;
        /// <summary>
        /// True while code rather than the user sets SelectedTab, so a BackTabViewModel chosen this
        /// way is not treated as a request to open the controllers list.
        /// </summary>
        private bool _notUserSelectedTab;
        #endregion

        #region Constructor

        public MainRibbonViewModel()
        {
            _notUserSelectedTab = false;
            _helpTab = new HelpTabViewModel();
            _allTabs = new List<TabViewModelBase>
            {
                new MainTabViewModel(),
                _helpTab,
            };
            // Channel selections start out remembering the main tab's Function.
            LastChannelTab = _allTabs.First().Function;
            LastControllerTab = (TagID)31933;
            // The Tabs setter calls GetLastTab, which reads ViewModelState through the service
            // locator, so that state is used during construction. The next assignment then forces
            // the first tab whatever tab was remembered.
            Tabs = new List<TabViewModelBase> { _allTabs.First(), _helpTab };
            _notUserSelectedTab = true;
            SelectedTab = Tabs.First();
            _notUserSelectedTab = false;

            // Every selection change rebuilds the visible tab list.
            MessengerInstance.Register<SelectionChangedMessage>(this, msg => RefreshTreeSelection());
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        #endregion

        #region Properties

        public IEnumerable<TabViewModelBase> Tabs
        {
            get { return _tabs; }
            private set
            {
                _updatingTabsList = true;
                _tabs = value.ToList();
                RaisePropertyChanged(() => Tabs);
                _updatingTabsList = false;

                var lastTab = GetLastTab();

                _notUserSelectedTab = true;
                // Prefer the tab whose Function matches the one remembered for the current kind of
                // selection; otherwise take the first tab, or null for an empty list.
                SelectedTab = _tabs.Any(t => t.Function == lastTab)
                  ? _tabs.FirstOrDefault(t => t.Function == lastTab)
                  : _tabs.FirstOrDefault();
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

                // When the user picks the back tab, it is stored without raising PropertyChanged
                // or updating ViewModelState.Function, and the controllers list is opened instead.
                if(!_notUserSelectedTab && value is BackTabViewModel)
                {
                    _selectedTab = value;

                    OpenControllersList();

                    return;
                }

                // The remembered tab changes only outside list rebuilding. Clearing the selection
                // saves the tab being left, switching between two tabs saves the new one, and the
                // first assignment from null saves nothing.
                if (!_updatingTabsList)
                {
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

                // Publishes the active function to shared state; a null selection leaves the
                // previous value there.
                Service.GetInstance<ViewModelState>().Function = SelectedTab.Function;
            }
        }

        public TagID LastChannelTab { get; private set; }

        public TagID LastControllerTab { get; private set; }

        public ICommand SaveAddressSpaceCommand
        {
            // Resolved on every read, and yields null when the locator returns no
            // ServiceViewModel.
            get { return Service.GetInstance<ServiceViewModel>()?.SaveAddressSpaceCommand; }
        }

        public ICommand SaveAddressSpaceAsCommand
        {
            get { return Service.GetInstance<ServiceViewModel>()?.SaveAddressSpaceAsCommand; }
        }

        public ICommand LoadAddressSpaceCommand
        {
            get { return Service.GetInstance<ServiceViewModel>()?.LoadAddressSpaceCommand; }
        }

        #endregion

        #region OpenHelpCommand

        /// <summary>
        /// Команда "Открыть справку".
        /// </summary>
        public ICommand OpenHelpCommand
        {
            // Created on first access and reused afterwards.
            get { return _openHelpCommand ?? (_openHelpCommand = new MelnoroCommand(OpenHelp)); }
        }

        #endregion

        #region OpenManualCommand

        /// <summary>
        /// Команда "Открыть документацию".
        /// </summary>
        public ICommand OpenManualCommand
        {
            get { return _openManualCommand ?? (_openManualCommand = new MelnoroCommand(OpenManual)); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Writes the tab to the controller slot when the first selected object wraps an
        /// AgentController, and to the channel slot otherwise. Does nothing when nothing is
        /// selected.
        /// </summary>
        private void SaveLastTab(TagID tab)
        {
            var selected = Service.GetInstance<ViewModelState>().SelectedObjectsEx.FirstOrDefault();
            if (selected == null)
                return;

            if(selected.BaseObject is AgentController)
            {
                LastControllerTab = tab;
                return;
            }

            LastChannelTab = tab;
        }

        /// <summary>
        /// Mirrors SaveLastTab; with no selection it returns the channel slot.
        /// </summary>
        private TagID GetLastTab()
        {
            var selected = Service.GetInstance<ViewModelState>().SelectedObjectsEx.FirstOrDefault();
            if (selected == null)
                return LastChannelTab;

            if (selected.BaseObject is AgentController)
            {
                return LastControllerTab;
            }

            return LastChannelTab;
        }

        private void RefreshTreeSelection()
        {
            var state = Service.GetInstance<ViewModelState>();

            // With no selection, only the first tab is offered. Otherwise a tab stays only if its
            // Support accepts every selected object. HelpTabViewModel accepts all objects, so it
            // is kept whenever something is selected.
            var tabs = !state.SelectedObjects.Any()
                ? new List<TabViewModelBase> { _allTabs.First() }
                : (from tab in _allTabs where state.SelectedObjects.All(tab.Support) select tab).ToList();

            // An unchanged list returns early, so the current selection is left alone.
            if (Tabs.SequenceEqual(tabs)) return;

            Tabs = tabs;
            // The Tabs setter has already picked a tab; this is a second fallback in case that
            // choice is not in the new list.
            if (!Tabs.Contains(SelectedTab))
                SelectedTab = Tabs.FirstOrDefault();
        }

        private void OpenControllersList()
        {
            var state = Service.GetInstance<ViewModelState>();

            state?.OpenControllersList();
        }

        #endregion

        /// <summary>
        /// Resolved from ServiceLocator.Current on each access rather than cached.
        /// </summary>
        private IServiceLocator Service
        {
            get { return ServiceLocator.Current; }
        }

        #region OpenHelp/OpenManual

        /// <summary>
        /// Открыть справку вызвать через "вложение".
        /// </summary>
        private void OpenHelp()
        {
            if (_helpTab == null)
                return;

            // Runs the open-help command of the first HelpGroupViewModel in the help tab, with a
            // null parameter. If there is no such group, nothing happens.
            var helpGroups = _helpTab.Groups.Where(g => g is HelpGroupViewModel);
            if (helpGroups.Count() > 0)
                (helpGroups.First() as HelpGroupViewModel).OpenHelpCommand.Execute(null);
        }

        /// <summary>
        /// Открыть документацию через "вложение".
        /// </summary>
        private void OpenManual()
        {
            if (_helpTab == null)
                return;

            var helpGroups = _helpTab.Groups.Where(g => g is HelpGroupViewModel);
            if (helpGroups.Count() > 0)
                (helpGroups.First() as HelpGroupViewModel).OpenManualCommand.Execute(null);
        }

        #endregion

        public void SelectConfigTab()
        {
        }
    }
}
