/*
 * Keeps a tree node for one ChannelServer whose child list holds a ControllerMainViewModel for
 * each AgentController child of the channel. The constructor subscribes to the channel's
 * PropertyChanged, which is passed on under the same property name, and to its Children
 * collection, whose Add and Remove notifications add or drop entries in Controllers. Controllers
 * is built lazily on first read from the channel's current children. Collection events that arrive
 * before that read are left to the getter. The add and delete commands are fetched from the
 * CommandViewModel in the service locator on every read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using CommonServiceLocator;
using Melnoro.Model.KP;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel.PageViewModels;

namespace Melnoro.ViewModel.Main
{
    public class ChannelMainViewModel : ComponentConfigViewModel
    {
        /// <summary>
        /// Stays null until Controllers is first read; CreateChild tests this field rather than the
        /// property so that an Add event never triggers the build itself.
        /// </summary>
        private ObservableCollection<ControllerMainViewModel> _controllers;
        /// <summary>
        /// Passed on to each controller child so that selection in the nested nodes reports to the
        /// same callback as this channel node.
        /// </summary>
        private readonly System.EventHandler _selectionCallback;

        public ChannelMainViewModel(ComponentConfigViewModel parent, ChannelServer channel, System.EventHandler selectionCallback, IMessenger messenger)
            :base(parent, channel, selectionCallback, messenger)
        {
            Channel = channel;
            _selectionCallback = selectionCallback;
            Channel.PropertyChanged += new PropertyChangedEventHandler(Channel_PropertyChanged);
            // Both handlers attach to this exact ChannelServer instance, so the node only follows
            // changes made to the channel passed in.
            Channel.Children.CollectionChanged += new NotifyCollectionChangedEventHandler(Controllers_CollectionChanged);
        }

        public ChannelServer Channel { get; private set; }

        public override string Name
        {
            get
            {
                return Channel.NameView;
            }
        }

        public ObservableCollection<ControllerMainViewModel> Controllers
        {
            get
            {
                // For example, a channel with three children of which two are AgentController
                // yields two entries, in the order ChildrenOfType returns them.
                if (_controllers == null)
                {
                    List<ControllerMainViewModel> controllers =
                        Channel.ChildrenOfType<AgentController>()
                            .Select(cont => new ControllerMainViewModel(this, cont, _selectionCallback, MessengerInstance)).ToList();
                    _controllers = new ObservableCollection<ControllerMainViewModel>(controllers);
                }
                return _controllers;
            }
            private set
            {
                _controllers = value;
                RaisePropertyChanged(() => Controllers);
            }
        }

        public ICommand AddDeviceCommand
        {
            get
            {
                return Service.GetInstance<CommandViewModel>().AddDeviceCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return Service.GetInstance<CommandViewModel>().DeleteCommand;
            }
        }

        private void Controllers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The Controllers getter builds the list on first read, so an item added
                    // before that first read is already in it. CreateChild therefore leaves such an
                    // item to the getter.
                    e.NewItems.Cast<Base>().ToList().ForEach(CreateChild);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Reading Controllers here builds the list if it does not exist yet; since
                    // Children has already dropped the removed items, a fresh build leaves them
                    // out and the filter below then finds nothing to delete.
                    if (!Grid.IEnumerableExtensions.IsNullOrEmpty(Controllers))
                    {
                        // Children are matched to removed items by the ControllerAgent reference
                        // each one wraps, not by name.
                        IEnumerable<ControllerMainViewModel> controllers = Controllers.Where(ch => e.OldItems.Contains(ch.ControllerAgent));
                        if (!Grid.IEnumerableExtensions.IsNullOrEmpty(controllers))
                            controllers.ToList().ForEach(DeleteChild);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unchecks the node before it leaves the list so it is not removed while still marked as
        /// checked.
        /// </summary>
        private void DeleteChild(ControllerMainViewModel obj)
        {
            if (obj.IsChecked)
            {
                obj.IsChecked = false;
            }
            Controllers?.Remove(obj);
        }

        private void CreateChild(Base obj)
        {
            // Only AgentController children get a node, as in the initial build. Before the first
            // read of Controllers there is no list yet, and the getter will include this child.
            var agent = obj as AgentController;
            if (agent == null || _controllers == null)
            {
                return;
            }
            var controllerMainViewModel = new ControllerMainViewModel(this, agent, _selectionCallback, MessengerInstance);
            Controllers.Add(controllerMainViewModel);
        }

        /// <summary>
        /// Raises the channel's property name on this view model, so bindings such as Name, which
        /// reads Channel.NameView, refresh when the channel changes.
        /// </summary>
        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        private IServiceLocator Service
        {
            get
            {
                return ServiceLocator.Current;
            }
        }

    }
}
