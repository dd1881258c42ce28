/*
 * Builds the data broadcast page as a set of tab pages for the selected controller and tracks
 * which tab is current. The constructor fills the tabs once. There is always a general page and an
 * addressing tables page. A relay page is added only when the controller supports retransmission
 * in addressing tables. Assigning Tabs raises a change notification and then selects the first
 * tab, and selecting a tab moves the IsSelected flag from the previous tab to the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using NLog;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;

namespace Melnoro.ViewModel.PageViewModels.Addressing
{
    public class DataBroadcastMainViewModel : PageViewModel
    {
        protected readonly ComponentsConfigViewModel Component;
        private List<PageViewModel> _tabs;
        private PageViewModel _selectedTab;

        public DataBroadcastMainViewModel(ComponentsConfigViewModel component)
        {
            Title = Resources.DataBroadcast;
            Component = component;
            // The list must exist before LoadTabs runs, because the Tabs setter compares the new
            // value against it with SequenceEqual.
            _tabs = new List<PageViewModel>();
            LoadTabs();
        }

        /// <summary>
        /// Загрузка вкладок для каждого из типов таблиц адресации
        /// </summary>
        private void LoadTabs()
        {
            var tabs = new List<PageViewModel>();
            // Общая страница
            tabs.Add(new AddressingTablesPageViewModel());
            // Таблицы адресаци:
            tabs.Add(new AddressingTablesConfigViewModel(Component));

            // Without retransmission support the page has two tabs; with it, the relay page
            // becomes the third tab.
            if (ExtensionsModel.SupportRetransmissionInAddressingTables(Component.SelectedController))
            {
                // Страница ретрансляции данных
                tabs.Add(new DataRelayConfigViewModel(Component));
            }

            // Assigning through the property rather than the field raises the change notification
            // and selects the first tab.
            Tabs = tabs;
        }

        internal override PageID ID => PageID.DataBroadcastMain;

        public override TagID Function => TagID.DataBroadcastMain;

        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        #region IMasterDetail

        public IEnumerable<PageViewModel> Tabs
        {
            get { return _tabs; }
            private set
            {
                // The same tab instances in the same order are ignored, which also keeps the
                // current selection.
                if (_tabs.SequenceEqual(value)) return;
                _tabs = value.ToList();
                try
                {
                    // A failing change notification is only logged, so the first tab is still
                    // selected below.
                    RaisePropertyChanged(() => Tabs);
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Error(e);
                }
                // An empty tab list leaves the selection null.
                SelectedTab = _tabs.FirstOrDefault();
            }
        }

        public PageViewModel SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if (_selectedTab == value) return;
                // Clearing the old flag before setting the new one means only the current tab is
                // flagged through this property.
                if (_selectedTab != null) _selectedTab.IsSelected = false;
                _selectedTab = value;
                if (_selectedTab != null) _selectedTab.IsSelected = true;
                RaisePropertyChanged(() => SelectedTab);
            }
        }

        #endregion
    }
}
