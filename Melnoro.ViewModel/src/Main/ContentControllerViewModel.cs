/*
 * Serves as the top-level content view model of the main window: it owns the window title, the
 * configuration ribbon and properties that fetch each page view model from the service locator on
 * every read. The constructor registers for focus-on-problem, write-config-completed and
 * selection-changed messages, which drive navigation, resetting meter polling state and tracking
 * the selected controller. RefreshTitle rebuilds the title from the text before the authorization
 * delimiter, the current user name and the first selected agent controller. Setting
 * SelectedController moves the ChangedOSType subscription to the new controller and refreshes the
 * ribbon tabs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.Diagnostics;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.PageViewModels.Diagnostics;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.ViewModel.PageViewModels.Journals;
using Melnoro.ViewModel.PageViewModels.Main;
using Melnoro.ViewModel.PageViewModels.Oscillograms;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Main.Ribbon;
using Melnoro.ViewModel.Main.DataTracker;
using Melnoro.Model.KP.Objects;
using Melnoro.ViewModel.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Melnoro.ViewModel.Main
{
    public class ContentControllerViewModel : NavigatedViewModel
    {
        /// <summary>
        /// Separator placed before the user name in the title; RefreshTitle cuts the title at its
        /// first occurrence.
        /// </summary>
        private const string AuthorizationTitleExtended = " -- ";
        /// <summary>
        /// Separator placed before the device description, which always follows the user name part.
        /// </summary>
        private const string DeviceNameTitleExtended = " | ";
        /// <summary>
        /// Matches the value string.IndexOf returns when the separator is absent.
        /// </summary>
        private const int DelimeterNotFoundPos = -1;

        #region Event

        public event System.EventHandler ControllersListOpen;


        #endregion

        #region Fields

        private readonly ConfigRibbonViewModel _ribbonVm;
        private readonly HelpIndex _helpIndex;
        private Controller _selectedController;
        private readonly ControllerDataTracker _controllerDataTracker;
        private readonly VisibilityViewModel _visibilityVm;
        private string _title;
        
        #endregion

        #region Constructor

        public ContentControllerViewModel(IMessenger messenger)
            : base(messenger)
        {
            // Set before the design-mode check so the designer also shows the application name and
            // version.
            _title = HeaderTitle;

            // In design mode no messages are registered, and _visibilityVm and _ribbonVm stay
            // null.
            if (IsInDesignMode)
            {
                return;
            }

            MessengerInstance.Register<Melnoro.ViewModel.Messages.FocusOnProblemMessage>(this, FocusOnProblem);
            MessengerInstance.Register<WriteConfigCompletedMessage>(this, WriteConfigCompleted);
            MessengerInstance.Register<SelectionChangedMessage>(this, OnSelectionChanged);

            _visibilityVm = Service.GetInstance<VisibilityViewModel>();
            _ribbonVm = new ConfigRibbonViewModel();
            _helpIndex = HelpIndex.DirectConnection;
        }

        #endregion

        #region IContentControllerViewModel

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
        
        /// <summary>
        /// Rebuilds the title so repeated calls do not stack suffixes: for "App v1.0 -- admin |
        /// Dev", IndexOf finds " -- " at 8, the title is cut to "App v1.0", then the current user
        /// name and, if a controller is selected, its description are appended again.
        /// </summary>
        public void RefreshTitle()
        {
            IAccessLevel accessLevel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAccessLevel>();
            int startPosAuthName = -1;
            try { startPosAuthName = Title.IndexOf(AuthorizationTitleExtended); }
            catch (ArgumentNullException) { startPosAuthName = DelimeterNotFoundPos; }
            // A title without the separator is kept whole, as on the first call after
            // construction.
            if (startPosAuthName > DelimeterNotFoundPos)
            {
                Title = Title.Substring(0, startPosAuthName);
            }
            Title += AuthorizationTitleExtended + accessLevel.CurrentUser.Username;

            // Setting SelectedController here also moves the ChangedOSType subscription and
            // refreshes the ribbon; with no selected agent the title ends at the user name.
            AgentController controller = ViewModelLocator.Instance.State.GetFirstSelectedAgentController();
            if (controller != null)
            {
                SelectedController = controller.Physical;
                // Main may be null, and a null result is treated as false when building the device
                // description.
                bool? isReserveThisController = ViewModelLocator.Instance.Main?.IsSelectedCurrentReserveController();
                Title += DeviceNameTitleExtended + controller.GetFullInfo(isReserveThisController.HasValue? isReserveThisController.Value : false);
            }
        }

        /// <summary>
        /// Produces "{AppName} v{Version}", where Version is the entry assembly's version formatted
        /// by Version.ToString.
        /// </summary>
        public string HeaderTitle
        {
            get
            {
                AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
                return string.Format("{0} v{1}",
                    Strings.Properties.Resources.AppName, assemblyName.Version);
            }
        }

        #endregion

        #region Ribbon, Config

        public Controller SelectedController
        {
            get
            {
                return _selectedController;
            }
            private set
            {
                // Assigning the same controller returns early, so no handler is moved and no
                // ribbon refresh or property event happens.
                if (value == _selectedController)
                {
                    return;
                }
                if (_selectedController != null)
                {
                    // Detaching from the old controller first means its later OS type changes no
                    // longer refresh the ribbon.
                    _selectedController.ChangedOSType -= SelectedController_ChangedOSType;
                }
                _selectedController = value;
                if (_selectedController != null)
                {
                    _selectedController.ChangedOSType += SelectedController_ChangedOSType;
                }
                OnChangeSelectedController();
                RaisePropertyChanged(() => SelectedController);
            }
        }

        /// <summary>
        /// Only F1 opens help, showing the file at DocPath combined with HelpFileName and the topic
        /// whose id is the integer value of _helpIndex, which the constructor sets to
        /// DirectConnection.
        /// </summary>
        public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null,
                    Path.Combine(Properties.Settings.Default.DocPath, Properties.Settings.Default.HelpFileName),
                    HelpNavigator.TopicId, ((int)_helpIndex).ToString());
            }
        }

        public ConfigRibbonViewModel Ribbon
        {
            get
            {
                return _ribbonVm;
            }
        }

        /// <summary>
        /// This and the following page properties ask the locator each time, so which instance a
        /// binding gets depends on how the locator registered that type.
        /// </summary>
        public ConfigViewModel Config
        {
            get
            {
                return Service.GetInstance<ConfigViewModel>();
            }
        }

        public CurrentMeteringsMainViewModel CurrentMeterings
        {
            get
            {
                return Service.GetInstance<CurrentMeteringsMainViewModel>();
            }
        }

        public CurrentDataMainViewModel CurrentData
        {
            get
            {
                return Service.GetInstance<CurrentDataMainViewModel>();
            }
        }

        public MainPageViewModel Main
        {
            get
            {
                return Service.GetInstance<MainPageViewModel>();
            }
        }

        public EventLogsViewModel EventLogs
        {
            get
            {
                return Service.GetInstance<EventLogsViewModel>();
            }
        }

        public JournalsViewModel EventLogs2
        {
            get
            {
                return Service.GetInstance<JournalsViewModel>();
            }
        }

        public OscillogramsViewModel Oscillograms
        {
            get
            {
                return Service.GetInstance<OscillogramsViewModel>();
            }
        }

        public DiagnosticsViewModel ConfigDiagnostics
        {
            get
            {
                return Service.GetInstance<DiagnosticsViewModel>();
            }
        }

        public DiagnosticsPageViewModel Diagnostics
        {
            get
            {
                return Service.GetInstance<DiagnosticsPageViewModel>();
            }
        }

        public ICommand SearchControllerCommand
        {
            get
            {
                return Service.GetInstance<CommandViewModel>().SearchControllerCommand;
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


        #endregion

        #region Implemetation

        private void WriteConfigCompleted(WriteConfigCompletedMessage msg)
        {
            // Messages without a controller are ignored; only a Common configuration write resets
            // meter state.
            if (msg?.KP == null)
                return;

            if (msg.Type == ConfigurationType.Common)
                CommonConfiguationWritedHandler(msg.KP);
        }

        private void CommonConfiguationWritedHandler(Model.KP.Controller kp)
        {
            if (kp == null)
                return;
            //Если общая конфигурация изменилась, сбрасываем тек.опрос
            var meters = kp.Devices<Model.KP.Task.Meter>().Where(m => m.IsCurrentState(IKPBasis.ASUTP.IU_States.CurrentData)).ToList();
            if (!Grid.IEnumerableExtensions.IsNullOrEmpty(meters))
            {
                // Loops over the list built by ToList, so clearing a meter's state inside the loop
                // does not alter the sequence being enumerated.
                foreach (Meter item in meters)
                {
                    item.SetState(false, IKPBasis.ASUTP.IU_States.CurrentData);
                }
            }
        }

        private void RefreshRibbonTabs()
        {
            _ribbonVm?.RefreshTreeSelection();
        }

        private void SelectedController_ChangedOSType(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            RefreshRibbonTabs();
        }

        private void UpdateCurrentController()
        {
            // Selection messages pass the shared state's selected controller through the setter,
            // which ignores an unchanged value.
            SelectedController = ViewModelLocator.Instance.State.SelectedController;
        }

        private void OnSelectionChanged(SelectionChangedMessage obj)
        {
            UpdateCurrentController();
        }

        private void FocusOnProblem(FocusOnProblemMessage msg)
        {
            // Navigates to the object that owns the reported problem and to the property it
            // affects.
            NavigateTo(msg.Object, msg.Problem.AffectedProperty);
        }

        private void SelectionChanged(object sender, System.EventArgs eventArgs)
        {
            ViewModelState state = Service.GetInstance<ViewModelState>();
            // Copies the selected ribbon tab's Function into the shared ViewModelState; with no
            // tab selected the state keeps its previous function.
            if (_ribbonVm.SelectedTab != null)
            {
                state.Function = _ribbonVm.SelectedTab.Function;
            }
        }

        private IServiceLocator Service
        {
            get
            {
                return ServiceLocator.Current;
            }
        }

        private void OnChangeSelectedController()
        {
            RefreshRibbonTabs();
            if (_controllerDataTracker != null)
            {
                _controllerDataTracker.Dispose();
            }
        }
        
        /// <summary>
        /// The ribbon navigates first because the tab it selects decides the next step: only when
        /// that tab is the configuration tab is the target property also focused in Config.
        /// </summary>
        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            _ribbonVm.NavigateTo(@object, propertyType);
            if (_ribbonVm.SelectedTab.Function == Grid.TagID.ConfigurationTab)
            {
                Config.NavigateTo(@object, propertyType);
            }
        }
        #endregion
    }
}
