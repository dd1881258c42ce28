/*
 * Stores the controller and address space it is given and, outside the designer, the shared view
 * state from the service locator. It exposes the browser's navigation events as commands that are
 * created on first read. Each command wraps one private handler typed to that event's arguments:
 * NavigationEventArgs for navigated and load-completed, and NavigatingCancelEventArgs for
 * navigating.
 */
using System.Windows.Input;
using System.Windows.Navigation;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using Melnoro.Model.Services;
using Melnoro.Model.KP;
using GalaSoft.MvvmLight.Command;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    /// <summary>
    /// Browser page model. The navigation commands are bound to handlers that do nothing yet.
    /// </summary>
    public class WebBrowserViewModel : ViewModelBase
    {
        #region Fields
        private readonly ViewModelState _viewState;
        private readonly Controller _controller;
        private readonly IAddressSpace _addressSpace;
        #endregion

        #region Constructors
        public WebBrowserViewModel(Controller controller, IAddressSpace addressSpace) : base()
        {
            _controller = controller;
            _addressSpace = addressSpace;

            // In the designer no service locator is used, so _viewState stays null there.
            if (IsInDesignMode)
                return;

            // Resolved once at construction; because the field is readonly, this instance is kept
            // for the view model's lifetime.
            _viewState = Locator().GetInstance<ViewModelState>();
        }
        #endregion

        #region Commands
        private ICommand _onNavigatedCommand;

        public ICommand OnNavigatedCommand
        {
            // The command is created on first access and the same instance is returned afterwards.
            get { return _onNavigatedCommand ?? (_onNavigatedCommand = new MelnoroCommand<NavigationEventArgs>(OnNavigated)); }
        }

        private ICommand _onNavigatingCommand;

        public ICommand OnNavigatingCommand
        {
            // Typed to NavigatingCancelEventArgs, so the handler receives arguments whose Cancel
            // property can stop the pending navigation.
            get { return _onNavigatingCommand ?? (_onNavigatingCommand = new MelnoroCommand<NavigatingCancelEventArgs>(OnNavigating)); }
        }

        private ICommand _onLoadCompletedCommand;

        public ICommand OnLoadCompletedCommand
        {
            get
            {
                return _onLoadCompletedCommand ?? (_onLoadCompletedCommand = new MelnoroCommand<NavigationEventArgs>(OnLoadCompleted));
            }
        }

        private void OnLoadCompleted(NavigationEventArgs obj)
        {
        }

        private void OnNavigated(NavigationEventArgs obj)
        {
        }

        private void OnNavigating(NavigatingCancelEventArgs obj)
        {
        }
        #endregion
        
        #region Private methodes
        /// <summary>
        /// Reads ServiceLocator.Current on each call instead of caching it, so the constructor uses
        /// whichever locator is current when it runs.
        /// </summary>
        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }
        #endregion
    }
}
