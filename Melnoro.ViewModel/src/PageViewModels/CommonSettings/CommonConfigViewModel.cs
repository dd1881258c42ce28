/*
 * Picks and hosts the page shown under the common-settings function, based on the module selected
 * in the shared components view model. The constructor asks SelectContentFor for a page once, and
 * the Content setter installs it, cleans up the page it replaces and copies the new page's title
 * up. A controller gets a controller settings page, which is cached and reused while the same
 * controller is passed. A null module, or an agent module whose device is a subblock, gets an
 * empty page. Every other module gets a communication settings page. Refresh and Cleanup are
 * passed on to the hosted page.
 */
using System.Linq.Expressions;
using CommonServiceLocator;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.CommonSettings
{
    public class CommonConfigViewModel : PageViewModel
    {
        private Controller _controller;
        private ControllerCommonConfigViewModel _controllerCommonCfg;

        private PageViewModel _content;
        private readonly ComponentsConfigViewModel _components;

        public CommonConfigViewModel()
        {
            Title = Resources.CommonSettings;

            // Content is chosen from SelectedModule only here at construction; nothing in this
            // class chooses it again later.
            _components = Service.GetInstance<ComponentsConfigViewModel>();
            Content = SelectContentFor(_components.SelectedModule);

        }

        internal override PageID ID
        {
            get { return PageID.CommonConfig; }
        }

        public override void NavigateTo(Grid.IObjectBase @object, PropertyType? propertyType = null)
        {
           
        }

        /// <summary>
        /// True only for the CommonCfg tag, so the default Unknown argument gives false.
        /// </summary>
        public override bool FunctionSupported(Grid.TagID tagID = Grid.TagID.Unknown)
        {
            return tagID == Function;
        }

        #region Overrides of CommandsViewModelBase

        public override TagID Function
        {
            get
            {
                return Grid.TagID.CommonCfg;
            }
        }

        #endregion

        /// <summary>
        /// The base refresh runs before the hosted page's, while Cleanup below runs in the opposite
        /// order, hosted page first.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (_content != null)
                _content.Refresh();
        }

        public override void Cleanup()
        {
            if (_content != null)
                _content.Cleanup();

            base.Cleanup();
        }

        public PageViewModel Content
        {
            get { return _content; }
            // Assigning the instance already shown does nothing, so the current page is not
            // cleaned up by being set again.
            private set
            {
                if (_content == value)
                    return;

                // The replaced page is cleaned up before the new one takes its place.
                if (_content != null)
                    _content.Cleanup();

                _content = value;

                // A blank title on the new page leaves the current title, such as the resource
                // text set in the constructor, unchanged.
                if (!string.IsNullOrEmpty(_content.Title))
                    Title = _content.Title;


                this.RaisePropertyChanged(() => Content);
            }
        }

        private PageViewModel SelectContentFor(Base module)
        {
            if (module != null)
            {
                AgentModule agentModule = module as AgentModule;
                if (agentModule != null)
                {
                    // An agent module whose device is a subblock gets an empty page; other agent
                    // modules go on to the controller check below.
                    var subblock = agentModule.Device as SubblocBase;
                    if (subblock != null)
                        return new EmptyPageViewModel();
                }
            }
            else
                return new EmptyPageViewModel();

            var controller = module as Controller;
            if (controller != null)
            {
                // A new controller page is built only on first use or when a different controller
                // is passed, and the previous page is cleaned up first; passing the same
                // controller again returns the cached instance.
                if (_controllerCommonCfg == null || controller != _controller)
                {
                    if (_controllerCommonCfg != null)
                        _controllerCommonCfg.Cleanup();

                    _controllerCommonCfg = new ControllerCommonConfigViewModel(controller);
                    _controller = controller;
                }

                return _controllerCommonCfg;
            }

            // Any non-null module not handled above gets a communication settings page, built new
            // on each call.
            return new Communication.CommonCommunicationConfigViewModel(module);
        }
    }
}
