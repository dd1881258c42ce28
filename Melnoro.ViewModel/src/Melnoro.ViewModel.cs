/*
 * Wraps Grid objects as a lazily built, filtered tree for WPF binding, and supplies small
 * view-model and event-argument types used alongside it. Each AddressSpaceTreeWrapper reads its
 * children from the wrapped object's links only on first access to Childs. Later calls to
 * UpdateChilds reconcile that cached list in place and recurse through the loaded subtree.
 * CheckableObjectViewModel keeps check, selection and expansion state and raises a
 * CheckStateChanged event. CommandPointViewModel binds a delegate to a source/target pair behind a
 * lazily created command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melnoro.Model.KP;
using System.Linq.Expressions;
using Grid;
using Grid.Logic;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Melnoro.Model.Services;
using Newtonsoft.Json;

namespace Melnoro.ViewModel {
    public class AddressSpaceTreeWrapper : INotifyPropertyChanged
    {
        public Grid.IObjectBase BaseObject { get; private set; }

        private ITreeSourceFilter _filter;

        public AddressSpaceTreeWrapper Parent { get; private set; }
        public AddressSpaceTreeWrapper(Grid.IObjectBase @object, ITreeSourceFilter filter, AddressSpaceTreeWrapper parent)
        {
            BaseObject = @object;
            Parent     = parent;
            _filter    = filter;
        }

        public string Name { get { return BaseObject.Name; } }

        private ObservableCollection<AddressSpaceTreeWrapper> _childs;
        public ObservableCollection<AddressSpaceTreeWrapper> Childs {
            get {
                if (_childs == null) {
                    // Null link targets are not dropped here but go to the filter and then to
                    // CreateChild, which maps them to null entries; UpdateChilds later removes
                    // those.
                    var childs = BaseObject.Links.Select( link => link.To ).Where( _filter.Filter ).ToList();
                    _childs = new ObservableCollection<AddressSpaceTreeWrapper>( childs.Select( CreateChild ) );
                }
                return _childs;
            }
        }

        private AddressSpaceTreeWrapper CreateChild(Grid.IObjectBase obj) {
            if (obj == null)
                return null;
            return new AddressSpaceTreeWrapper( obj, _filter, this );
        }

        public void UpdateChilds() {
            // A node whose children were never read has nothing cached, so the update stops there;
            // unexpanded branches are built fresh from the links when first read.
            if (_childs == null)
                return;

            var linkedObjects = BaseObject.Links
                .Where( link => link.To != null && _filter.Filter(link.To) )
                .Select( link => link.To ).ToList();

            // Stale children are found by comparing wrapped objects with Contains (default
            // equality), and nulls are removed too. The list is copied first so the collection is
            // not changed while it is being enumerated.
            _childs.Where( child => child == null || !linkedObjects.Contains( child.BaseObject ) ).ToList()
                .ForEach( orphan => _childs.Remove( orphan ) );

            // Existing children are matched by Id rather than by reference, so an object already
            // shown is not wrapped a second time.
            Func<Grid.IObjectBase, bool> notYetExistentObject = obj => !_childs.Any( child => child.BaseObject.Id == obj.Id );

            var newChilds = linkedObjects.Where( notYetExistentObject ).Select( CreateChild ).ToList();

            newChilds.ForEach( c => _childs.Add( c ) );

            // Passes the current filter down, so a filter change set through the overload below
            // spreads to every loaded descendant.
            foreach (var child in _childs)
                child.UpdateChilds( _filter );

            NotifyPropertyChanged( "Childs" );
        }

        /// <summary>
        /// Swaps the filter before reconciling; the loop above then hands the same filter to each
        /// loaded child.
        /// </summary>
        public void UpdateChilds(ITreeSourceFilter filter) {
            _filter = filter;
            UpdateChilds();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName = "") {
            var handler = PropertyChanged;
            if (handler != null) handler( this, new PropertyChangedEventArgs( propertyName ) );
        }
        #endregion INotifyPropertyChanged Members
    }

    public class AddressSpaceFilter: ITreeSourceFilter
    {
        /// <summary>
        /// Accepts every object, so a tree built with this filter shows all linked, non-null
        /// targets once an update has run.
        /// </summary>
        public bool Filter( IObjectBase baseObject ) {
            return true;
        }

        public string Name { get; private set; }
    }

    public class ChangesSelectedControllerEventArg : EventArgs {
        private readonly AgentController _agent;
        private readonly bool _notSelectedOrSelected;

        public ChangesSelectedControllerEventArg(AgentController agent, bool notSelectedOrSelected) {
            _agent = agent;
            _notSelectedOrSelected = notSelectedOrSelected;
        }

        public AgentController Agent { get { return _agent; } }
        /// <summary>
        /// Returns the flag passed to the constructor unchanged; true is reported as selected.
        /// </summary>
        public bool Selected { get { return _notSelectedOrSelected; } }
    }

    public class CheckableObjectViewModel: ViewModelBase {
        private bool _isChecked;
        private bool _isExpanded;

        public CheckableObjectViewModel(IMessenger messenger)
            : base( messenger ) { }

        public bool IsChecked {
            get { return _isChecked; }
            set {
                SetCheck( value );
                RaisePropertyChanged( () => IsChecked );
            }
        }

        /// <summary>
        /// Alias of IsChecked, so when a view selects the item, the item is also checked.
        /// </summary>
        public bool IsSelected {
            get { return IsChecked; }
            set { IsChecked = value; }
        }

        /// <summary>
        /// With checkValue false the value is applied and notifications are raised even when it did
        /// not change. With silent true, CheckStateChanged is suppressed but the property change is
        /// still raised.
        /// </summary>
        internal void SetCheck( bool value, bool checkValue = true, bool silent = false ) {
            if (checkValue && _isChecked == value) return;
            _isChecked = value;
            if (!silent && CheckStateChanged != null)
                CheckStateChanged( this, new EventArgs() );
            RaisePropertyChanged( () => IsChecked );
        }

        public bool IsExpanded {
            get { return _isExpanded; }
            set {
                if (_isExpanded == value) return;
                _isExpanded = value;
                RaisePropertyChanged( () => IsExpanded );
            }
        }

        public event EventHandler CheckStateChanged;
    }

    public class CommandPointViewModel:ViewModelBase {
        //Source - обьект - источник комманды (либо шлюз, который начинает процесс, либо сам концентратор/счетчик)
        //Target - обьект, к которому обращаются
        public CommandPointViewModel( Base source, Base target, Action<Base, Base> commandAction ) {
            _commandAction = commandAction;
            Source = source;
            Target = target;
            Title = Target.Object.GetName();
        }

        /// <summary>
        /// Uses the target as the source too; the one-argument action then receives that object
        /// through the wrapper's first argument and the second is ignored.
        /// </summary>
        public CommandPointViewModel( string title, Base target, Action<Base> commandAction ) {
            Title = title;
            Target = target;
            Source = target;
            _commandAction = (s,t)=> commandAction(s);
        }

        public string Title { get; private set; }
        private ICommand _command;
        private readonly Action<Base, Base> _commandAction;
        public ICommand Command {
            get {
                // The command is created once, on first access. Source and Target are read when it
                // runs, not when it is created.
                return _command ?? ( _command = new MelnoroCommand( () => { _commandAction( Source, Target ); } ) );
            }
        }

        public Base Source { get; private set; }
        public Base Target { get; private set; }
    }

    public class ItemsDragArgs : RoutedEventArgs {
        public object DraggedObject;
        public object TargetObject;

        public ItemsDragArgs( object draggedItem, object targetItem, RoutedEvent @event ) {
            DraggedObject = draggedItem;
            TargetObject = targetItem;
            // Setting RoutedEvent lets these arguments be raised through the WPF routed-event
            // system without the caller passing the event again.
            RoutedEvent = @event;
        }
    }
}
