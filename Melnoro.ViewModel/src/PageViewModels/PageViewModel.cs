/*
 * Base page view model that ties a page's selection state to its Show and Hide hooks and reacts to
 * messenger traffic. Each constructor except the design-mode path calls Init, which registers
 * handlers for SelectionChangedMessage and ReadCompletedMessage on MessengerInstance. Dispose
 * unregisters the same two handlers, so a subclass that overrides Dispose without calling the base
 * keeps receiving messages. Service exposes the locator passed in, or ServiceLocator.Current when
 * none is given.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.ViewModel.Messages;

namespace Melnoro.ViewModel.PageViewModels
{
    public abstract class PageViewModel : ViewModelBase, IDisposable
    {
        private bool _isSelected;
        private string _title;
        private readonly IServiceLocator _locator;
        public virtual void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }
        /// <summary>
        /// The base check passes only for the page's own tag. With the defaults, Undefined is
        /// compared against NoTag, so the call returns false.
        /// </summary>
        public virtual bool FunctionSupported(TagID tagID = TagID.Undefined) { return tagID == Function; }

        /// <summary>
        /// Pages without a function tag of their own (the input/output grids) report NoTag.
        /// </summary>
        public virtual TagID Function { get { return TagID.NoTag; } }

        /// <summary>
        /// Pages without an identifier of their own report EmptyPage.
        /// </summary>
        internal virtual PageID ID { get { return PageID.EmptyPage; } }
        protected PageViewModel(IServiceLocator locator, IMessenger messegner) : base(messegner)
        {
            _locator = locator;
            Init();
        }
        protected PageViewModel(IMessenger messenger) : base(messenger)
        {
            _locator = ServiceLocator.Current;
            Init();
        }
        protected PageViewModel()
        {
            // In the designer the constructor returns early, so _locator stays null, Service
            // returns null and no messages are registered.
            if (IsInDesignMode) return;
            _locator = ServiceLocator.Current;
            Init();
        }
        public virtual void Dispose()
        {
            MessengerInstance.Unregister<SelectionChangedMessage>(this, OnSelectionChanged);
            MessengerInstance.Unregister<ReadCompletedMessage>(this, OnReadCompleted);
        }
        public virtual void Show() { }
        public virtual void Hide() { }
        public virtual void Refresh() { }
        #region Binded properties
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Show and Hide run only on a real transition, so setting true twice calls Show
                // once. PropertyChanged is still raised on every set.
                if (!_isSelected && value)
                {
                    _isSelected = true;
                    Show();
                }
                else if (!value && _isSelected)
                {
                    _isSelected = false;
                    Hide();
                }
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public string Title
        {
            get { return _title; }
            protected set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        #endregion
        #region Private methods
        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            // A selection change anywhere re-runs Show, but only on pages that are currently
            // selected.
            if (IsSelected) Show();
        }
        private void OnReadCompleted(ReadCompletedMessage msg)
        {
            // Every finished read refreshes each registered page, whether or not it is selected.
            Refresh();
        }
        #endregion
        #region Service
        protected IServiceLocator Service => _locator;
        #endregion
        #region private methods
        private void Init()
        {
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);
            MessengerInstance.Register<ReadCompletedMessage>(this, OnReadCompleted);
        }
        #endregion
    }
}
