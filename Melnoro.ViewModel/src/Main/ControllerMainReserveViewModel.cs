/*
 * Presents one AgentController as a tree node with a display name, connection details and tooltip,
 * plus an optional child list for a hot-reserve counterpart. The constructor subscribes to the
 * agent's connection and property events, to the physical controller's property and config events,
 * and to its software change event when software exists. These handlers relay property names,
 * refresh the title-related properties and the main detail title, and notify the shared
 * ServiceViewModel. ReserveControllers is built on first read and holds a nested node for the same
 * agent only when hot reserve is both supported and active.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.Diagnostics;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Melnoro.ViewModel.PageViewModels.Diagnostics;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.ViewModel.PageViewModels.Main;
using Melnoro.ViewModel.PageViewModels.Oscillograms;
using Melnoro.ViewModel.PageViewModels.Service;
using GalaSoft.MvvmLight.Messaging;


namespace Melnoro.ViewModel.Main
{
    public class ControllerMainReserveViewModel : ComponentConfigViewModel
    {
        private ObservableCollection<ControllerMainReserveViewModel> _reserve_controllers;
        private readonly System.EventHandler _selectionCallback;
        /// <summary>
        /// The physical controller captured at construction; ControllerInfo compares the agent's
        /// current Physical against it to detect a replacement.
        /// </summary>
        private readonly Controller Controller;
        /// <summary>
        /// Printed after '#' in ControllerInfo for every node of this type.
        /// </summary>
        private const int DefaultNumDevice = 2;

        public ControllerMainReserveViewModel(ComponentConfigViewModel parent, AgentController controllerAgent,
            System.EventHandler selectionCallback, IMessenger messenger)
            : base(parent, controllerAgent, selectionCallback, messenger)
        {
            ControllerAgent = controllerAgent;
            ControllerAgent.ConnectionPropertyChanged += ControllerAgent_ConnectionPropertyChanged;
            ControllerAgent.PropertyChanged += Controller_PropertyChanged;

            // Physical must be non-null here, since the subscriptions that follow dereference it
            // and its Config.
            Controller = ControllerAgent.Physical;

            Controller.PropertyChanged += Controller_PropertyChanged;
            Controller.Config.PropertyChanged += Config_PropertyChanged;
            // Without software, Name is not re-raised on software changes.
            if (Controller.Software != null)
            {
                Controller.Software.Changed += Software_Changed;
            }
            _selectionCallback = selectionCallback;
        }

        public ObservableCollection<ControllerMainReserveViewModel> ReserveControllers
        {
            get 
            {
                // Built once: a controller that supports hot reserve with it active gives one
                // child, otherwise an empty collection, never null; later changes to
                // HotReserveActive do not rebuild it.
                if (_reserve_controllers == null)
                {
                    List<ControllerMainReserveViewModel> list = new System.Collections.Generic.List<ControllerMainReserveViewModel>();
                    if (Controller != null && Controller.SupportHotReserve())
                    {
                        if (Controller.HotReserveActive)
                        {
                            // The nested node wraps the same agent, so its constructor attaches a
                            // second set of handlers to the same agent and controller.
                            list.Add(new ControllerMainReserveViewModel(this, ControllerAgent, _selectionCallback, MessengerInstance));
                        }
                    }
                    _reserve_controllers = new ObservableCollection<ControllerMainReserveViewModel>(list);
                }
                return _reserve_controllers; 
            }
            private set
            {
                _reserve_controllers = value;
                RaisePropertyChanged(() => ReserveControllers);
            }
        }

        public AgentController ControllerAgent { get; private set; }

        public string Name
        {
            get
            {
                var controller = ControllerAgent?.Physical;
                // Empty when the agent has no physical controller; otherwise NameView, a space and
                // ControllerInfo.
                return controller == null ? string.Empty : string.Format("{0} {1}", controller.NameView, ControllerInfo);
            }
        }

        public bool IsVisibleAdditionalInfo
        {
            get
            {
                // True only when the connection string has at least one non-whitespace character.
                return !string.IsNullOrWhiteSpace(AdditionalInfo);
            }
        }

        public string AdditionalInfo
        {
            get
            {
                return ControllerAgent.GetConnectionString(true, false, false);
            }
        }

        public string ControllerInfo
        {
            get
            {
                var controller = ControllerAgent.Physical;
                if (controller == null)
                {
                    return string.Empty;
                }
                // When the agent's Physical has been replaced, the handler is moved from the
                // captured controller to the current one; removing before adding keeps a single
                // subscription even though this getter runs on every read.
                if (controller != Controller)
                {
                    Controller.PropertyChanged -= Controller_PropertyChanged;
                    controller.PropertyChanged -= Controller_PropertyChanged;
                    controller.PropertyChanged += Controller_PropertyChanged;
                }
                // Yields "[{definition name}] {software type name} #2".
                return string.Format("[{0}] {1} #{2}", controller.Object.Definition.Name, controller.SoftwareTypeName,
                    DefaultNumDevice);
            }
        }

        public string ToolTip
        {
            get
            {
                // Passes true, the same argument RefreshTitle gives GetFullInfo when the selected
                // controller is the reserve one.
                return ControllerAgent.GetFullInfo(true);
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

        public ICommand RenameCommand => ViewModelLocator.Instance.Main.RenameCommand;

        /// <summary>
        /// Relays every controller property under its own name, refreshes the title parts on
        /// "Name", and notifies ServiceViewModel for every property except "HaveProblems".
        /// </summary>
        protected void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
            if (e.PropertyName == "Name")
            {
                RefreshControllerTitle();
            }
            if (e.PropertyName != "HaveProblems")
            {
                Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
            }
        }
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        protected void Software_Changed(object sender, Melnoro.Model.KP.Objects.Properties.ParameterChangedEventArgs e)
        {
            RaisePropertyChanged(() => Name);
        }

        protected void ControllerConfig_PropertiesChanged(object sender, System.EventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        private IServiceLocator Service
        {
            get
            {
                return ServiceLocator.Current;
            }
        }

        private void ControllerAgent_ConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshControllerTitle();
        }

        /// <summary>
        /// Re-raises the connection-dependent properties, then asks the main detail view model to
        /// rebuild the window title from the current selection.
        /// </summary>
        private void RefreshControllerTitle()
        {
            RaisePropertyChanged(() => IsVisibleAdditionalInfo);
            RaisePropertyChanged(() => AdditionalInfo);
            RaisePropertyChanged(() => ToolTip);
            ViewModelLocator.Instance.MainDetail.RefreshTitle();
        }
    }
}
