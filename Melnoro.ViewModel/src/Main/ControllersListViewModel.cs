/*
 * Backs the main tree of channels, their controllers and reserve controllers, and exposes the
 * top-menu commands, recent-file entries and selection queries to the view. The Channels
 * collection is built lazily from the Workspace, and each channel view model receives
 * SelectionChanged as its callback. That callback pushes every checked or unchecked tree item into
 * the shared ViewModelState selection. The check helpers (UncheckAll, CheckNew, CheckExtend) drive
 * that same IsChecked flag, while the selection queries read either the tree flags or
 * ViewModelState.SelectedObjectsEx. The constructor also listens for controller-selection changes,
 * so that an OS-type change on a selected physical controller resets passwords, shows a warning
 * and, on Linux controllers, converts the configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.Features;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Main.Ribbon;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Main;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Properties;
using Dialogs;
using Melnoro.Strings.Properties;
using Melnoro.Channel.OPC;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;


namespace Melnoro.ViewModel.Main
{
    // Главная модель. Отвечает за дерево каналов\серверов\контроллеров 
    // и кнопки верхнего меню
    public class ControllersListViewModel : NavigatedViewModel
    {
        #region fields
        /// <summary>
        /// Format for recent-file menu titles: the index, two spaces, then the path, so index 2
        /// with path "a.cfg" becomes "2  a.cfg".
        /// </summary>
        private const string RecentFilePathNumerateTemplate = "{0}  {1}";

        /// <summary>
        /// Cached tree roots; null means the Channels getter rebuilds them from the Workspace on
        /// its next read, which is how ReloadChannels forces a refresh.
        /// </summary>
        private ObservableCollection<ChannelMainViewModel> _channels;
        private readonly MainRibbonViewModel _ribbonVm;
        private readonly HelpIndex _helpIndex;

        private string _title;
        private ICommand _viewControllerContentCommand;
        private ICommand _renameControllerCommand;
        #endregion

        #region .ctor
        public ControllersListViewModel(IMessenger messenger) : base(messenger)
        {
            // Title is set before the design-mode check, so the designer still shows the
            // application name and version.
            _title = HeaderTitle;

            // In design mode nothing below runs, so _ribbonVm and _helpIndex stay unset and no
            // message or event subscriptions exist.
            if (IsInDesignMode) return;

            // Problem-focus messages are turned into NavigateTo calls on the ribbon through
            // FocusOnProblem.
            MessengerInstance.Register<FocusOnProblemMessage>(this, FocusOnProblem);

            _ribbonVm = new MainRibbonViewModel();

            // Its numeric value is passed as the help topic id by ShowHelp.
            _helpIndex = HelpIndex.DirectConnection;


            var state = Service.GetInstance<ViewModelState>();
            // The selection-change subscription is made only when the locator returns a state
            // instance.
            if (state != null)
            {
                state.SelectedControllerChanged += State_SelectedControllerChanged;
            }


        }
        #endregion

        #region methods

        public void FirstLogon()
        {
            var acLevel = Service.GetInstance<IAccessLevel>();
            var cmds = Service.GetInstance<CommandViewModel>();

            // If no user has this exact username, the registration command runs; otherwise the
            // logon command runs, both with false as the parameter, and a null command is skipped.
            var cmdTmp = !acLevel.Users.Any(u => u.Username == "Администратор") ? cmds.RegisterCommand : cmds.LogonCommand;
            cmdTmp?.Execute(false);
        }

        public void CheckFirstChannel()
        {
            var firstChannel = Channels.FirstOrDefault();
            if (firstChannel != null)
                firstChannel.IsChecked = true;
        }

        public void UncheckAll()
        {
            // Each IsChecked filter is copied with ToList before flags change, because the LINQ
            // filters are lazy and would otherwise be re-evaluated while items are being
            // unchecked.
            Channels.Where(ch => ch.IsChecked).ToList().ForEach(channel => { channel.IsChecked = false; });
            // Lazy query: every later Where or SelectMany over it walks the current channel
            // controllers again.
            var controllers = Channels.SelectMany(ch => ch.Controllers);
            if (!controllers.IsNullOrEmpty())
            {
                var founds = controllers.Where(ctr => ctr.IsChecked);
                var checkedControllers = founds.IsNullOrEmpty() ? null : founds.ToList();
                if (!checkedControllers.IsNullOrEmpty())
                    checkedControllers.ForEach(ctr => { ctr.IsChecked = false; });


                // Only controllers with a non-null reserve list contribute reserve controllers to
                // be unchecked.
                var controllersWithReserve = controllers.Where(ctr => ctr.ReserveControllers != null);
                var reserveControllers = controllersWithReserve.IsNullOrEmpty() ? null : controllersWithReserve.SelectMany(ctr => ctr.ReserveControllers);
                if (!reserveControllers.IsNullOrEmpty())
                {
                    var foundReserves = reserveControllers.Where(ctr => ctr.IsChecked);
                    var checkedReserves = foundReserves.IsNullOrEmpty() ? null : foundReserves.ToList();
                    if (!checkedReserves.IsNullOrEmpty())
                        checkedReserves.ForEach(ctr => { ctr.IsChecked = false; });
                }
            }
        }

        public void CheckNew(Base obj)
        {
            // A null object is ignored entirely, so the current selection is kept rather than
            // cleared.
            if (obj == null)
                return;
            CheckNew(new List<Base> { obj });
        }

        public void CheckNew(IEnumerable<Base> objs)
        {
            // Replaces the selection: everything is unchecked first, then only the given objects
            // are checked.
            UncheckAll();
            CheckExtend(objs);
        }

        public void ShowHelp(object sender, KeyEventArgs e)
        {
            // Only F1 opens help; the file is DocPath combined with HelpFileName, opened at the
            // topic whose id is the string form of _helpIndex.
            if (e.Key == Key.F1)
                Help.ShowHelp(null, Path.Combine(Properties.Settings.Default.DocPath,
                    Properties.Settings.Default.HelpFileName), HelpNavigator.TopicId,
                    ((int) _helpIndex).ToString());
        }

        public void CheckExtend(Base obj)
        {
            CheckExtend(new List<Base> { obj });
        }

        public void CheckExtend(IEnumerable<Base> objs)
        {
            // Adds to the selection without clearing it: a channel is checked when its Channel
            // object is among objs.
            Channels.Where(ch => objs.Contains(ch.Channel)).ToList().ForEach(channel => { channel.IsChecked = true; });

            // Controllers match through their agent's Physical object; reserve controllers are not
            // matched here.
            var founds = Channels.SelectMany(ch => ch.Controllers).Where(ctr => objs.Contains(ctr.ControllerAgent.Physical));
            var list = founds.ToList();
            foreach (ControllerMainViewModel controller in list)
            {
                controller.IsChecked = true;
                // The channel that owns each matched controller is expanded so the checked
                // controller is visible in the tree.
                Channels.First(ch => ch.Controllers.Contains(controller)).IsExpanded = true;
            }
            list.ForEach(ctr => { ctr.IsChecked = true; });
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // Navigation is delegated entirely to the ribbon view model.
            _ribbonVm.NavigateTo(@object, propertyType);
        }

        public AgentController GetSelectedControllerAgent()
        {
            // Returns the first checked agent in tree order: channels in sequence, each controller
            // before its own reserve controllers, or null when nothing is checked.
            foreach (ChannelMainViewModel channelViewModel in Channels)
            {
                if (channelViewModel.Controllers.IsNullOrEmpty())
                    continue;
                foreach (ControllerMainViewModel controllerViewModel in channelViewModel.Controllers)
                {
                    if (controllerViewModel.IsChecked)
                        return controllerViewModel.ControllerAgent;
                    if (!controllerViewModel.ReserveControllers.IsNullOrEmpty())
                    {
                        foreach (ControllerMainReserveViewModel reserveControllerViewModel in
                                 controllerViewModel.ReserveControllers)
                        {
                            if (reserveControllerViewModel.IsChecked)
                                return reserveControllerViewModel.ControllerAgent;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the selection from the ViewModelLocator state rather than from the tree flags.
        /// </summary>
        public bool IsSelectedCurrentReserveController() =>
            IsSelectedReserveController(
                ViewModelLocator.Instance.State.SelectedObjectsEx.ToList());

        /// <summary>
        /// True as soon as any controller reports one of the given items as its selected reserve.
        /// </summary>
        public bool IsSelectedReserveController(List<ComponentConfigViewModel> selectedItems)
        {
            foreach (ChannelMainViewModel channelViewModel in Channels)
            {
                if (channelViewModel.Controllers.IsNullOrEmpty())
                    continue;
                foreach (ControllerMainViewModel controllerViewModel in channelViewModel.Controllers)
                {
                    if (controllerViewModel.IsSelectedReserve(selectedItems)) return true;
                }
            }

            return false;
        }

        public bool IsSelectedReserveController(AgentController agent)
        {
            if (agent == null)
                return false;

            foreach (ChannelMainViewModel channelViewModel in Channels)
            foreach (ControllerMainViewModel controllerViewModel in channelViewModel.Controllers)
            {
                // The agent must match a controller with ==, and that controller must report a
                // selected reserve.
                if (controllerViewModel.ControllerAgent == agent && controllerViewModel.IsSelectedReserve())
                    return true;
            }

            return false;
        }

        // Обновление отображения состояния активен\резерв контроллера в дереве, без непосредственного переключения
        public void RefreshController(AgentController agent)
        {
            // Channels without controllers are skipped; every controller of the other channels is
            // passed to Refresh, so controllers of any other agent end up unchecked.
            foreach (ChannelMainViewModel channelViewModel in Channels)
            {
                if (channelViewModel.Controllers.IsNullOrEmpty()) continue;
                foreach (ControllerMainViewModel controllerViewModel in channelViewModel.Controllers)

                    Refresh(controllerViewModel, agent);
            }
        }

        public void ReloadChannels()
        {
            // Dropping the cache and raising the change makes the view read Channels again, which
            // rebuilds the view models from the Workspace.
            _channels = null;
            RaisePropertyChanged(() => Channels);
        }

        public void RemoveSelectedObjects()
        {
            var state = Service.GetInstance<ViewModelState>();
            // The selection is copied to a list first because RemoveSelection changes the
            // collection being iterated.
            var selectedObjects = state.SelectedObjects.ToList();
            foreach (var item in selectedObjects)
            {
                if(item is ComponentConfigViewModel selectedItem)
                    state.RemoveSelection(selectedItem);
            }
        }

        #endregion

        #region properties
        public event EventHandler SelectedControllerChanged;
        public ObservableCollection<ChannelMainViewModel> Channels
        {
            get
            {
                if (_channels == null)
                {
                    // Each channel view model gets SelectionChanged as its handler, which is what
                    // keeps ViewModelState in step with tree checks.
                    var chans = Service.GetInstance<Workspace>().Channels().Select(ch =>
                        new ChannelMainViewModel(null, ch, SelectionChanged, MessengerInstance));
                    _channels = new ObservableCollection<ChannelMainViewModel>(chans);
                }
                return _channels;
            }
            set => _channels = value;
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string HeaderTitle
        {
            get
            {
                AssemblyName assName = Assembly.GetEntryAssembly().GetName();
                return $"{Strings.Properties.Resources.AppName} v{assName.Version}";
            }
        }

        public MainRibbonViewModel Ribbon => _ribbonVm;

        public MainPageViewModel Main => Service.GetInstance<MainPageViewModel>();

        /// <summary>
        /// These command properties resolve the shared command holder on every read instead of
        /// caching the command.
        /// </summary>
        public ICommand SearchControllerCommand => Service.GetInstance<CommandViewModel>().SearchControllerCommand;

        public ICommand AddDeviceCommand => Service.GetInstance<CommandViewModel>().AddDeviceCommand;


        public ICommand DeleteCommand => Service.GetInstance<CommandViewModel>().DeleteCommand;

        /// <summary>
        /// Created once on first read; enabled only while exactly one main or reserve controller is
        /// selected.
        /// </summary>
        public ICommand ViewControllerContentCommand => _viewControllerContentCommand ??
                                                        (_viewControllerContentCommand =
                                                            new MelnoroCommand(ViewSelectedControllerContent,
                                                                IsSelectedController));

        public ICommand RenameCommand => _renameControllerCommand ??
                                         (_renameControllerCommand =
                                             new MelnoroCommand(RenameController, IsSelectedController));

        public ICommand Load1RecentAddressSpaceCommand => Service.GetInstance<ServiceViewModel>().Load1RecentAddressSpaceCommand;

        public ICommand Load2RecentAddressSpaceCommand => Service.GetInstance<ServiceViewModel>().Load2RecentAddressSpaceCommand;

        public ICommand Load3RecentAddressSpaceCommand => Service.GetInstance<ServiceViewModel>().Load3RecentAddressSpaceCommand;

        public ICommand Load4RecentAddressSpaceCommand => Service.GetInstance<ServiceViewModel>().Load4RecentAddressSpaceCommand;

        public ICommand Load5RecentAddressSpaceCommand => Service.GetInstance<ServiceViewModel>().Load5RecentAddressSpaceCommand;


        /// <summary>
        /// Recent entries 1 to 5 are read from the registry cache on every access; each entry is
        /// shown only when its path is not blank.
        /// </summary>
        public string RecentFilePath1 => ConfiguratorCacheRegistry.GetRecentAddressSpaceByIndex(1);
        public string RecentFilePath1Title => string.Format(RecentFilePathNumerateTemplate , 1, RecentFilePath1);
        public bool RecentFilePath1IsVisible => !string.IsNullOrWhiteSpace(RecentFilePath1);

        public string RecentFilePath2 => ConfiguratorCacheRegistry.GetRecentAddressSpaceByIndex(2);
        public string RecentFilePath2Title => string.Format(RecentFilePathNumerateTemplate, 2, RecentFilePath2);
        public bool RecentFilePath2IsVisible => !string.IsNullOrWhiteSpace(RecentFilePath2);

        public string RecentFilePath3 => ConfiguratorCacheRegistry.GetRecentAddressSpaceByIndex(3);
        public string RecentFilePath3Title => string.Format(RecentFilePathNumerateTemplate, 3, RecentFilePath3);
        public bool RecentFilePath3IsVisible => !string.IsNullOrWhiteSpace(RecentFilePath3);

        public string RecentFilePath4 => ConfiguratorCacheRegistry.GetRecentAddressSpaceByIndex(4);
        public string RecentFilePath4Title => string.Format(RecentFilePathNumerateTemplate, 4, RecentFilePath4);
        public bool RecentFilePath4IsVisible => !string.IsNullOrWhiteSpace(RecentFilePath4);

        public string RecentFilePath5 => ConfiguratorCacheRegistry.GetRecentAddressSpaceByIndex(5);
        public string RecentFilePath5Title => string.Format(RecentFilePathNumerateTemplate, 5, RecentFilePath5);
        public bool RecentFilePath5IsVisible => !string.IsNullOrWhiteSpace(RecentFilePath5);


        public bool IsSelectedChannel(out ChannelServer selectedChannel)
        {
            selectedChannel = null;
            var state = Service.GetInstance<ViewModelState>();
            // Exactly one selected item is required; with none or several, the out value stays
            // null and false is returned.
            if (state.SelectedObjectsEx.Count != 1)
                return false;

            var selectedItem = state.SelectedObjectsEx.FirstOrDefault();
            // The result is true only when that item's BaseObject is a ChannelServer.
            selectedChannel = selectedItem.BaseObject as ChannelServer;
            return selectedChannel != null;
        }

        /// <summary>
        /// Resolved from the current locator on each access, so every call uses whatever instances
        /// the locator returns at that moment.
        /// </summary>
        private IServiceLocator Service => ServiceLocator.Current;

        #endregion

        #region methods

        public bool IsSelectedController() => IsSelectedController(out _);

        public bool IsSelectedController(out AgentController selectedController)
        {
            selectedController = null;
            var state = Service.GetInstance<ViewModelState>();
            if (state.SelectedObjectsEx.Count != 1)
                return false;

            var selectedItem = state.SelectedObjectsEx.FirstOrDefault();

            // A main controller view model is tried first, then a reserve one; any other selected
            // item leaves the result null.
            selectedController = (selectedItem as ControllerMainViewModel)?.ControllerAgent ??
                (selectedItem as ControllerMainReserveViewModel)?.ControllerAgent;

            return selectedController != null;
        }


        // Обновление отображения состояния активен\резерв контроллера в дереве, без непосредственного переключения
        void Refresh(ControllerMainViewModel controller, AgentController selectedAgent)
        {
            // Controllers of any other agent are unchecked and left otherwise untouched.
            if (controller.ControllerAgent != selectedAgent)
            {
                controller.IsChecked = false;
                return;
            }

            // For the matching controller the hot-reserve display is refreshed first.
            controller.RefreshHotReserve();

            // It is checked here only when it has no reserve controllers; otherwise its IsChecked
            // is left unchanged by this method.
            if (controller.ReserveControllers.IsNullOrEmpty())
                controller.IsChecked = true;
        }

        private void RenameController() =>
            ViewModelLocator.Instance.State.StartEditNameSelectedController();

        private void ViewSelectedControllerContent()
        {
            // Rechecks the selection because Execute can be called without a prior CanExecute
            // check.
            if (!IsSelectedController(out _))
                return;
            Service.GetInstance<ViewModelState>()?.OpenContentController();
        }
        private void FocusOnProblem(FocusOnProblemMessage msg)
        {
            NavigateTo(msg.Object, msg.Problem.AffectedProperty);
        }


        void SelectionChanged(object sender, EventArgs eventArgs)
        {
            ViewModelState state = Service.GetInstance<ViewModelState>();
            // The ribbon's current tab function is copied into the state only while this view
            // model is the current main view model.
            if (_ribbonVm.SelectedTab != null && ViewModelLocator.Instance.CurrentMainVM == this)
            {
                state.Function = _ribbonVm.SelectedTab.Function;
            }

            // The sender must be a ComponentConfigViewModel; any other sender makes this cast
            // throw.
            ComponentConfigViewModel vm = (ComponentConfigViewModel)sender;
            // Checking adds the item to the shared selection and unchecking removes it, so the
            // state mirrors the tree.
            if (vm.IsChecked)
            {
                state.AddSelection(vm);
            }
            else
            {
                state.RemoveSelection(vm);
            }



        }




        private void State_SelectedControllerChanged(object sender, ChangesSelectedControllerEventArg e)
        {
            // Incomplete event data is ignored.
            if (e == null || e.Agent == null || e.Agent.Physical == null)
                return;

            // The handler is attached while a controller is selected and detached when it is
            // deselected, so only selected controllers react to OS-type changes.
            if (e.Selected)
                e.Agent.Physical.ChangedOSType += Physical_ChangedOSType;
            else
                e.Agent.Physical.ChangedOSType -= Physical_ChangedOSType;


        }

        private void Physical_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            // Only Controller senders that have an agent are handled.
            if (!(sender is Controller cntrl))
                return;

            if (cntrl.Agent == null)
                return;

            //если не было выполнено рекомендации изменить пароль при подключении, установим это автоматом,
            //т.к. текст по умолчанию уже отображает, что пароль меняли.
            cntrl.Agent.PasswordProp.Set(ControllerConsts.DefaultConnectionPassword(cntrl));
            // The main and reserve passwords are both set to the same default value derived from
            // the controller.
            cntrl.Agent.PasswordReserveProp.Set(ControllerConsts.DefaultConnectionPassword(cntrl));

            // The connection string shown depends on whether this agent is currently selected as a
            // reserve controller.
            string msg = cntrl.Agent.GetConnectionString(IsSelectedReserveController(cntrl.Agent)) + ":\r\n" +
                         "В результате определения типа контроллера была выявлена смена версии программного обеспечения в результате которой существующая конфигурация была изменена, вам требуется проверить текущую конфигурацию и перезаписать на контроллер если требуется";
            Dialogs.Service.MessageBox(Service.GetInstance<ViewModelState>().SelectedMainVM, msg,
                        "Изменения в работе с контроллером", MessageBoxButton.OK,
                        MessageBoxImage.Warning, MessageBoxResult.OK);



            // Only for controllers running on Linux is the configuration converted and read again.
            if (cntrl.OnLinux())
            {
                var service = new CfgQnxConverter(cntrl);

                var vm =
                    new ServiceWorkProgressViewModel(
                        "Идет процесс обновления конфигурации",
                        "Конфигурация", service);

                // The window has no buttons and closes by itself through the view model's
                // auto-close property; the confirm title is set to Cancel.
                Dialogs.Service.ShowWindowWithoutButtons(vm, vm.Title,
                    new Config
                    { AutoClosePropertyName = vm.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel });
                // Cleanup runs after the progress window returns.
                vm.Cleanup();

                //после конвертации загрузим прочитанную конфигурацию
                Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
            }
        }

        #endregion
    }
}
