/*
 * Edits a controller's DLMS channel settings: the main and reserve serial interfaces for meter
 * routing, the direct-channel polling mode, the device address, the passwords and the per-meter
 * route table. The controller's RS interfaces hold the state; this view model reads their main,
 * reserve and meter-list flags into its own fields and writes changes back through them. The main,
 * reserve and polling setters call each other through RefreshInterfaces,
 * RefreshDirectChannelPollingMode and the auto and direct helpers, and each setter's early return
 * on an unchanged value ends that chain. After a read-completed message or a reload of the
 * controller's interfaces, both lists and all three selections are rebuilt from the interfaces.
 * After any change to routing, the Routes table is rebuilt.
 */
using Dialogs;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.CElements;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Melnoro.Model.Models;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    /// <summary>
    /// Page view model that edits DLMS settings for one controller; its selections are stored in
    /// the controller's interface objects.
    /// </summary>
    public class CommunicationChannelDLMSConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Controller that supplies the interfaces, the DLMS properties and the channel centers;
        /// most members also tolerate it being null.
        /// </summary>
        private readonly Controller _kp;

        /// <summary>
        /// Backing fields for the three selections; KP_Interface.KP_Null stands for no interface
        /// chosen.
        /// </summary>
        private DirectChannelPollingMode _directChannelPolling;

        private KP_Interface _mainInterface;

        private KP_Interface _reserveInterface;

        public CommunicationChannelDLMSConfigViewModel(Controller kp) : base()
        {
            Title = Strings.Properties.Resources.DLMS;

            _kp = kp;
            // Reloads the interface lists when the controller reports that its interface set was
            // loaded again.
            _kp.ChangedInterfacesLoaded += KP_ChangedInterfacesLoaded;

            Routes = new ObservableCollection<MeterRouteViewModel>();
            AvailableInterfacesFoMetersRouting = new ObservableCollection<EnumElementViewModel>();
            DirectChannelPollingModes = new ObservableCollection<EnumElementViewModel>();

            // The address handler is attached only if the controller already exposes the DLMS
            // device address when this page is built.
            if (DLMSAddress != null)
            {
                DLMSAddress.Changed += DLMSAddress_Changed;
            }

            // After a configuration read, the interfaces and routes are rebuilt in the same order
            // as at construction.
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
            // InitInterfaces runs before RefreshRoutes so that the route rows use the main and
            // reserve values it has just set.
            InitInterfaces();

            RefreshRoutes();
        }

        void OnConfigReaded(ReadCompletedMessage obj)
        {
            InitInterfaces();
            RefreshRoutes();
        }

        /// <summary>
        /// Integer form of the polling mode for binding; it matches the integer keys given to the
        /// entries of DirectChannelPollingModes.
        /// </summary>
        public int DirectChannelPollingKey
        {
            get { return (int)DirectChannelPolling; }
            set { DirectChannelPolling = (DirectChannelPollingMode)value; }
        }
        public DirectChannelPollingMode DirectChannelPolling
        {
            get { return _directChannelPolling; }
            set
            {
                // Returning early on an unchanged value also ends the chain in which applying a
                // mode sets the interfaces again.
                if (_directChannelPolling == value) return;

                _directChannelPolling = value;
                // The mode is applied to the interfaces before change notification, so bound
                // controls read values that are already updated.
                RefreshDirectChannelPollingMode(_directChannelPolling);
                RaisePropertyChanged(() => DirectChannelPolling);
                RaisePropertyChanged(() => DirectChannelPollingKey);
            }
        }


        /// <summary>
        /// Integer form of MainInterface, matching the keys of AvailableInterfacesFoMetersRouting.
        /// </summary>
        public int MainInterfaceKey
        {
            get { return (int)MainInterface; }
            set { MainInterface = (KP_Interface)value; }
        }
        public KP_Interface MainInterface
        {
            get { return _mainInterface; }
            set
            {
                // Stops the re-entry that occurs when RefreshInterfaces assigns MainInterface
                // again.
                if (_mainInterface == value) return;

                var meterRouteInter = _kp?.InterfaceByIndex(value);
                // A value the controller does not have is stored as KP_Null, and the routes and
                // interfaces are left unchanged.
                if (meterRouteInter == null)
                {
                    _mainInterface = KP_Interface.KP_Null;
                    RaisePropertyChanged(() => MainInterface);
                    RaisePropertyChanged(() => MainInterfaceKey);
                    return;
                }

                _mainInterface = value;
                (meterRouteInter as InterfaceRS)?.SetAsMainInMetersRoute();

                // The same interface cannot be both main and reserve; taking it as main clears the
                // reserve selection.
                if (_mainInterface == _reserveInterface)
                {
                    _reserveInterface = KP_Interface.KP_Null;
                }

                // Reads the flags back from all interfaces. This step is skipped only when a
                // reserve is set and main is KP_Null.
                if (_reserveInterface == KP_Interface.KP_Null || _mainInterface != KP_Interface.KP_Null && _reserveInterface != KP_Interface.KP_Null)
                {
                    RefreshInterfaces();
                }

                RaisePropertyChanged(() => MainInterface);
                RaisePropertyChanged(() => MainInterfaceKey);

                // Reserve is announced as well, because the steps above may have cleared it or
                // reloaded it.
                RaisePropertyChanged(() => ReserveInterface);
                RaisePropertyChanged(() => ReserveInterfaceKey);

                RefreshRoutes();
            }
        }

        public int ReserveInterfaceKey
        {
            get { return (int)ReserveInterface; }
            set { ReserveInterface = (KP_Interface)value; }
        }
        /// <summary>
        /// Mirrors MainInterface: it sets the reserve-route flag, removes the same interface from
        /// main, and reads the flags back.
        /// </summary>
        public KP_Interface ReserveInterface
        {
            get { return _reserveInterface; }
            set
            {
                if (_reserveInterface == value) return;

                var meterRouteInter = _kp?.InterfaceByIndex(value);
                if (meterRouteInter == null)
                {
                    _reserveInterface = KP_Interface.KP_Null;
                    RaisePropertyChanged(() => ReserveInterface);
                    RaisePropertyChanged(() => ReserveInterfaceKey);
                    return;
                }

                _reserveInterface = value;
                (meterRouteInter as InterfaceRS)?.SetAsReserveInMetersRoute();

                if (_reserveInterface == _mainInterface)
                {
                    _mainInterface = KP_Interface.KP_Null;
                }

                // Skipped only when main is set and reserve is KP_Null; otherwise
                // RefreshInterfaces reloads both selections.
                if (_mainInterface == KP_Interface.KP_Null || _mainInterface != KP_Interface.KP_Null && _reserveInterface != KP_Interface.KP_Null)
                {
                    RefreshInterfaces();
                }

                RaisePropertyChanged(() => ReserveInterface);
                RaisePropertyChanged(() => ReserveInterfaceKey);

                RaisePropertyChanged(() => MainInterface);
                RaisePropertyChanged(() => MainInterfaceKey);

                RefreshRoutes();
            }
        }

        /// <summary>
        /// Entries for each interface the controller has, keyed by the integer of its
        /// SelectInterface.
        /// </summary>
        public ObservableCollection<EnumElementViewModel> AvailableInterfacesFoMetersRouting { get; }

        /// <summary>
        /// The Auto entry with key 0, then the same interface entries as the routing list.
        /// </summary>
        public ObservableCollection<EnumElementViewModel> DirectChannelPollingModes { get; }

        /// <summary>
        /// One row per meter ID found on any interface, with its main and reserve channel.
        /// </summary>
        public ObservableCollection<MeterRouteViewModel> Routes { get; }

        /// <summary>
        /// DLMS properties read through on each access; each is null if the controller or its DLMS
        /// block is absent.
        /// </summary>
        public IPropertyBase DLMSAddress => _kp?.DLMS?.Properties?.DeviceAddress;

        public IPropertyBase UserPassword => _kp?.DLMS?.Properties?.UserPassword;

        public IPropertyBase AdminPassword => _kp?.DLMS?.Properties?.AdminPassword;

        public IPropertyBase RoutingPolicy => _kp?.DLMS?.Properties?.RoutingPolicy;

        private ICommand _userPasswordChangeCommand;
        public ICommand UserPasswordChangeCommand
        {
            get
            {
                // The command is created on first access and then reused. The second delegate is
                // its enabling check, tied to access rights.
                return _userPasswordChangeCommand ?? (_userPasswordChangeCommand = new MelnoroCommand(
                    () =>
                    {
                        ChangePassword(UserPassword, Strings.Properties.Resources.UserPassword);
                    },
                    () => CanChangePassword(UserPassword)));
            }
        }

        private ICommand _adminPasswordChangeCommand;
        public ICommand AdminPasswordChangeCommand
        {
            get
            {
                return _adminPasswordChangeCommand ?? (_adminPasswordChangeCommand = new MelnoroCommand(
                    () =>
                    {
                        ChangePassword(AdminPassword, Strings.Properties.Resources.AdministratorPassword);
                    },
                    () => CanChangePassword(AdminPassword)));
            }
        }

        private ICommand _selectMainChannelListOfDevicesCommand;
        public ICommand SelectMainChannelListOfDevicesCommand
        {
            get
            {
                return _selectMainChannelListOfDevicesCommand ?? (_selectMainChannelListOfDevicesCommand = new MelnoroCommand(
                    SelectMainChannelListOfDevices));
            }
        }

        private ICommand _selectReserveChannelListOfDevicesCommand;
        public ICommand SelectReserveChannelListOfDevicesCommand
        {
            get
            {
                return _selectReserveChannelListOfDevicesCommand ?? (_selectReserveChannelListOfDevicesCommand = new MelnoroCommand(
                    SelectReserveChannelListOfDevices));
            }
        }

        #region override
        /// <summary>
        /// Fixed page identity; the page claims support for every tag and ignores navigation
        /// requests.
        /// </summary>
        internal override PageID ID => PageID.CommunicationChannelDLMSConfig;

        public override TagID Function => TagID.None;
        public override bool FunctionSupported(TagID tagID = default(TagID))
        {
            return true;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = default(PropertyType?))
        {
        }
        #endregion

        private bool PropertyExist(IPropertyBase property)
        {
            return property != null;
        }

        private bool CanChangePassword(IPropertyBase password)
        {
            // A missing property disables the command; otherwise the access-level service decides
            // whether the current user may change DLMS passwords.
            return PropertyExist(password) ? Service.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.DLMSChannelPasswordChange) : false;
        }

        private void ChangePassword(IPropertyBase password, string title)
        {
            // Opens a modal property editor titled for the chosen password, with only an OK
            // button.
            var vm = new ChangePropertyViewModel(password);
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm,
                 title, System.Windows.MessageBoxButton.OK);
        }

        private void DLMSAddress_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            int address;
            // A new address that is not numeric, or a missing controller, leaves the channels
            // unchanged.
            if (!int.TryParse(e.NewValue.ToString(), out address) || _kp == null)
            {
                return;
            }

            // Copies the address into the ASDU of every center channel of DLMS type, so those
            // channels stay in step with the device address.
            foreach (var c in _kp.Channels.Centers)
            {
                if (c.TypeChannel == ProtocolChannelCommon.DLMS)
                {
                    c.ASDU = address;
                }
            }
        }

        /// <summary>
        /// Builds the sorted union of meter IDs routed through the given interfaces. IDs from the
        /// first existing interface are marked as top. For example, main routes [3,1] and reserve
        /// routes [1,5] give 1 and 3 as top and 5 as not top.
        /// </summary>
        private List<ElementFromSelectList> GetListOfMetersByInterface(params KP_Interface[] idInterfaces)
        {
            var meters = new List<ElementFromSelectList>();

            // Empty or null input gives an empty list, and so do interfaces the controller lacks.
            if (idInterfaces.IsNullOrEmpty()) return meters;

            var listInterface = idInterfaces.Select(id => _kp.InterfaceByIndex(id)).Where(x => x != null);
            if (listInterface.IsNullOrEmpty()) return meters;

            var firstInterface = listInterface.FirstOrDefault();
            foreach (var intridge in listInterface)
            {
                var rsinter = intridge as InterfaceRS;
                // Interfaces that are not RS have no meter route and add nothing.
                if (rsinter == null) continue;

                var isTop = intridge == firstInterface;

                var idMeters = rsinter.GetMetersIDsInRoute();
                if (idMeters.IsNullOrEmpty()) continue;

                foreach (var ifaceID in idMeters)
                {
                    // A meter on several interfaces appears once, keeping the top flag from the
                    // first interface that listed it.
                    if (meters.Any(item => item.ID == ifaceID)) continue;

                    var textMeter = $"[{ifaceID}]";
                    var newItem = new ElementFromSelectList(ifaceID, textMeter, isTop);
                    meters.Add(newItem);
                }
            }

            return meters.OrderBy(i => i.ID).ToList();
        }

        /// <summary>
        /// Writes the IDs ticked in the selection dialog to the meter route of the given interface;
        /// a missing interface or dialog does nothing.
        /// </summary>
        private void UpdateMetersIdInRoute(SelectElementsViewModel selectionVM, KP_Interface @interface)
        {
            var firstInter = _kp?.InterfaceByIndex(@interface) as InterfaceRS;

            if (firstInter == null || selectionVM == null) return;

            // A set removes duplicate IDs; if the selection data is empty, an empty array is
            // passed.
            var selectedMeters = new HashSet<int>();
            if (!selectionVM.SelectionData.IsNullOrEmpty())
            {
                foreach (var item in selectionVM.SelectionData)
                {
                    if (item.Selected)
                        selectedMeters.Add(item.ID);
                }
            }

            firstInter.AddMetersIDsInRoute(selectedMeters.ToArray());
        }

        private void SelectMainChannelListOfDevices()
        {
            // The dialog lists meters from both channels, with main-channel meters marked as top,
            // so meters can be moved between the channels.
            var vm = new SelectElementsViewModel(GetListOfMetersByInterface(MainInterface, ReserveInterface), TypeWindowSelectElements.WithChangeItems);
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm,
                Strings.Properties.Resources.SelectingDevicesForMainChannel, System.Windows.MessageBoxButton.OKCancel);

            // Cancel or close leaves the routes untouched.
            if (result != System.Windows.MessageBoxResult.OK) return;

            UpdateMetersIdInRoute(vm, MainInterface);
            RefreshRoutes();
        }

        private void SelectReserveChannelListOfDevices()
        {
            // Same flow as for the main channel, with the reserve meters listed first as top.
            var vm = new SelectElementsViewModel(GetListOfMetersByInterface(ReserveInterface, MainInterface), TypeWindowSelectElements.WithChangeItems);
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm,
                Strings.Properties.Resources.SelectingDevicesForReserveChannel, System.Windows.MessageBoxButton.OKCancel);

            if (result != System.Windows.MessageBoxResult.OK) return;

            UpdateMetersIdInRoute(vm, ReserveInterface);
            RefreshRoutes();
        }

        /// <summary>
        /// Rebuilds the table from scratch: the main interface fills MainChannel, then the reserve
        /// interface fills ReserveChannel on the same rows.
        /// </summary>
        private void RefreshRoutes()
        {
            Routes.Clear();
            RefreshRoutes(MainInterface);
            RefreshRoutes(ReserveInterface);

            RaisePropertyChanged(() => Routes);
        }

        /// <summary>
        /// Makes sure a row exists for every meter on any interface. It then records this interface
        /// as the main or reserve channel of each meter in its own route list.
        /// </summary>
        private void RefreshRoutes(KP_Interface @interface)
        {
            var meterRouteInter = _kp?.InterfaceByIndex(@interface);
            if (meterRouteInter == null) return;

            // The role is taken from the current selections, not from the interface's own flags.
            var isMain = @interface == MainInterface;
            var isReserve = @interface == ReserveInterface;

            IEnumerable<int> idMeters = (meterRouteInter as InterfaceRS)?.GetMetersIDsInRoute()
                ?? new List<int>();

            var allMetertIDs = GetListOfMetersByInterface(DirectChannelPollingModeExtension.GetAllInterfaces());
            foreach (var otherMetersID in allMetertIDs)
            {
                var idElement = otherMetersID.ID;
                var route = Routes.FirstOrDefault(r => r.Id == idElement);
                if (route == null)
                {
                    // New rows start with no channels; the other pass may fill the remaining
                    // channel.
                    route = new MeterRouteViewModel(idElement, KP_Interface.KP_Null, KP_Interface.KP_Null);
                    Routes.Add(route);
                }

                if (isMain && idMeters.Contains(idElement))
                {
                    route.MainChannel = meterRouteInter.SelectInterface;
                }
                else if (isReserve && idMeters.Contains(idElement))
                {
                    route.ReserveChannel = meterRouteInter.SelectInterface;
                }
            }
        }

        private void KP_ChangedInterfacesLoaded(object sender, PropertyBaseChangedEventArg e)
        {
            InitInterfaces();
        }

        /// <summary>
        /// Rebuilds both selection lists and reloads main, reserve and the polling mode from the
        /// flags stored on the interfaces.
        /// </summary>
        private void InitInterfaces()
        {
            var directMode = DirectChannelPollingMode.Auto;
            var anyData = false;

            var main = KP_Interface.KP_Null;
            var reserve = KP_Interface.KP_Null;

            // If clearing is refused with NotSupportedException, nothing is rebuilt and the
            // current selections stay.
            try
            {
                AvailableInterfacesFoMetersRouting.Clear();
                DirectChannelPollingModes.Clear();
            }
            catch (NotSupportedException)
            {
                return;
            }

            var auto = new EnumElementViewModel(Strings.Properties.Resources.Auto, Strings.Properties.Resources.Auto, 0);
            DirectChannelPollingModes.Add(auto);

            LoadDirectChannelPollingModesFor(ref directMode, ref anyData, ref main, ref reserve, DirectChannelPollingModeExtension.GetAllInterfaces());

            // Main is assigned before reserve, and the polling mode is assigned last. The mode
            // setter may then reassign the interfaces if the mode differs from the current one.
            MainInterface = main;
            ReserveInterface = reserve;
            // Routes on non-main interfaces, or more than one main, mean the mode cannot be a
            // single direct interface, so Auto is used.
            DirectChannelPolling = anyData ? DirectChannelPollingMode.Auto : directMode;

            RaisePropertyChanged(() => DirectChannelPollingModes);
            RaisePropertyChanged(() => AvailableInterfacesFoMetersRouting);
        }

        /// <summary>
        /// For each interface the controller has: add it to both lists, then gather its
        /// polling-mode and main/reserve flags into the ref accumulators.
        /// </summary>
        private void LoadDirectChannelPollingModesFor(ref DirectChannelPollingMode directChannelMode, ref bool hasAnyData,
            ref KP_Interface mainInterface, ref KP_Interface reserveInterface, params KP_Interface[] allInterfaces)
        {
            foreach (var inter in allInterfaces)
            {
                var kpInterface = _kp?.InterfaceByIndex(inter);
                if (kpInterface == null) continue;

                var interface1 = new EnumElementViewModel(kpInterface.Name, kpInterface.NameView, (int)kpInterface.SelectInterface);
                AvailableInterfacesFoMetersRouting.Add(interface1);
                DirectChannelPollingModes.Add(interface1);

                RefreshDirectChannelPollingMode(kpInterface, ref directChannelMode, ref hasAnyData);
                RefreshMainAndReserveInterface(kpInterface, ref mainInterface, ref reserveInterface);
            }
        }

        /// <summary>
        /// Same gathering as LoadDirectChannelPollingModesFor, but the lists are left alone; the
        /// polling mode is gathered only when asked.
        /// </summary>
        private void RefreshInterfacesFor(ref DirectChannelPollingMode directChannelMode, ref bool hasAnyData,
            ref KP_Interface mainInterface, ref KP_Interface reserveInterface, bool needRefreshDirectMode, params KP_Interface[] allInterfaces)
        {
            foreach (var inter in allInterfaces)
            {
                var kpInterface = _kp?.InterfaceByIndex(inter);
                if (kpInterface == null) continue;

                if (needRefreshDirectMode)
                {
                    RefreshDirectChannelPollingMode(kpInterface, ref directChannelMode, ref hasAnyData);
                }

                RefreshMainAndReserveInterface(kpInterface, ref mainInterface, ref reserveInterface);
            }
        }

        /// <summary>
        /// Recomputes main and reserve from the interface flags, with KP_Null where no interface is
        /// flagged. Passing false keeps the polling mode, which the direct-interface path needs to
        /// avoid setting the mode again.
        /// </summary>
        private void RefreshInterfaces(bool needRefreshDirectMode = true)
        {
            var main = KP_Interface.KP_Null;
            var reserve = KP_Interface.KP_Null;
            var directMode = DirectChannelPollingMode.Auto;
            var anyData = false;

            RefreshInterfacesFor(ref directMode, ref anyData, ref main, ref reserve, needRefreshDirectMode, DirectChannelPollingModeExtension.GetAllInterfaces());

            MainInterface = main;
            ReserveInterface = reserve;

            if (needRefreshDirectMode)
            {
                DirectChannelPolling = anyData ? DirectChannelPollingMode.Auto : directMode;
            }
        }

        /// <summary>
        /// Applies a polling mode: Auto fills empty main and reserve slots, and a serial port
        /// becomes the only routed interface. Any other value does nothing.
        /// </summary>
        private void RefreshDirectChannelPollingMode(DirectChannelPollingMode mode)
        {
            switch (mode)
            {
                case DirectChannelPollingMode.Auto:
                    {
                        SetAsDirectAutoMode();
                        return;
                    }
                case DirectChannelPollingMode.RS232_1:
                case DirectChannelPollingMode.RS232_2:

                case DirectChannelPollingMode.RS485_1:
                case DirectChannelPollingMode.RS485_2:
                case DirectChannelPollingMode.RS485_3:
                case DirectChannelPollingMode.RS485_4:
                case DirectChannelPollingMode.RS485_5:
                case DirectChannelPollingMode.RS485_6:
                case DirectChannelPollingMode.RS485_7:
                case DirectChannelPollingMode.RS485_8:
                case DirectChannelPollingMode.RS485_9:
                case DirectChannelPollingMode.RS485_10:
                    {
                        // The serial cases rely on the mode value and the interface value being
                        // the same number.
                        SetAsDirectInterface((KP_Interface)mode);
                        return;
                    }
            }
        }

        /// <summary>
        /// The first existing interface fills main if it is empty. The next existing interface that
        /// differs from main fills reserve if it is empty. Slots already set are kept.
        /// </summary>
        private void SetAsDirectAutoModeFor(ref bool hasMainInterface, ref bool hasReserveInterface, params KP_Interface[] allInterfaces)
        {
            foreach (var inter in allInterfaces)
            {
                var kpInterface = _kp?.InterfaceByIndex(inter);
                if (kpInterface == null) continue;

                if (!hasMainInterface)
                {
                    // These assignments go through the setters, so the route flags on the
                    // interfaces change too.
                    MainInterface = inter;
                    hasMainInterface = true;
                }
                else if (!hasReserveInterface && inter != MainInterface)
                {
                    ReserveInterface = inter;
                    hasReserveInterface = true;
                }
            }
        }

        private void SetAsDirectAutoMode()
        {
            var hasMainInterface = MainInterface != KP_Interface.KP_Null;
            var hasReserveInterface = ReserveInterface != KP_Interface.KP_Null;
            SetAsDirectAutoModeFor(ref hasMainInterface, ref hasReserveInterface, DirectChannelPollingModeExtension.GetAllInterfaces());
        }

        /// <summary>
        /// Marks the chosen RS interface as main and clears the meter route of every other RS
        /// interface.
        /// </summary>
        private void SetAsDirectInterfaceFor(KP_Interface @interface, params KP_Interface[] allInterfaces)
        {
            foreach (var inter in allInterfaces)
            {
                var kpInterface = _kp?.InterfaceByIndex(inter) as InterfaceRS;
                if (kpInterface == null) continue;

                if (inter == @interface)
                {
                    kpInterface.SetAsMainInMetersRoute();
                }
                else
                {
                    kpInterface.ClearMetersRoute();
                }
            }
        }

        private void SetAsDirectInterface(KP_Interface @interface)
        {
            SetAsDirectInterfaceFor(@interface, DirectChannelPollingModeExtension.GetAllInterfaces());
            // The flags are read back without touching the polling mode, which the caller is
            // already setting.
            RefreshInterfaces(false);
        }

        /// <summary>
        /// Example: the first main-flagged interface sets the mode to its port while hasAnyData
        /// stays false. A second one finds the mode no longer Auto and sets hasAnyData. A non-main
        /// interface with a non-blank meter list also forces Auto.
        /// </summary>
        private void RefreshDirectChannelPollingMode(InterfaceKP kpInterface, ref DirectChannelPollingMode directChannelMode, ref bool hasAnyData)
        {
            var rsinterface = kpInterface as InterfaceRS;
            if (rsinterface == null) return;

            if (rsinterface.IsMainInMetersRoute)
            {
                if (directChannelMode != DirectChannelPollingMode.Auto)
                    hasAnyData = true;

                directChannelMode = (DirectChannelPollingMode)rsinterface.SelectInterface;
            }
            else if (!string.IsNullOrWhiteSpace(rsinterface.ListMeteringDevicesInRoute))
            {
                hasAnyData = true;
                directChannelMode = DirectChannelPollingMode.Auto;
            }
        }

        /// <summary>
        /// The last interface flagged as main or reserve wins. The main flag is checked first, so
        /// an interface flagged both counts only as main.
        /// </summary>
        private void RefreshMainAndReserveInterface(InterfaceKP kpInterface, ref KP_Interface main, ref KP_Interface reserve)
        {
            var rsinterface = kpInterface as InterfaceRS;
            if (rsinterface == null) return;

            if (rsinterface.IsMainInMetersRoute)
            {
                main = rsinterface.SelectInterface;
            }
            else if (rsinterface.IsReserveInMetersRoute)
            {
                reserve = rsinterface.SelectInterface;
            }
        }
    }
}
