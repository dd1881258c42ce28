/*
 * Shows the communication settings page for the module selected in the components configuration
 * view model. The constructor reads that selection once, picks a child page view model from the
 * module's runtime type, and exposes it as Content. The outer page passes Refresh and Cleanup on
 * to the child. It takes the child's title when the child has one and otherwise keeps the generic
 * communication title. Pressing F1 opens the help file at this page's topic id.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.ViewModel.PageViewModels.Service;
using System.Windows.Input;
using System.Windows.Forms;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Common.Strings.Properties;
using HelpNavigator = System.Windows.Forms.HelpNavigator;
using Settings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public class CommunicationConfigViewModel: PageViewModel
    {
        /// <summary>
        /// Current child page. It is replaced only through the Content setter, which cleans up the
        /// previous child first.
        /// </summary>
        private PageViewModel _content;
        private readonly ComponentsConfigViewModel _components;
        private readonly HelpIndex _helpIndex;

        public CommunicationConfigViewModel()
        {
            Title = Resources.Communication;
            _components = Service.GetInstance<ComponentsConfigViewModel>();
            // Content is chosen once here from the current selection, and nothing in this class
            // reacts to a later change of the selected module.
            Content = SelectContentFor(_components.SelectedModule);
            _helpIndex = HelpIndex.Communication;
        }

        public override void Cleanup()
        {
            // The child page is cleaned up before the base, so its own handlers are released along
            // with this page's.
            if (_content != null) _content.Cleanup();
            base.Cleanup();
        }
        internal override PageID ID { get { return PageID.CommunicationConfig; } }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
        public override void Refresh()
        {
            base.Refresh();
            if (_content != null)
                _content.Refresh();
        }
        public override bool FunctionSupported(TagID tagID = TagID.NULL)
        {
            // Only a tag equal to this page's Function counts as supported, so the default
            // argument is supported only if it equals Function.
            return tagID == Function;
        }
        public override TagID Function { get { return TagID.DevCfg_CommunicationConfigVM_Function; } }
        public PageViewModel Content
        {
            get { return _content; }
            private set
            {
                // Assigning the same instance again does nothing, so a child that is still in use
                // is not cleaned up.
                if (_content == value)
                    return;
                if (_content != null)
                    _content.Cleanup();
                _content = value;
                // A null or empty child title keeps the previous Title, which at first is the
                // generic communication title.
                if (!string.IsNullOrEmpty(_content.Title))
                    Title = _content.Title;
                RaisePropertyChanged(() => Content);
            }
        }

        public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.F1)
                return;
            // The help topic is addressed by the numeric value of the help index enum, turned into
            // text. The file path joins the documentation folder and the help file name from
            // settings.
            Help.ShowHelp(null, System.IO.Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)_helpIndex).ToString());
        }

        /// <summary>
        /// Type checks run in order and the first match wins, so if one module type derives from
        /// another, this order decides which page it gets. Any module that matches nothing gets the
        /// common page.
        /// </summary>
        private PageViewModel SelectContentFor(Base module)
        {
            // No selection at all, or an agent module whose device is a subblock, gets an empty
            // page.
            if (module == null
                || module is AgentModule && ((AgentModule) module).Device is SubblocBase)
            {
                return new EmptyPageViewModel();
            }

            AgentMeter meter = module as AgentMeter;
            if (meter != null)
                return new ElectricityMeterCommunicationConfigViewModel(meter);

            InterfaceLAN lan = module as InterfaceLAN;
            if (lan != null)
                return new LanCommunicationConfigViewModel(lan);

            InterfaceRS232 rs232 = module as InterfaceRS232;
            if (rs232 != null)
                return new RS232CommunicationConfigViewModel(rs232);

            InterfaceRS485 rs485 = module as InterfaceRS485;
            if (rs485 != null)
                return new RS485CommunicationConfigViewModel(rs485);

            InterfaceCAN can = module as InterfaceCAN;
            if (can != null)
                return new CANCommunicationConfigViewModel(can);

            AgentServer server = module as AgentServer;
            if (server != null)
                return new AgentServesTemplateConfigViewModel(server);

            AgentPanelOperator agentPanelOperator = module as AgentPanelOperator;
            if (agentPanelOperator != null)
                return new AgentOperatorPanelConfigViewModel(agentPanelOperator);

            return new CommonCommunicationConfigViewModel(module);
        }
    }
}
