/*
 * Turns the globally selected object into a checkable tree for its controller and tracks which
 * model objects the user has checked in it. RefreshChannels reads ViewModelState and Workspace,
 * then replaces the tree with one root ComponentConfigViewModel whose callback is
 * SelectionChanged. SelectionChanged edits SelectedModules, and CheckSelectedModuleChange compares
 * its first element with _prevSelectedModule before broadcasting selection messages over the
 * messenger. The Check, Uncheck and Refresh helpers set node check states from outside, and
 * dragging one node onto another hands both model objects to Workspace.Move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Object = System.Object;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Messages;
using CommonServiceLocator;
using NLog;
using Thread.Utils;

namespace Melnoro.ViewModel.PageViewModels
{

    public class ComponentsConfigViewModel

        : PageViewModel
    {
        private RelayCommand<ItemsDragArgs> _dropCommand;
        /// <summary>
        /// Root nodes of the tree; after a refresh that finds a controller it holds exactly one
        /// root.
        /// </summary>
        private readonly DispatchedObservableCollection<ComponentConfigViewModel> _controllerModules;
        private ComponentConfigViewModel _selectedComponentConfig;
        private Controller _selectedController;
        private ObservableCollection<Base> _selectedModules;
        /// <summary>
        /// Last SelectedModule that messages were sent for; it is compared with the current first
        /// selection to decide whether anything is broadcast.
        /// </summary>
        private Base _prevSelectedModule;
        private ICommand _goToCommand;

        public ComponentsConfigViewModel(IMessenger messenger) 
            : base(messenger)
        {

            _controllerModules = new DispatchedObservableCollection<ComponentConfigViewModel>();
            _selectedModules = new ObservableCollection<Base>();
        }

        internal override PageID ID
        {
            get { return PageID.ComponentsConfig; }
        }

        
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var selectedController = SelectedController;
        }
        

        /// <summary>
        /// With the default argument, showing the page again rebuilds the tree only if the
        /// controller or component selection changed.
        /// </summary>
        public override void Show()
        {
            RefreshChannels();
        }

        /// <summary>
        /// Because Function is TagID.Undefined, this is true only for the default argument.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.Undefined)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.Undefined; }
        }

        /// <summary>
        /// With onlyIfSelectedChanged false, the tree is rebuilt even when the controller and
        /// component config are unchanged.
        /// </summary>
        public void RefreshChannels(bool onlyIfSelectedChanged = true)
        {
            var selectedObj = ServiceLocator.Current.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault();
            var selectedComponentConfig = ServiceLocator.Current.GetInstance<ViewModelState>().SelectedObjectsEx.FirstOrDefault();
            var workspace = ServiceLocator.Current.GetInstance<Workspace>();
            // Without a selection the checked modules are dropped, but the existing tree is kept.
            if ((null == selectedObj) || (null == selectedComponentConfig))
            {
                SelectedModules.Clear();
                CheckSelectedModuleChange();
                return;
            }
                
            var newController = workspace.ControllerByObject(selectedObj);

            // A null SelectedComponentConfig never counts as unchanged, so the first call always
            // rebuilds.
            if ((onlyIfSelectedChanged) && (SelectedController == newController) &&
                (null != SelectedComponentConfig) && (SelectedComponentConfig == selectedComponentConfig))
                return;

            SelectedController = newController;
            SelectedComponentConfig = selectedComponentConfig;
            // The selection is cleared before the rebuild, but listeners are notified only if the
            // first selected object was non-null.
            SelectedModules.Clear();
            CheckSelectedModuleChange();
            if (null != SelectedController)
            {
                // Old nodes get Cleanup before they are removed, since afterwards nothing here
                // refers to them.
                foreach (var componentConfig in _controllerModules)
                    componentConfig.Cleanup();

                _controllerModules.Clear();

                var module = new ComponentConfigViewModel(null, SelectedController,
                    SelectionChanged, MessengerInstance)
                {IsExpanded = true, IsChecked = true};
                _controllerModules.Add(module);
            }
        }

        /// <summary>
        /// A null object is ignored; otherwise it is wrapped in a list and replaces the current
        /// check state.
        /// </summary>
        public void CheckNew(Base obj)
        {
            if (null == obj)
                return;
            UncheckAll();
            CheckNew(new List<Base>{obj});
        }

        public void CheckNew(IEnumerable<Base> objs)
        {
            UncheckAll();
            CheckExtend(objs);
        }

        public void CheckExtend(Base obj)
        {
            CheckExtend(new List<Base>{obj});
        }

        /// <summary>
        /// The list is built once, so every root receives the same objects and the input is
        /// enumerated only once.
        /// </summary>
        public void CheckExtend(IEnumerable<Base> objs)
        {
            var objsList = objs.ToList();
            foreach (var cfgViewModel in ControllerModules)
                cfgViewModel.CheckObjects(objsList, false);
        }

        /// <summary>
        /// Only three levels are walked: roots, their children and grandchildren; deeper nodes keep
        /// their check state.
        /// </summary>
        public void UncheckAll(bool silent = false)
        {
            if (ControllerModules.IsNullOrEmpty()) 
                return;
            foreach (var model in ControllerModules)
            {
                model.Uncheck(silent);
                if (model.Childs.IsNullOrEmpty()) continue;
                foreach (var child1 in model.Childs)
                {
                    child1.Uncheck(silent);
                    if (child1.Childs.IsNullOrEmpty()) continue;
                    foreach (var child2 in child1.Childs)
                        child2.Uncheck(silent);
                }
            }
        }

        public RelayCommand<ItemsDragArgs> DropCommand
        {
            // Created lazily on first access and reused afterwards.
            get { return _dropCommand ?? (_dropCommand = new MelnoroCommand<ItemsDragArgs>(DropItems)); }
        }

        public ComponentConfigViewModel SelectedComponentConfig
        {
            get { return _selectedComponentConfig; }
            set
            {
                _selectedComponentConfig = value;
                RaisePropertyChanged(() => SelectedComponentConfig);
            }
        }

        public Controller SelectedController
        {
            get { return _selectedController; }
            set
            {
                _selectedController = value;
                RaisePropertyChanged(() => SelectedController);
            }
        }

        /// <summary>
        /// Code here changes the collection in place rather than through this setter, so it calls
        /// CheckSelectedModuleChange itself after each change.
        /// </summary>
        public ObservableCollection<Base> SelectedModules
        {
            get { return _selectedModules; }
            private set
            {
                _selectedModules = value;
                CheckSelectedModuleChange();
            }
        }

        /// <summary>
        /// Null when nothing is selected; this first element alone decides whether selection
        /// messages are sent.
        /// </summary>
        public Base SelectedModule
        {
            get { return _selectedModules.FirstOrDefault(); }
        }
        
        public DispatchedObservableCollection<ComponentConfigViewModel> ControllerModules => _controllerModules;

        public ICommand GoToCommand => _goToCommand ?? (_goToCommand = new MelnoroCommand<object>(GoToAction));

        /// <summary>
        /// The previous selection is copied before unchecking, so it stays available even if
        /// unchecking changes _selectedModules.
        /// </summary>
        public void UpdateCurrentSelectionFor(AgentController agent)
        {
            var prevSelectedModules = _selectedModules.ToList();
            UncheckAll(true);

            var modules = _controllerModules.Where(m => m.Agent == agent);
            // The Where query is deferred, so this check and the loop below each enumerate it
            // again.
            if(modules.IsNullOrEmpty()) return;

            foreach (var module in modules)
            {
                // If nothing was selected before, the matching root itself is checked; otherwise
                // the earlier objects are checked again inside it.
                if (prevSelectedModules.IsNullOrEmpty())
                {
                    module.SetCheck(true, false, false);
                    continue;
                }
                module.CheckObjects(prevSelectedModules, true);
            }
        }

        /// <summary>
        /// The lookup order is roots by Agent, then the first root's children by BaseObject, then
        /// that root's grandchildren. Example: an object held by a grandchild fails the first two
        /// queries and is found by the third. If nothing matches, every node stays unchecked.
        /// </summary>
        public void RefreshSelectedItem(Base selectedObject)
        {
            UncheckAll(true);
            var modules = _controllerModules.Where(m => m.Agent == selectedObject);
            if (modules.IsNullOrEmpty())
            {
                var firstModule = _controllerModules.FirstOrDefault();
                if (null != firstModule && !firstModule.Childs.IsNullOrEmpty())
                {
                    modules = firstModule.Childs.Where(m => m.BaseObject == selectedObject);
                    if (modules.IsNullOrEmpty())
                    {
                        var childs = firstModule.Childs.SelectMany(m => m.Childs);
                        if (!childs.IsNullOrEmpty())
                        {
                            modules = childs.Where(m => m.BaseObject == selectedObject);
                        }
                    }
                }
            }

            foreach (var module in modules)
            {
                module.SetCheck(true, false, false);
            }
        }

        /// <summary>
        /// Only an AgentMeter with a SecondAgentChannel leads anywhere; any other parameter does
        /// nothing.
        /// </summary>
        private void GoToAction(object obj)
        {
            var cfgViewModel = obj as AgentMeter;
            if (null == cfgViewModel) return;

            var meterChannel = cfgViewModel.SecondAgentChannel;
            if (null == meterChannel) return;

            NavigateTo(meterChannel.Object);
        }

        /// <summary>
        /// The old value is updated before the collection message is sent, so an exception while
        /// sending that message is logged and does not cause a repeat notification.
        /// </summary>
        private void OnSelectedModuleChange()
        {
            RaisePropertyChanged(() => SelectedModule);
            if (SelectedModule != _prevSelectedModule)
            {
                MessengerInstance.Send(new SelectedModuleChangedMessage(SelectedModule, _prevSelectedModule));
            }
            _prevSelectedModule = SelectedModule;
            try
            {
                if (!_selectedModules.IsNullOrEmpty())
                    MessengerInstance.Send(new SelectedModulesChangedMessage(_selectedModules));
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error("ERROR Found for Selected component {0}:", SelectedComponentConfig==null?"null":SelectedComponentConfig.Name); 
                LogManager.GetCurrentClassLogger().Error(ex); 
            }
        }

        /// <summary>
        /// Adding a second object leaves the first unchanged, so nothing is sent. Example: going
        /// from [A] to [A, B] keeps SelectedModule at A.
        /// </summary>
        private void CheckSelectedModuleChange()
        {
            if(_prevSelectedModule == SelectedModule)
                return;
            OnSelectedModuleChange();
        }

        /// <summary>
        /// Both the dragged item and the drop target must be tree nodes; otherwise the drop is
        /// ignored.
        /// </summary>
        private void DropItems(ItemsDragArgs args)
        {
            var sourceCfg = args.DraggedObject as ComponentConfigViewModel;
            if (sourceCfg == null) return;
            var targetCfg = args.TargetObject as ComponentConfigViewModel;
            if (targetCfg == null) return;
            var sourceObj = sourceCfg.BaseObject;
            var targetObj = targetCfg.BaseObject;
            Service.GetInstance<Workspace>().Move(sourceObj, targetObj);
        }

        /// <summary>
        /// The sender is treated as the node whose check state changed.
        /// </summary>
        private void SelectionChanged(Object sender, EventArgs eventArgs)
        {
            var selectedComponent = sender as ComponentConfigViewModel;

            // A checked node may be replaced by its parent. For example, an unregistered
            // AgentDevice's own object is removed, and the parent node's object is added once.
            if (selectedComponent.IsChecked && TryGetValidSelectedObject(selectedComponent, out ComponentConfigViewModel validComponent))
            {
                if (validComponent.BaseObject != selectedComponent.BaseObject || selectedComponent.BaseObject == null)
                {
                    SelectedModules.Remove(selectedComponent.BaseObject);
                }

                if (validComponent.BaseObject != null && !SelectedModules.Contains(validComponent.BaseObject))
                    SelectedModules.Add(validComponent.BaseObject);
            }
            else if (!selectedComponent.IsChecked)
            {
                SelectedModules.Remove(selectedComponent.BaseObject);
            }
            else if (!SelectedModules.Contains(selectedComponent.BaseObject))
            {
                SelectedModules.Add(selectedComponent.BaseObject);
            }

            CheckSelectedModuleChange();
        }

        /// <summary>
        /// Registered agent devices, controllers and interface objects count as their own valid
        /// selection. An unregistered AgentDevice whose model has a Parent passes the selection to
        /// the parent node and checks it. Any other object returns false, with validComponent left
        /// as the node itself.
        /// </summary>
        private bool TryGetValidSelectedObject(ComponentConfigViewModel selectedComponent, out ComponentConfigViewModel validComponent)
        {
            validComponent = selectedComponent;
            var selObj = selectedComponent.BaseObject; 
            var agentDevice = selObj as AgentDevice;
            if ((null != agentDevice && agentDevice.IsRegistered) ||
                (selObj.IsController() || selObj.IsInterfaceKP())
                )
                return true;
            else if (null != agentDevice && null !=(agentDevice as Base).Parent)
            {
                validComponent = selectedComponent.Parent;
                // validComponent is null here if the node has no parent view model.
                validComponent?.SetCheck(true,true,false);
                return true;
            }
            return false;
        }

    }
}
