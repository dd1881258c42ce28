/*
 * Presents a physical controller as the top node of the configuration tree and, when the
 * controller supports hot reserve and has it enabled, adds one reserve child node built from the
 * same agent. The constructor subscribes to change events from the agent, the physical controller,
 * its config, its software and, for MP-type controllers, the hot reserve flag. The handlers
 * re-raise property changes, refresh the title and notify the service view model. Hot reserve
 * changes go through OnHotStandbySettingsChange, which is paused while the hot standby settings
 * dialog is open and replayed once when it closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.ViewModel.Messages.Dialogs;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.Main
{
    /// <summary>
    /// Модель представления контроллера (верхний уровень в дереве)
    /// </summary>
    public class ControllerMainViewModel : ComponentConfigViewModel
    {
        /// <summary>
        /// Filled lazily by the ReserveControllers getter and stays null while hot reserve is
        /// inactive, so readers check it with IsNullOrEmpty rather than for null alone.
        /// </summary>
        private ObservableCollection<ControllerMainReserveViewModel> _reserve_controllers;

        public ControllerMainViewModel(ComponentConfigViewModel parent, Melnoro.Model.KP.AgentController controllerAgent, EventHandler selectionCallback, IMessenger messenger)
            : base(parent, controllerAgent, selectionCallback, messenger)
        {
            ControllerAgent = controllerAgent;
            ControllerAgent.PropertyChanged += Controller_PropertyChanged;
            ControllerAgent.ConnectionPropertyChanged += ControllerAgent_ConnectionPropertyChanged;
            Controller = ControllerAgent.Physical;
            // Physical can be null, so these subscriptions are made only when a physical
            // controller exists.
            if (Controller != null)
            {
                Controller.PropertyChanged += Controller_PropertyChanged;
                Controller.Config.PropertyChanged += Config_PropertyChanged;
                if (Controller.Software != null)
                    Controller.Software.Changed+=Software_Changed;
            }
            _selectionCallback = selectionCallback;

            ControllerMP04 controllerMP04 = null;
            if (Controller.IsMPControllerType(out controllerMP04))
                controllerMP04.Config.Properties.HotReserveActive.Changed+= HotReserve_PropertiesChanged;

            // Tree rebuilds start enabled. Only the hot standby settings messages below change
            // this flag.
            _hotReserveTreeUpdateAllowed = true;

            // The open and close messages pause and resume hot reserve tree rebuilds while the
            // settings dialog is shown.
            MessengerInstance.Register<OpenHotStandbySettingsMessage>(this, OnOpenHotStandbySettings);
            MessengerInstance.Register<ClosedHotStandbySettingsMessage>(this, OnCloseHotStandbySettings);
        }

        /// <summary>
        /// Резервные контроллеры
        /// </summary>
        public ObservableCollection<ControllerMainReserveViewModel> ReserveControllers
        {
            get
            {
                // While the field is null the conditions are checked again on each read, so a
                // controller whose hot reserve becomes active still gets its reserve node here.
                if (_reserve_controllers == null)
                {
                    var reserveControllers = new List<ControllerMainReserveViewModel>();

                    if (Controller != null && Controller.SupportHotReserve() && Controller.HotReserveActive)
                    {
                        reserveControllers.Add(new ControllerMainReserveViewModel(this, ControllerAgent, _selectionCallback, MessengerInstance));
                        _reserve_controllers = new ObservableCollection<ControllerMainReserveViewModel>(reserveControllers);
                    }
                }

                return _reserve_controllers;
            }
            private set
            {
                // Keeps the selection across replacement: if any old reserve node was checked, the
                // first node of the new collection is checked.
                var needSet = !_reserve_controllers.IsNullOrEmpty() && _reserve_controllers.Any(rc => rc.IsChecked);

                _reserve_controllers = value;

                if (needSet)
                    _reserve_controllers.FirstOrDefault().IsChecked = true;

                RaisePropertyChanged(() => ReserveControllers);
            }
        }

        /// <summary>
        /// True only when the controller node itself is unchecked and one of its reserve nodes is
        /// checked.
        /// </summary>
        public bool IsSelectedReserve()
        {
            if ((IsChecked == false) && (!ReserveControllers.IsNullOrEmpty()))
                return ReserveControllers.Any(r => r.IsChecked);

            return false;
        }

        /// <summary>
        /// Counts a reserve node as selected when it is in the list itself or when any selected
        /// item has the same BaseObject, so another view model for the same object also matches.
        /// </summary>
        public bool IsSelectedReserve(List<ComponentConfigViewModel> selectedItems)
        {
            return
                !selectedItems.Contains(this) &&
                !ReserveControllers.IsNullOrEmpty() && 
                ReserveControllers.Any(r => selectedItems.Contains(r) || selectedItems.Any(s => s.BaseObject == r.BaseObject));
        }

        public void RefreshHotReserve()
        {
            // While the settings dialog is open this does nothing. The close handler calls it
            // again afterwards.
            if (!_hotReserveTreeUpdateAllowed) return;

            var reserveControllers = new List<ControllerMainReserveViewModel>();

            //case 1
            if (!Controller.HotReserveActive && !ReserveControllers.IsNullOrEmpty())
            {
                // Hot reserve was switched off but reserve nodes still exist. The controller node
                // is unchecked and rechecked so it ends up checked even if it already was, and
                // then the reserve node is unchecked, which moves the selection to the main node.
                foreach (var c in ReserveControllers)
                {
                    IsChecked = false;
                    IsChecked = true;
                    c.IsChecked = false;
                }
            }

            //case 2
            if (Controller.SupportHotReserve() && Controller.HotReserveActive)
            {
                // A new reserve node is created on every refresh. The setter carries the checked
                // state over from the old one.
                reserveControllers.Add(new ControllerMainReserveViewModel(this, ControllerAgent, _selectionCallback, MessengerInstance));
            }
            else if (!ReserveControllers.IsNullOrEmpty())
            {
                foreach (var c in ReserveControllers)
                {
                    IsChecked = false;
                    IsChecked = true;
                    c.IsChecked = false;
                }
            }

            // An empty list becomes null, the same state the getter leaves for inactive hot
            // reserve. For example, turning hot reserve off leaves the list empty,
            // ReserveControllers becomes null and ControllerInfo drops its "#1" suffix.
            ReserveControllers = reserveControllers.IsNullOrEmpty() ? null : new ObservableCollection<ControllerMainReserveViewModel>(reserveControllers);

            // The selected content module and Name are refreshed because both depend on whether
            // reserve nodes exist.
            ViewModelLocator.Instance.State.RefreshSelectedContentModule(Agent);

            RaisePropertyChanged(() => Name);
        }

        /// <summary>
        /// Адаптер модели физического контроллера.
        /// </summary>
        public AgentController ControllerAgent { get; private set; }

        /// <summary>
        /// Имя контроллера
        /// </summary>
        public string Name
        {
            get
            {
                var controller = ControllerAgent.Physical;
                // Joins the physical controller's NameView with ControllerInfo. For example,
                // NameView "N" and info "[D] S #1" give "N [D] S #1". A null physical controller
                // gives an empty first part.
                return string.Format("{0} {1}", controller?.NameView, ControllerInfo);
            }
        }

        /// <summary>
        /// Нужно ли отображать строку дополнительной информации IpAddress
        /// </summary>
        public bool IsVisibleAdditionalInfo { get { return !string.IsNullOrWhiteSpace(AdditionalInfo); } }

        /// <summary>
        /// Строка с дополнительной информацией IpAddress 
        /// </summary>
        public string AdditionalInfo
        {
            get { return Melnoro.Model.KP.ExtensionsAgent.GetConnectionString(ControllerAgent, false, false, false); }
        }

        public string ControllerInfo
        {
            get
            {
                var controller = ControllerAgent.Physical;
                if (controller == null) return string.Empty;
                // If the agent's physical controller was replaced, the PropertyChanged
                // subscription is moved from the old instance to the new one and the field is
                // updated.
                if (controller != Controller)
                {
                    Controller.PropertyChanged -= Controller_PropertyChanged;
                    controller.PropertyChanged += Controller_PropertyChanged;
                    Controller = controller;
                }

                if (!ReserveControllers.IsNullOrEmpty())
                {
                    // When reserve nodes exist, the main controller is labelled with
                    // DefaultNumDevice, so it reads as device #1.
                    return string.Format("[{0}] {1} #{2}", controller.Object.Definition.Name, controller.SoftwareTypeName, DefaultNumDevice);
                }

                return string.Format("[{0}] {1}", controller.Object.Definition.Name, controller.SoftwareTypeName);
            }
        }

        /// <summary>
        /// Строка с полной информацией о контроллере
        /// </summary>
        public string ToolTip
        {
            get { return Melnoro.Model.KP.ExtensionsAgent.GetFullInfo(ControllerAgent, false); }
        }

        public ICommand AddDeviceCommand { get { return Service.GetInstance<CommandViewModel>().AddDeviceCommand; } }

        public ICommand DeleteCommand { get { return Service.GetInstance<CommandViewModel>().DeleteCommand; } }

        public ICommand RenameCommand { get { return ViewModelLocator.Instance.Main.RenameCommand; } }

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// Every property name is forwarded to the view. A "Name" change also refreshes the title,
        /// and any change other than "HaveProblems" notifies the service view model.
        /// </summary>
        protected void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
            if (e.PropertyName == "Name")
                RefreshControllerTitle();
            
            if (e.PropertyName != "HaveProblems")
                Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        private void OnHotStandbySettingsChange()
        {
            ControllerMP04 controllerMP04;
            // Applies only to MP-type controllers and is ignored while the settings dialog has
            // tree updates paused.
            if (!Controller.IsMPControllerType(out controllerMP04) || !_hotReserveTreeUpdateAllowed) return;

            // If hot reserve was just turned off while the reserve controller is the current
            // selection, the view switches to the controllers list before the reserve node is
            // removed.
            if (!controllerMP04.HotReserveActive && ViewModelLocator.Instance.Main.IsSelectedCurrentReserveController())
                ViewModelLocator.Instance.State.OpenControllersList();

            // The tree is rebuilt first and the title texts are refreshed afterwards.
            RefreshHotReserve();
            RefreshControllerTitle();
        }

        protected void HotReserve_PropertiesChanged(object sender, EventArgs e)
        {
            OnHotStandbySettingsChange();
        }

        protected void ControllerConfig_PropertiesChanged(object sender, EventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        protected void Software_Changed(object sender, ParameterChangedEventArgs e)
        {
            RaisePropertyChanged(() => Name);
        }

        #endregion Implementation of INotifyPropertyChanged

        void ControllerAgent_ConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshControllerTitle();
        }

        private void RefreshControllerTitle()
        {
            RaisePropertyChanged(() => IsVisibleAdditionalInfo);
            RaisePropertyChanged(() => AdditionalInfo);
            RaisePropertyChanged(() => ToolTip);

            // The detail panel title is refreshed as well, because it shows the same controller
            // information.
            ViewModelLocator.Instance.MainDetail.RefreshTitle();
        }

        private void OnOpenHotStandbySettings(OpenHotStandbySettingsMessage obj)
        {
            // Hot reserve change events are dropped from now until the dialog closes.
            _hotReserveTreeUpdateAllowed = false;
        }

        private void OnCloseHotStandbySettings(ClosedHotStandbySettingsMessage obj)
        {
            _hotReserveTreeUpdateAllowed = true;
            // Changes dropped while the dialog was open are applied here in a single pass.
            OnHotStandbySettingsChange();
        }

        private IServiceLocator Service
        {
            // Resolved from ServiceLocator.Current on every access rather than cached.
            get { return ServiceLocator.Current; }
        }

        #region fields

        /// <summary>
        /// The physical controller currently bound. ControllerInfo replaces it when the agent's
        /// Physical changes.
        /// </summary>
        private Melnoro.Model.KP.Controller Controller;
        private readonly EventHandler _selectionCallback;
        /// <summary>
        /// False only between the open and close hot standby settings messages.
        /// </summary>
        private bool _hotReserveTreeUpdateAllowed;

        /// <summary>
        /// The number appended to the main controller's title while reserve nodes exist.
        /// </summary>
        private const int DefaultNumDevice = 1;

        #endregion
    }
}
