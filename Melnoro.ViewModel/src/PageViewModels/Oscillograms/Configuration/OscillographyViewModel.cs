/*
 * Hosts the oscillography page as a set of child tabs. The constructor creates three tab view
 * models in a fixed order and assigns them through the Tabs setter. That setter selects the first
 * tab, and SelectedTab marks it with IsSelected while clearing the flag on the tab it replaces.
 */
namespace Melnoro.ViewModel.PageViewModels.Oscillograms.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using Grid;

    using NLog;

    using Melnoro.Strings.Properties;

    public class OscillographyViewModel : PageViewModel
    {
        #region Fields

        protected readonly ComponentsConfigViewModel Component;

        private List<PageViewModel> _tabs;

        private PageViewModel _selectedTab;

        #endregion

        #region Constructors and Destructors

        public OscillographyViewModel()
        {
            Title = Resources.Oscillography;
            Component = Service.GetInstance<ComponentsConfigViewModel>();

            // Must be a non-null list before LoadTabs runs, because the Tabs setter first compares
            // the incoming tabs with this list using SequenceEqual.
            _tabs = new List<PageViewModel>();

            LoadTabs();
        }

        private void LoadTabs()
        {
            var tabs = new List<PageViewModel>
                           {
                      new OscillographyCommonConfigViewModel(),
                      new OscillogramsConfigViewModel(),
                      new EnvelopesConfigViewModel()
                  };
            Tabs = tabs;
        }

        #endregion

        #region Public Properties

        internal override PageID ID
        {
            get
            {
                return PageID.Oscillography;
            }
        }

        #endregion

        #region Properties

        public override TagID Function
        {
            get
            {
                return TagID.ID_None;
            }
        }

        public IEnumerable<PageViewModel> Tabs
        {
            get
            {
                return _tabs;
            }
            private set
            {
                // Returns early when the same tab instances arrive in the same order, which keeps
                // the current selection. On the first load, the empty list differs from the three
                // new tabs, so the setter continues.
                if (_tabs.SequenceEqual(value))
                {
                    return;
                }
                // Stores its own list built from the sequence, so later changes to the caller's
                // collection do not affect the tabs.
                _tabs = value.ToList();
                try
                {
                    RaisePropertyChanged(() => Tabs);
                }
                catch (Exception e)
                {
                    // An exception raised while notifying is logged and swallowed, so the first
                    // tab is still selected below.
                    LogManager.GetCurrentClassLogger().Error(e);
                }
                // Empty input gives null here, which clears the selection.
                SelectedTab = _tabs.FirstOrDefault();
            }
        }

        public PageViewModel SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (_selectedTab == value)
                {
                    return;
                }
                // The old tab is cleared before the new one is flagged, so at most one tab is
                // marked selected by this view model.
                if (_selectedTab != null)
                {
                    _selectedTab.IsSelected = false;
                }
                _selectedTab = value;
                if (_selectedTab != null)
                {
                    _selectedTab.IsSelected = true;
                }
                RaisePropertyChanged(() => SelectedTab);
            }
        }

        #endregion

        #region Public Methods and Operators

        public override bool FunctionSupported(TagID tagID = TagID.ID_None)
        {
            // Returns true only for ID_None, which is also the default argument.
            return tagID == Function;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        #endregion
    }
}
