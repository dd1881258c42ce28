/*
 * Backs the main tab. Show and Hide switch its visibility, it holds one replaceable child view
 * model as Content, and it re-exposes two commands taken from ConfigViewModel. The constructor
 * fetches Workspace and ViewModelState once, the first through Service and the second through
 * ServiceLocator.Current.
 */
namespace Melnoro.ViewModel.PageViewModels.Main
{
    using System.Windows.Input;

    using GalaSoft.MvvmLight;

    using Grid;

    using CommonServiceLocator;

    using Melnoro.Model.KP;

    public class MainPageViewModel : PageViewModel
    {
        #region Fields

        private AgentController _selectedControllerAgent;

        private bool _isVisible;

        private readonly Workspace _workspace;

        private readonly ViewModelState _viewState;

        private ViewModelBase _content;

        #endregion

        #region Constructors and Destructors

        public MainPageViewModel()
        {
            _workspace = Service.GetInstance<Workspace>();
            _viewState = ServiceLocator.Current.GetInstance<ViewModelState>();
        }

        #endregion

        #region Public Properties

        internal override PageID ID
        {
            get
            {
                return PageID.MainPage;
            }
        }

        #endregion

        #region Properties

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Unlike Content, this setter has no equality check, so every set raises a change
                // even when the value is the same.
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public ViewModelBase Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Assigning the view model that is already shown returns early, so it is not
                // cleaned up while it is still in use.
                if (_content == value)
                {
                    return;
                }

                // The outgoing view model is cleaned up before it is dropped. Setting null
                // therefore cleans up the old content and leaves the page with no content.
                if (_content != null)
                {
                    _content.Cleanup();
                }

                _content = value;

                RaisePropertyChanged(() => Content);
            }
        }

        public ICommand WriteConfigToCacheCommand
        {
            get
            {
                // Resolved from Service on every read instead of being cached, so the command
                // comes from whatever instance the locator returns at that moment.
                return Service.GetInstance<ConfigViewModel>().WriteCommandToCache;
            }
        }

        public ICommand UpdateBoot
        {
            get
            {
                // Resolved the same way as WriteConfigToCacheCommand, on every read.
                return Service.GetInstance<ConfigViewModel>().UpdateBoot;
            }
        }

        public override TagID Function
        {
            get
            {
                return TagID.MainTab;
            }
        }

        #endregion

        #region Public Methods and Operators

        public override bool FunctionSupported(TagID tagID = TagID.ID_None)
        {
            // Returns true only for MainTab. Called with no argument, the default ID_None gives
            // false.
            return tagID == Function;
        }

        /// <summary>
        /// This page has no navigation target, so the call does nothing.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override void Show()
        {
            IsVisible = true;
        }

        public override void Hide()
        {
            IsVisible = false;
        }

        #endregion
    }
}
