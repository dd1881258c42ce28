/*
 * Hosts the accounting configuration page and swaps its inner page according to the module
 * selected in ComponentsConfigViewModel. A Controller gets CommonAccountingConfigViewModel, an
 * AgentMeter whose device supports accounting gets MeterAccountingConfigViewModel, and anything
 * else, null included, gets EmptyPageViewModel. Selection changes arrive as
 * SelectedModuleChangedMessage. The inner page is rebuilt only while this page is selected;
 * otherwise only the title follows the module. Show rebuilds from the current selection, so a
 * change missed while hidden is caught up there.
 */
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.Properties;

namespace Melnoro.ViewModel.PageViewModels.Accounting
{
    using Strings = Melnoro.Strings.Properties.Resources;

    public class ConfigAccountingViewModel : PageViewModel
    {
        #region Private fields
        /// <summary>
        /// Inner page exposed through Content; it starts as an empty page so Refresh always has
        /// something to forward to.
        /// </summary>
        private PageViewModel _content;
        private readonly HelpIndex _helpIndex;
        private readonly ComponentsConfigViewModel _components;
        #endregion

        #region ctor
        public ConfigAccountingViewModel()
        {
            _content = new EmptyPageViewModel();
            _components = Service.GetInstance<ComponentsConfigViewModel>();
            UpdateTitile();
            MessengerInstance.Register<SelectedModuleChangedMessage>(this, OnSelectModule);
            // Its integer value is the help topic ID that F1 opens.
            _helpIndex = HelpIndex.ControllerElectricityAccounting;
        }
        #endregion

        #region PageViewModel Members
        internal override PageID ID { get { return PageID.ConfigAccounting; } }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            Show();
        }

        /// <summary>
        /// The inner page is rebuilt before Refresh, so the refresh reaches the new content rather
        /// than the old one.
        /// </summary>
        public override void Show()
        {
            base.Show();
            SelectContentFor(_components.SelectedModule);
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (_content != null)
            {
                _content.Refresh();
            }

            UpdateTitile();
        }

        public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }

        public override TagID Function { get { return TagID.TrpFndAccountingConfig; } }
        #endregion

        #region Public members
        /// <summary>
        /// The setter cleans up the outgoing page before replacing it. Assigning the same instance
        /// does nothing, so a page is not cleaned up while it is still shown.
        /// </summary>
        public PageViewModel Content
        {
            get { return _content; }
            private set
            {
                if (_content == value) return;

                if (_content != null)
                {
                    _content.Cleanup();
                }

                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Opens the help file under the configured doc path, at the topic whose ID is the
                // numeric value of _helpIndex written as a string.
                Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)_helpIndex).ToString());
            }
        }
        #endregion

        #region Private members
        private void UpdateTitile()
        {
            UpdateTitileFrom(_components?.SelectedModule); // may be null
        }

        private void UpdateTitileFrom(Base module)
        {
            // Any module that is not a Controller, null included, gets the plain accounting title.
            Title = module is Controller ? Strings.AccountingCEE : Strings.Accounting;
        }

        private void OnSelectModule(SelectedModuleChangedMessage msg)
        {
            if (IsSelected)
            {
                SelectContentFor(msg.SelectedModule);
            }
            else
            {
                UpdateTitileFrom(msg.SelectedModule);
            }
        }

        /// <summary>
        /// Every call assigns a new page instance, so the previous page is cleaned up through the
        /// Content setter even when the module has not changed.
        /// </summary>
        private void SelectContentFor(Base module)
        {
            if (module == null)
            {
                Content = new EmptyPageViewModel();
                return;
            }

            var controller = module as Controller;
            if (controller != null)
            {
                Content = new CommonAccountingConfigViewModel(controller);
            }
            else
            {
                var meter = module as AgentMeter;
                if (meter != null && meter.Device.SupportAccounting())
                {
                    Content = new MeterAccountingConfigViewModel(meter);
                }
                else
                {
                    Content = new EmptyPageViewModel();
                }
            }

            UpdateTitileFrom(module);
        }
        #endregion
    }
}
