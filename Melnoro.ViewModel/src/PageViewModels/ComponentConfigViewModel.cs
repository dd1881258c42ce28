/*
 * Builds and maintains one node of a configuration tree, wrapping a single model object (Base) and
 * creating child nodes of the same type on first access. Controller nodes list their interface
 * children in model order, and interface nodes list their device children, ordered by name or by a
 * chosen meter ID. Each node keeps itself current by subscribing to model events: in the
 * constructor for its own object, and when the child list is built for the model's Children
 * collection and each child's properties. It answers those events by rebuilding or reordering
 * Childs and raising property-changed notifications. Cleanup reverses these subscriptions down the
 * subtree. Check state is pushed down through CheckObjects and Uncheck, and context-menu command
 * lists are produced on demand from the Workspace and shared services taken from the service
 * locator.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.DialogViewModels;
using Dialogs;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using Melnoro.IKPBasis.KP;
using Grid;

namespace Melnoro.ViewModel.PageViewModels
{
    /// <summary>
    /// Check state (IsChecked, SetCheck, CheckStateChanged), IsExpanded and the messenger come from
    /// the base class. Parent is whichever node was passed in; nodes built by Childs,
    /// SortInterfaces and CreateChild pass themselves.
    /// </summary>
    public class ComponentConfigViewModel : CheckableObjectViewModel
    {
        /// <summary>
        /// Created on the first read of Childs. Sorting and adding swap in a whole new collection,
        /// so views only see those changes through the RaisePropertyChanged(Childs) that follows
        /// each swap. DeleteChild is the one place that removes from it in place.
        /// </summary>
        private ObservableCollection<ComponentConfigViewModel> _childs;
        /// <summary>
        /// Shared empty result for the command-list properties, so they return an empty sequence
        /// rather than null when nothing applies.
        /// </summary>
        private static readonly IEnumerable<CommandPointViewModel> EmptyPoints = new CommandPointViewModel[0] ;
        /// <summary>
        /// Sort choice of an interface node, keyed by its SelectInterface value. The SortObjects
        /// commands write it and SortInterfaces reads it. A missing key means sort by name.
        /// </summary>
        private readonly IDictionary<KP_Interface, SortDevicesType> _interfaces_sort_type;
        /// <summary>
        /// Passed on to every child created here, so all nodes of the tree report check changes to
        /// the same handler.
        /// </summary>
        private readonly EventHandler _checkEventCallback;
        private readonly CommandViewModel _commands;
        private readonly Workspace _workspace;
        private readonly ElectricityMetersCommands _electicityCommands;

        /// <summary>
        /// Subscriptions made here are undone by Cleanup. No child nodes are created until Childs
        /// is first read.
        /// </summary>
        public ComponentConfigViewModel(ComponentConfigViewModel parent, Base baseObject, EventHandler checkEventCallback, IMessenger messenger):base(messenger)
        {
            Parent = parent;
            BaseObject = baseObject;
            _checkEventCallback = checkEventCallback;
            CheckStateChanged += _checkEventCallback;
            _commands = ServiceLocator.Current.GetInstance<CommandViewModel>();
            _workspace = ServiceLocator.Current.GetInstance<Workspace>();
            // Built per node around the shared ComponentsConfigViewModel; only GetModuleCommands
            // uses it.
            _electicityCommands = new ElectricityMetersCommands(ServiceLocator.Current.GetInstance<ComponentsConfigViewModel>());
            _interfaces_sort_type = new Dictionary<KP_Interface, SortDevicesType>();
            // Must follow the BaseObject assignment, because every subscription is chosen by the
            // runtime type of BaseObject.
            SubscribeEvents();
        }

        /// <summary>
        /// Order: drop this node's own event handlers, then the OnPropertiesChanged handlers on the
        /// children's model objects, then the Children collection handler, then recurse so each
        /// child does the same.
        /// </summary>
        public override void Cleanup()
        {
            UnsubscribeEvents();
            Unsubscribe(_childs);
            if (_childs != null)
            {
                // Only controller nodes (in Childs) and interface nodes (in SortInterfaces) attach
                // ChildrenChanged, and only once their child list exists. Other nodes, and nodes
                // whose list was never built, have nothing to remove.
                if (BaseObject is Controller || ExtensionsModel.IsInterfaceKP(BaseObject))
                    BaseObject.Children.CollectionChanged -= ChildrenChanged;
                foreach (var child in _childs)
                {
                    child.Cleanup();
                }
            }
            base.Cleanup();
        }

        /// <summary>
        /// Returns true when this node or a descendant node represents one of objs; that node is
        /// checked, and every node on the way back up is expanded. The silent path checks through
        /// SetCheck with silent passed on, instead of through the IsChecked setter. The search is
        /// depth-first and stops at the first child that matches, so later siblings stay unchecked.
        /// </summary>
        public bool CheckObjects(IEnumerable<Base> objs, bool silent = false)
        {
            if (objs.Contains(BaseObject))
            {
                if (silent)
                {
                    SetCheck(true, true, silent);
                }
                else
                {
                    IsChecked = true;
                }
                IsExpanded = true;
                return true;
            }
            // Reading Childs builds the child list if needed, so the search creates nodes along
            // its way. A node with no child nodes also matches when any object in objs lies above
            // or below its model object in the model tree.
            if (!Childs.Any())
            {
                if (objs.Any(o => BaseObject.IsAncestorOf(o) || o.IsDescendantOf(BaseObject)))
                {
                    if (silent)
                    {
                        SetCheck(true, true, silent);
                    }
                    else
                    {
                        IsChecked = true;
                    }
                    IsExpanded = true;
                    return true;
                }
            }
            else
            {
                // Only the path to the first matching child is expanded; this node itself is not
                // checked here.
                foreach (var cvm in Childs)
                {
                    if (cvm.CheckObjects(objs, silent))
                    {
                        IsExpanded = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads _childs rather than Childs, so subtrees that were never built stay unbuilt. The
        /// recursion runs whether or not this node itself was checked.
        /// </summary>
        public void Uncheck(bool silent = false)
        {
            if (IsChecked)
            {
                if (silent)
                {
                    SetCheck(false, true, silent);
                }
                else
                {
                    IsChecked = false;
                }
            }
            if (_childs == null)
                return;
            foreach (var cvm in _childs)
            {
                cvm.Uncheck(silent);
            }
        }

        public ComponentConfigViewModel Parent { get; private set; }
        public Base BaseObject { get; private set; }
        public virtual string Name => BaseObject.NameView;
        public bool IsController => BaseObject is AgentController;

        /// <summary>
        /// Non-empty only for an AgentServer whose Channel is a ChannelPU; the empty string hides
        /// it through ExtendedInfoVisible.
        /// </summary>
        public string ExtendedInfo
        {
            get
            {
                var deviceView = BaseObject as AgentServer;
                var pu = deviceView?.Channel as ChannelPU;
                if (pu == null)
                    return string.Empty;

                // The flag handed to TypeAndProtocol is true only when the selected agent
                // controller is not on Linux and the channel type is not ChannelSocket.
                var onLinux = !OnLinux && pu.TypeChannel != ProtocolChannelCommon.ChannelSocket;
                return pu.TypeAndProtocol(onLinux);
            }
        }

        public bool ExtendedInfoVisible => !string.IsNullOrEmpty(ExtendedInfo);
        /// <summary>
        /// Both follow the globally first selected agent controller, not the controller that owns
        /// this node's object.
        /// </summary>
        public bool OnLinux => ExtensionsModel.OnLinux(Agent);
        public Melnoro.Model.KP.AgentController Agent => ViewModelLocator.Instance.State.GetFirstSelectedAgentController();
        public bool HaveProblems => BaseObject.HaveProblems;
        public bool StateImageVisible => BaseObject.SupportConnectionState();

        /// <summary>
        /// A server reports its own ConnectState, any other AgentDevice the ConnectState of its
        /// Device, and -1 when that Device is null. Objects that are not an AgentDevice also give
        /// -1.
        /// </summary>
        public int StateImage
        {
            get
            {
                switch (BaseObject)
                {
                    case AgentDevice agent:
                        if (agent is AgentServer server)
                            return server.ConnectState;

                        return agent.Device?.ConnectState ?? -1;
                }
                return -1;
            }
        }

        /// <summary>
        /// The low byte is read as the IU state and the value shifted right by 8 as the common
        /// state. The common state is used only when bit 128 is set in it. Example: 0xFF03 gives IU
        /// 3 and common 0xFF, so the template is filled with the online text and the unknown text.
        /// For -1, the arithmetic shift keeps -1, so both parts are equal and only the unknown text
        /// (-1 &amp; 255 = 255) is returned.
        /// </summary>
        public string StateTooltip
        {
            get
            {
                int iu = StateImage;
                int common = StateImage >> 8;
                if ((common & 128) == 0)
                    common = iu;
                if (iu == common)
                    return BaseStateText(iu);
                return string.Format(Resources.FullCommunicationStateTemplate, BaseStateText(iu), BaseStateText(common));
            }
        }

        /// <summary>
        /// Only the low 8 bits count. Values other than 0, 1, 3 and 255 give an empty string.
        /// </summary>
        private static string BaseStateText(int iuOrCommonState)
        {
            iuOrCommonState &= 255;
            switch (iuOrCommonState)
            {
                case 0: 
                    return Resources.CommunicationStateOffline;
                case 1: 
                    return Resources.CommunicationStateOnlineNotActive;
                case 3:
                    return Resources.CommunicationStateOnline;
                case 255:
                    return Resources.CommunicationStateUnknown;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Handles ConnectStateChanged from a device or a server's controller, so the icon and
        /// tooltip re-read the state.
        /// </summary>
        private void DeviceOnConnectStateChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => StateImage);
            RaisePropertyChanged(() => StateTooltip);
        }

        public string PathExtensionImage
        {
            get
            {
                if (BaseObject is AgentServer)
                    return "/Melnoro.View;component/Images/Small/server_extension_x16.png";
                return string.Empty;
            }
        }

        /// <summary>
        /// Tests run top to bottom and the first match wins, so reordering them changes the icon of
        /// any object that passes more than one test. Objects matching none get the generic device
        /// icon.
        /// </summary>
        public string PathImage
        {
            get
            {
                if (BaseObject is Controller) return "/Melnoro.View;component/Images/Small/KT51M_x16.png";
                if (BaseObject is InterfaceLAN) return "/Melnoro.View;component/Images/Small/interface_eth_x16.png";
                if (BaseObject is InterfaceCAN) return "/Melnoro.View;component/Images/Small/interface_x16.png";
                if (BaseObject is InterfaceI41) return "/Melnoro.View;component/Images/Small/KT51M_x16.png";
                if (BaseObject is AgentDevice && (BaseObject as AgentDevice).Device is ModuleBase) return "/Melnoro.View;component/Images/Small/module_x16.png";
                if (BaseObject is AgentServer) return "/Melnoro.View;component/Images/Small/server_x16.png";
                if (BaseObject is AgentRadioClock) return "/Melnoro.View;component/Images/Small/clock_x16.png";
                if (ExtensionsModel.IsInterfaceKP(BaseObject)) return "/Melnoro.View;component/Images/Small/interface_com_x16.png";
                return "/Melnoro.View;component/Images/Small/device_x16.png";
            }
        }

        /// <summary>
        /// Reorders the existing child nodes without rebuilding them. It does nothing on nodes that
        /// are not interface nodes.
        /// </summary>
        public void SortComponents()
        {
            SortInterfaces();
        }

        /// <summary>
        /// With createData false and a list already built, the existing nodes are only reordered by
        /// the stored sort type. Otherwise they are first rebuilt from the model's Children in name
        /// order.
        /// </summary>
        public void SortInterfaces(bool createData = false)
        {
            InterfaceKP selectInterface;
            if (!ExtensionsModel.IsInterfaceKP(BaseObject, out selectInterface))
                return;
            // Every rebuild keeps a single ChildrenChanged handler on the model collection. The
            // earlier children are not cleaned up or unsubscribed here.
            if(this._childs == null || createData)
            {
                BaseObject.Children.CollectionChanged -= ChildrenChanged;
                BaseObject.Children.CollectionChanged += ChildrenChanged;
                // One new node per model child, each sharing this node's check callback and
                // messenger.
                this._childs = new ObservableCollection<ComponentConfigViewModel>
                    (BaseObject.Children.Select(ag => new ComponentConfigViewModel(this, ag, this._checkEventCallback, MessengerInstance)).OrderBy(o => o.BaseObject.NameView));
                // Hooks each new child's model object so renames and ID_CEE changes trigger a
                // re-sort.
                Subscribe(this._childs);
            }
            // An interface with no children is neither reordered nor announced.
            if (this._childs == null || this._childs.Count == 0)
                return;
            SortDevicesType sortType = SortDevicesType.byName;
            if (this._interfaces_sort_type.TryGetValue(selectInterface.SelectInterface, out SortDevicesType newSortType))
                sortType = newSortType;
            var new_childs = new List<ComponentConfigViewModel>();
            switch (sortType)
            {
                // Meters with a non-zero ID_IED come first in ascending ID order, then every other
                // node by NameView. Example: meters with IDs 5, 2 and 0 plus one non-meter give 2,
                // 5, then the zero meter and the non-meter by name. OrderBy is stable, so equal
                // IDs keep their current relative order.
                case SortDevicesType.byIDIU:
                    {
                        var devices_with_id_iu = this._childs.Where(ch => ch.BaseObject is AgentMeter meter && meter.ID_IED != 0).ToList();
                        var devices_without_id_iu = this._childs.Where(ch => !(ch.BaseObject is AgentMeter meter) || meter.ID_IED == 0).OrderBy(o => o.BaseObject.NameView).ToList();
                        if (devices_with_id_iu != null)
                            new_childs = devices_with_id_iu.OrderBy(ch => (ch.BaseObject as AgentMeter).ID_IED).ToList();
                        new_childs.AddRange(devices_without_id_iu);
                        break;
                    }
                // Same scheme as the ID_IED case, keyed on ID_CEE.
                case SortDevicesType.byIDCEE:
                    {
                        var devices_with_id_cee = this._childs.Where(ch => ch.BaseObject is AgentMeter meter && meter.ID_CEE != 0).ToList();
                        var devices_without_id_cee = this._childs.Where(ch => !(ch.BaseObject is AgentMeter meter) || meter.ID_CEE == 0).OrderBy(o => o.BaseObject.NameView).ToList();
                        if (devices_with_id_cee != null)
                            new_childs = devices_with_id_cee.OrderBy(ch => (ch.BaseObject as AgentMeter).ID_CEE).ToList();
                        new_childs.AddRange(devices_without_id_cee);
                        break;
                    }
                default:
                    new_childs = this._childs.OrderBy(o => o.BaseObject.NameView).ToList();
                    break;
            }
            // The list is replaced rather than reordered in place; the notification makes bound
            // views pick up the new instance.
            this._childs = new ObservableCollection<ComponentConfigViewModel>(new_childs);
            RaisePropertyChanged(() => Childs);
        }

        /// <summary>
        /// First read builds the list. A controller gets one node per interface child, in model
        /// order, and starts listening to its Children collection. An interface node is built and
        /// sorted by SortInterfaces(true). Any other object keeps the empty collection.
        /// </summary>
        public ObservableCollection<ComponentConfigViewModel> Childs
        {
            get
            {
                if (_childs != null)
                    return _childs;
                _childs = new ObservableCollection<ComponentConfigViewModel>();
                if (BaseObject is Controller)
                {
                    BaseObject.Children.CollectionChanged += ChildrenChanged;
                    _childs = new ObservableCollection<ComponentConfigViewModel>
                    (
                        BaseObject.Children
                            .Where(m => m.IsInterfaceKP())
                            .Select(ag => new ComponentConfigViewModel(this, ag, _checkEventCallback, MessengerInstance))
                    );
                }
                InterfaceKP selectInterface;
                if (ExtensionsModel.IsInterfaceKP(BaseObject, out selectInterface))
                {
                    // createData must be true here because _childs was just set to an empty,
                    // non-null collection, which would otherwise skip the rebuild.
                    SortInterfaces(true);
                }
                return _childs;
            }
        }

        public bool IsDoubleMeter => (BaseObject as AgentMeter)?.SecondAgentChannel != null;

        #region Template
        /// <summary>
        /// Follows the global module selection rather than this node: true only when at least one
        /// module is selected and every selected module is an AgentMeter.
        /// </summary>
        public bool ReloadTemplateVisible
        {
            get
            {
                var selectedModules = ServiceLocator.Current.GetInstance<ComponentsConfigViewModel>().SelectedModules;
                return selectedModules.Any() &&
                       selectedModules.All(module => module is AgentMeter);
            }
        }

        public ICommand AddCommand => _commands.AddModuleCommand;
        public ICommand RemoveCommand => _commands.RemoveModuleCommand;
        public ICommand DuplicateCommand => _commands.DuplicateModuleCommand;
        public ICommand ReloadTemplateIU => _commands.ReloadTemplateIU;
        public ICommand GoToCommand => ServiceLocator.Current.GetInstance<ComponentsConfigViewModel>().GoToCommand;
        #endregion

        /// <summary>
        /// Only interface nodes get the three sort commands. Each stores its choice under the
        /// interface's SelectInterface key and re-sorts at once. A new list and new commands are
        /// built on every read.
        /// </summary>
        public IEnumerable<CommandPointViewModel> SortObjects
        {
            get
            {
                InterfaceKP selectInterface;
                if (!ExtensionsModel.IsInterfaceKP(BaseObject, out selectInterface))
                    return EmptyPoints;
                var new_childs = new List<CommandPointViewModel>();
                var sort_by_name = new CommandPointViewModel("Имени", BaseObject, (source) => {
                    this._interfaces_sort_type[selectInterface.SelectInterface] = SortDevicesType.byName;
                    SortInterfaces();
                });
                var sort_by_id_iu = new CommandPointViewModel("ID ИУ", BaseObject, (source) => {
                    this._interfaces_sort_type[selectInterface.SelectInterface] = SortDevicesType.byIDIU;
                    SortInterfaces();
                });
                var sort_by_id_cee = new CommandPointViewModel("ID СЭЭ", BaseObject, (source) => {
                    this._interfaces_sort_type[selectInterface.SelectInterface] = SortDevicesType.byIDCEE;
                    SortInterfaces();
                });
                new_childs.Add(sort_by_name);
                new_childs.Add(sort_by_id_iu);
                new_childs.Add(sort_by_id_cee);
                return new_childs;
            }
        }

        /// <summary>
        /// Builds the whole command list just to test whether it has any entries.
        /// </summary>
        public bool SortObjectsVisible => SortObjects.Any();

        #region Edit

        /// <summary>
        /// All four lists must be non-empty, so one empty list hides the whole edit group.
        /// </summary>
        public bool EditObjectsVisible =>
            MoveTargetsVisible &&
            CopyTargetsVisible &&
            ReserveTargetsVisible &&
            ModuleCommandsVisible;
        
        /// <summary>
        /// Empty when the object cannot be deleted or no controller owns it. Otherwise there is one
        /// command for each interface of that controller that accepts the move. The query is lazy,
        /// so the interfaces are re-queried and the commands re-created on each enumeration.
        /// </summary>
        public IEnumerable<CommandPointViewModel> MoveTargets =>
            BaseObject.CanDelete()
                ? (_workspace.ControllerByObject(BaseObject.Object)?.Interfaces().Where(i => i.CanMove(BaseObject))
                    .Select(i => new CommandPointViewModel(BaseObject, i, (source, target) => _workspace.Move(source, target)))
                    ?? EmptyPoints)
                : EmptyPoints;


        public void RefreshSelectedPage()
        {
            ViewModelLocator.Instance.VisibilityState.RefreshPage();
        }

        /// <summary>
        /// Uses Childs, so it builds every subtree not yet built. Children refresh before their
        /// parent raises its own notifications.
        /// </summary>
        public void RefreshChilds()
        {
            foreach (var child in Childs)
            {
                child.RefreshChilds();
            }
            RaisePropertyChanged(() => Childs);
            RaisePropertyChanged(() => EditObjectsVisible);
            RaisePropertyChanged(() => ModuleCommandsVisible);
            RaisePropertyChanged(() => ModuleCommands);
            RaisePropertyChanged(() => StateImageVisible);
        }

        public bool MoveTargetsVisible => MoveTargets.Any();

        /// <summary>
        /// Same filter as CopyManyTargets; the command makes a single copy.
        /// </summary>
        public IEnumerable<CommandPointViewModel> CopyTargets =>
            BaseObject.CanDelete()
                ? (_workspace.ControllerByObject(BaseObject.Object)?.Interfaces().Where(i => i.CanCopy(BaseObject))
                    .Select(i => new CommandPointViewModel(BaseObject, i, (s, t) => _workspace.Copy(s, t)))
                    ?? EmptyPoints)
                : EmptyPoints;

        public bool CopyTargetsVisible => CopyTargets.Any();

        /// <summary>
        /// Offers the same interfaces as CopyTargets, but the command asks the user for a count
        /// first.
        /// </summary>
        public IEnumerable<CommandPointViewModel> CopyManyTargets =>
            BaseObject.CanDelete()
                ? (_workspace.ControllerByObject(BaseObject.Object)?.Interfaces().Where(i => i.CanCopy(BaseObject))
                    .Select(i => new CommandPointViewModel(BaseObject, i, (s, t) => CopyManyObjects(s, t)))
                    ?? EmptyPoints)
                : EmptyPoints;

        public bool CopyManyTargetsVisible => CopyManyTargets.Any();

        /// <summary>
        /// Each new copy is made from the previous copy, not from the original, and the loop stops
        /// at the first null. Example: asking for 3 when the second copy fails leaves countCopy at
        /// 1 and shows the 1-of-3 message. Cancelling makes no copies, and a count of 0 makes none
        /// and shows no message.
        /// </summary>
        private void CopyManyObjects(Base node, Base destination)
        {
            if (!SuccessGetNumberOfCopiesFromUser(out int number))
                return;
            Base copy = node;
            int countCopy = 0;
            for (int i = 0; i < number; i++)
            {
                copy = _workspace.Copy(copy, destination);
                if (copy == null)
                    break;
                else
                    countCopy++;
            }
            if (countCopy != number)
                MessageBox.Show(string.Format(Resources.CountCopiesCreatedTemplate, countCopy, number), 
                    Resources.MakingCopies, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Number is read from the dialog even on Cancel, so callers must go by the return value
        /// alone.
        /// </summary>
        private bool SuccessGetNumberOfCopiesFromUser(out int number)
        {
            number = 0;
            var numberOfCopiesVM = new SelectNumberViewModel(TypeNumber.NumberOfCopies);
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, numberOfCopiesVM,
                    "Выберите необходимое количество копий", MessageBoxButton.OKCancel);
            number = numberOfCopiesVM.Number;
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Interfaces that accept a reserve of this object; the command creates a new agent on the
        /// chosen interface.
        /// </summary>
        public IEnumerable<CommandPointViewModel> ReserveTargets =>
            BaseObject.CanDelete()
                ? (_workspace.ControllerByObject(BaseObject.Object)?.Interfaces().Where(i => i.CanReserve(BaseObject))
                    .Select(i => new CommandPointViewModel(BaseObject, i, (source, target) => _workspace.CreateAgent(source, target)))
                    ?? EmptyPoints)
                : EmptyPoints;


        public bool ReserveTargetsVisible => ReserveTargets.Any();

        /// <summary>
        /// A fresh iterator on each read, so ModuleCommandsVisible re-runs GetModuleCommands every
        /// time.
        /// </summary>
        public IEnumerable<CommandPointViewModel> ModuleCommands => GetModuleCommands();

        public bool ModuleCommandsVisible => ModuleCommands.Any();

        /// <summary>
        /// Attaches OnPropertiesChanged to the model object of each node currently in _childs.
        /// </summary>
        private void Subscribe(ObservableCollection<ComponentConfigViewModel> _childs)
        {
            if (this._childs == null)
                return;
            foreach (ComponentConfigViewModel viewModel in this._childs)
                viewModel.BaseObject.PropertyChanged += OnPropertiesChanged;
        }

        /// <summary>
        /// Detaches the handlers that Subscribe attached, for the nodes currently in _childs.
        /// </summary>
        private void Unsubscribe(ObservableCollection<ComponentConfigViewModel> _childs)
        {
            if (this._childs == null)
                return;
            foreach (ComponentConfigViewModel viewModel in this._childs)
                viewModel.BaseObject.PropertyChanged -= OnPropertiesChanged;
        }

        /// <summary>
        /// Both handlers filter on the property name, so at most one of them acts for a given
        /// event.
        /// </summary>
        private void OnPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            OnNameChanged(sender, e);
            OnIDCEE_Changed(sender, e);
        }

        /// <summary>
        /// Objects whose parent is a Controller are skipped. The re-sort runs only on interface
        /// nodes and keeps the stored sort type.
        /// </summary>
        private void OnIDCEE_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Base))
                return;
            if (e.PropertyName != "ID_CEE")
                return;
            if ((sender as Base).Parent is Controller)
                return;
            InterfaceKP selectInterface;
            if (ExtensionsModel.IsInterfaceKP(BaseObject, out selectInterface))
                SortInterfaces();
        }

        /// <summary>
        /// On an interface node a rename goes through SortInterfaces, so ID sorting is kept. Other
        /// nodes fall back to plain name order.
        /// </summary>
        private void OnNameChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Base))
                return;
            if (e.PropertyName != "NameWithType")
                return;
            if ((sender as Base).Parent is Controller)
                return;
            InterfaceKP selectInterface;
            if (ExtensionsModel.IsInterfaceKP(BaseObject, out selectInterface))
            {
                SortInterfaces();
                return;
            }
            this._childs = new ObservableCollection<ComponentConfigViewModel>
                (
                    this._childs
                        .OrderBy(o => o.BaseObject.NameView)
                );
            RaisePropertyChanged(() => Childs);
        }

        /// <summary>
        /// Forwards every model property change under the same name, so bindings to view-model
        /// properties named like model ones, such as HaveProblems, refresh.
        /// </summary>
        private void BaseObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Reading Childs may build the list first. On interface nodes the new list is handed to
        /// SortInterfaces, which applies the stored order and raises Childs. Other nodes re-sort by
        /// name here.
        /// </summary>
        private void CreateChild(Base baseObject)
        {
            var child = new ComponentConfigViewModel(this, baseObject, _checkEventCallback, MessengerInstance);
            var all_childs = Childs.ToList();
            all_childs.Add(child);
            InterfaceKP selectInterface;
            if (ExtensionsModel.IsInterfaceKP(BaseObject, out selectInterface))
            {
                this._childs = new ObservableCollection<ComponentConfigViewModel>(all_childs);
                SortInterfaces();
                return;
            }
            this._childs = new ObservableCollection<ComponentConfigViewModel>
                (
                    all_childs
                        .OrderBy(o => o.BaseObject.NameView)
                );
            RaisePropertyChanged(() => Childs);
        }

        /// <summary>
        /// The check state is captured before Uncheck clears it. Invoke runs the removal on the UI
        /// dispatcher and waits for it, so the collection bound to the view is changed on that
        /// thread. The child's handlers are dropped afterwards, and if it was checked this parent
        /// becomes checked.
        /// </summary>
        private void DeleteChild(ComponentConfigViewModel child)
        {
            var wasChecked = child.IsChecked;
            child.Uncheck();
            GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(new Action(() => Childs.Remove(child)));
            child.BaseObject.PropertyChanged -= OnPropertiesChanged;
            child.Cleanup();
            if (wasChecked)
            {
                IsChecked = true;
            }
        }
        #endregion
        /// <summary>
        /// Add creates one node per new item that passes IsObjectForTreeViewKPInterfaces, each
        /// causing its own re-sort. Remove deletes the nodes whose model object left. Other actions
        /// change no nodes; HaveProblems is raised in every case.
        /// </summary>
        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    e.NewItems.Cast<Base>().Where(ExtensionsModel.IsObjectForTreeViewKPInterfaces).ToList().ForEach(CreateChild);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Childs.Where(ch => e.OldItems.Contains(ch.BaseObject)).ToList().ForEach(DeleteChild);
                    break;
            }
            RaisePropertyChanged(() => HaveProblems);
        }
        
        #region Subcribe events
        /// <summary>
        /// The type tests are independent, so an object matching several types gets every matching
        /// subscription.
        /// </summary>
        private void SubscribeEvents()
        {
            BaseObject.PropertyChanged += BaseObject_PropertyChanged;
            if (BaseObject is Controller controller)
            {
                controller.ChangedOSType += Controller_ChangedOSType;
            }
            if (BaseObject is AgentControllerIEC agentControllerIEC)
            {
                // Physical may be null; the software handler is attached only when it and its
                // Software exist.
                if (agentControllerIEC?.Physical?.Software != null) 
                    agentControllerIEC.Physical.Software.Changed += ControllerOnChangeOS;
            }

            if (BaseObject is AgentServer server)
            {
                server.InterfaceBeginChange += Server_InterfaceBeginChange;
                server.InterfaceChanged += Server_InterfaceChanged;
                // A server's icon follows its controller's connection state, so that event is
                // hooked too.
                server.Controller.ConnectStateChanged += DeviceOnConnectStateChanged;
                if (server.Channel is ChannelPU pu)
                {
                    SubscribeChannelPU(pu);
                }
            }
            if (BaseObject is AgentMeter meter)
            {
                meter.ChangeReserveAgent += OnMeterChangeReserveAgent;
                if (meter.Controller.Software != null) 
                    meter.Controller.Software.Changed += ControllerOnChangeOS;
            }
            if (BaseObject is AgentDevice agent && agent.Device != null)
            {
                agent.Device.ConnectStateChanged += DeviceOnConnectStateChanged;
            }
        }

        /// <summary>
        /// Runs after the channel switch: hooks the new ChannelPU's properties and refreshes the
        /// extra text.
        /// </summary>
        private void Server_InterfaceChanged(object sender, InterfacesChangedArgs e)
        {
            if (!(sender is AgentServer server) || !(server.Channel is ChannelPU channel))
                return;
            SubscribeChannelPU(channel);
            RefreshExtendedInfo();
        }

        /// <summary>
        /// Runs before the channel switch: unhooks the old ChannelPU so no handler stays on a
        /// channel that is being replaced.
        /// </summary>
        private void Server_InterfaceBeginChange(object sender, InterfacesChangedArgs e)
        {
            if (!(sender is AgentServer server) || !(server.Channel is ChannelPU channel))
                return;
            UnsubscribeChannelPU(channel);
            RefreshExtendedInfo();
        }

        /// <summary>
        /// Refreshes the selected page and every node in this subtree, so command lists and
        /// visibility flags are re-read.
        /// </summary>
        private void Controller_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshSelectedPage();
            RefreshChilds();
        }
        
        /// <summary>
        /// Same refresh as Controller_ChangedOSType, for the controller's software change events.
        /// </summary>
        private void ControllerOnChangeOS(object sender, ParameterChangedEventArgs e)
        {
            RefreshSelectedPage();
            RefreshChilds();
        }

        private void OnMeterChangeReserveAgent(object sender, ObjectAddRemoveEventArgs objectAddRemoveEventArgs)
        {
            RaisePropertyChanged(() => IsDoubleMeter);
        }

        /// <summary>
        /// Also hooks the selected agent controller's OS-type change, because ExtendedInfo depends
        /// on OnLinux. Agent is read at call time, so the hook lands on whichever controller is
        /// selected then.
        /// </summary>
        private void SubscribeChannelPU(Melnoro.Model.KP.Channels.ChannelPU channel)
        {
            if (channel == null)
                return;
            if (Agent != null)
                Agent.Physical.ChangedOSType += ChannelView_ChangedOSType;
            if (channel.NameProtocolProp != null)
                channel.NameProtocolProp.Changed += NameProtocolProp_Changed;
            if (channel.TypeServerProp != null)
                channel.TypeServerProp.Changed += TypeServerProp_Changed;
        }

        private void ChannelView_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshExtendedInfo();
        }

        /// <summary>
        /// Mirror of SubscribeChannelPU; Agent is again read at call time.
        /// </summary>
        private void UnsubscribeChannelPU(Melnoro.Model.KP.Channels.ChannelPU channel)
        {
            if (channel == null)
                return;
            if (Agent != null)
                Agent.Physical.ChangedOSType -= ChannelView_ChangedOSType;
            if (channel.NameProtocolProp != null)
                channel.NameProtocolProp.Changed -= NameProtocolProp_Changed;
            if (channel.TypeServerProp != null)
                channel.TypeServerProp.Changed -= TypeServerProp_Changed;
        }

        /// <summary>
        /// Mirrors SubscribeEvents and must be kept in step with it. The AgentControllerIEC branch
        /// here tolerates a null Physical.
        /// </summary>
        private void UnsubscribeEvents()
        {
            BaseObject.PropertyChanged -= BaseObject_PropertyChanged;
            if (BaseObject is Controller controller)
            {
                controller.ChangedOSType -= Controller_ChangedOSType;
            }
            if (BaseObject is AgentControllerIEC agentControllerIEC)
            {
                if (agentControllerIEC.Physical?.Software != null) 
                    agentControllerIEC.Physical.Software.Changed -= ControllerOnChangeOS;
            }
            if (BaseObject is AgentServer server)
            {
                server.InterfaceBeginChange -= Server_InterfaceBeginChange;
                server.InterfaceChanged -= Server_InterfaceChanged;
                server.Controller.ConnectStateChanged -= DeviceOnConnectStateChanged;
                if (server.Channel is ChannelPU pu)
                {
                    UnsubscribeChannelPU(pu);
                }
            }
            if (BaseObject is AgentMeter meter)
            {
                meter.ChangeReserveAgent -= OnMeterChangeReserveAgent;
                if (meter.Controller.Software != null) 
                    meter.Controller.Software.Changed -= ControllerOnChangeOS;
            }
            if (BaseObject is AgentDevice agent && agent.Device != null)
            {
                agent.Device.ConnectStateChanged -= DeviceOnConnectStateChanged;
            }
        }
        #endregion

        /// <summary>
        /// Yields only for meters whose owning controller is found. The profile reset needs
        /// UseAccounting, the event-log reset additionally needs a non-Linux controller, and time
        /// sync is always offered. Example: an accounting meter on Linux gives the profile reset
        /// and time sync.
        /// </summary>
        private IEnumerable<CommandPointViewModel> GetModuleCommands()
        {
            if (BaseObject is AgentMeter meter)
            {
                var controller = _workspace.ControllerByObject(BaseObject.Object);
                if (controller != null)
                {
                    var linux = controller.OnLinux();
                    if ((meter.Device as Meter)?.UseAccounting == true)
                    {
                        yield return new CommandPointViewModel(Resources.ResetProfileQuery, meter,
                            o => _electicityCommands.ResetProfileQuery());
                        if (!linux)
                        {
                            yield return new CommandPointViewModel(Resources.ResetEventLogQuery, BaseObject,
                                o => _electicityCommands.ResetEventLogQuery());
                        }
                    }
                    
                    yield return new CommandPointViewModel(Resources.TimeSyncCommand, BaseObject,
                            o => _electicityCommands.SyncTime());
                }
            }
        }

        /// <summary>
        /// ExtendedInfoVisible is derived from ExtendedInfo, so both must be raised together.
        /// </summary>
        private void RefreshExtendedInfo()
        {
            RaisePropertyChanged(() => ExtendedInfo);
            RaisePropertyChanged(() => ExtendedInfoVisible);
        }

        /// <summary>
        /// A protocol name change alters the text produced by TypeAndProtocol.
        /// </summary>
        private void NameProtocolProp_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshExtendedInfo();
        }
        /// <summary>
        /// A server type change alters the same text.
        /// </summary>
        private void TypeServerProp_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshExtendedInfo();
        }
    }
}
