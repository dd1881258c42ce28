/*
 * Backs a dialog for viewing and editing a controller's network setup for one kit: LAN interfaces,
 * main and additional IP addresses with masks, DHCP, per-interface and default gateways, routes,
 * Ethernet ring mode, protocol type, host addresses and connection tests. Init builds the per-LAN
 * view models and gateway lists from the controller's configuration and subscribes to controller,
 * parameter and messenger events. Those events, and read or write commands, either raise property
 * changes or rebuild everything through RefreshView, which runs Cleanup and then Init again. Most
 * properties read or write the controller's configuration properties directly instead of keeping
 * their own copies. The LAN view models, gateway entries and routes view model are cleaned up in
 * Dispose, and Cleanup calls Dispose.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using CommonServiceLocator;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.Interfaces.Network;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.DialogViewModels.CheckConnection;
using Melnoro.ViewModel.DialogViewModels.Ring;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.Communication;
using Melnoro.ViewModel.Utils;
using Melnoro.UDPclient;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Melnoro.Function.KP;
using Dialogs;
using Melnoro.Model.KP;
using Melnoro.IKPBasis.Common;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.Models;

namespace Melnoro.ViewModel.DialogViewModels.NetworkSettings
{
    /// <summary>
    /// Combines the auto-close dialog base with IDisposable so that the caller's Cleanup also
    /// releases event subscriptions and the child view models built by Init.
    /// </summary>
    public class NetworkSettingsViewModel : AutoCloseOperationViewModel, IDisposable
    {
        #region IDisposable

        /// <summary>
        /// Unsubscribes first, then cleans up child view models; the IsValueCreated checks keep
        /// Dispose from running the lazy factories just to clean them up.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
            if (_lanInterfaces.IsValueCreated)
            {
                foreach (var i in LanInterfaces)
                {
                    i.Cleanup();
                }
            }
            if (_defaultGateways.IsValueCreated)
            {
                foreach (var i in DefaultGateways)
                {
                    i.Cleanup();
                }
            }
            // _routes is assigned in Init through the Routes setter, and both constructors run
            // Init, so it is set by the time Dispose runs.
            _routes.Cleanup();
        }

        /// <summary>
        /// RefreshView relies on this pairing: base cleanup plus Dispose tears down subscriptions
        /// and children, and Init then rebuilds them and subscribes again.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            Dispose();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Use this constructor when the caller already knows which kit (first or second device)
        /// the dialog is for; the other constructor picks the kit from the agent.
        /// </summary>
        public NetworkSettingsViewModel(Controller kp, KitNumber kit)
        {
            _kp = kp;
            _agent = _kp.Agent;
            var agentIec = _agent as AgentControllerIEC;
            if (agentIec != null)
            {
                _agentIEC = agentIec;
            }
            _kit = kit;
            // A null agent only blanks the kit name in the title; for example, with resource text
            // "Connection setup" and name "X", TitleTemplate yields "Connection setup (X)".
            var nameKitString = _agent != null ? _agent.GetNameString(kit.IsSecond(), true, true) : string.Empty;
            Title = string.Format(TitleTemplate, Melnoro.Strings.Properties.Resources.ConnectionSetup, nameKitString);
            // Resolves the help file under the 32-bit Program Files folder plus two setting
            // values; CanOpenHelp checks that exact path.
            _help_full_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Melnoro.ViewModel.Properties.Settings.Default.DocMelnoroPath, Melnoro.ViewModel.Properties.Settings.Default.HelpFileName);
            ProtocolTypes = new ObservableCollection<Tuple<string, uint>>();
            IPAddressMasks = new ObservableCollection<FullIPMaskInfo>();
            // Init needs the two collections above, because it fills IPAddressMasks and
            // RefreshProtocolTypes fills ProtocolTypes.
            Init();
        }

        public NetworkSettingsViewModel(Controller kp)
        {
            _kp = kp;
            _agent = _kp.Agent;
            var agentIec = _agent as AgentControllerIEC;
            if (agentIec != null)
            {
                _agentIEC = agentIec;
            }
            // Differs from the other constructor only here: the kit comes from
            // ControllerUtilsViewModels.SelectedKit for the agent rather than from the caller.
            _kit = ControllerUtilsViewModels.SelectedKit(_agent);
            var nameKitString = _agent != null ? _agent.GetNameString(_kit.IsSecond(), true, true) : string.Empty;
            Title = string.Format(TitleTemplate, Melnoro.Strings.Properties.Resources.ConnectionSetup, nameKitString);
            _help_full_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Melnoro.ViewModel.Properties.Settings.Default.DocMelnoroPath, Melnoro.ViewModel.Properties.Settings.Default.HelpFileName);
            ProtocolTypes = new ObservableCollection<Tuple<string, uint>>();
            IPAddressMasks = new ObservableCollection<FullIPMaskInfo>();
            Init();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Lazy only wraps a collection that Init has already built, so reading Value returns that
        /// collection; Init replaces the whole Lazy on each rebuild.
        /// </summary>
        private Lazy<ObservableCollection<LanCommunicationKpConfigViewModel>> _lanInterfaces;
        /// <summary>
        /// Format for Title: {0} is the localized dialog caption and {1} is the agent's kit name.
        /// </summary>
        private const string TitleTemplate = "{0} ({1})";
        /// <summary>
        /// Address and prefix in CIDR form; GetIpSettingsByLan and GetAdditionalIpSettingsByLan
        /// place the entry for the matching LAN at the head of each list.
        /// </summary>
        private const string DefaultIpLan1 = "10.0.0.10/16";
        private const string DefaultIpLan2 = "10.1.0.10/16";
        private const string DefaultIpLan3 = "10.2.0.10/16";
        /// <summary>
        /// Protocol value compared against TypeProtocol; RefreshProtocolTypes drops it on a
        /// connected QNX device, and IsIEC101Connection tests for it.
        /// </summary>
        private const uint TypeProtocolIec101 = 0;

        private readonly Controller _kp;
        private readonly AgentController _agent;
        /// <summary>
        /// Set only when the agent is an AgentControllerIEC; otherwise it stays null and
        /// SerialPortNumber returns null.
        /// </summary>
        private readonly AgentControllerIEC _agentIEC;
        private readonly KitNumber _kit;
        private readonly string _help_full_name;

        /// <summary>
        /// Default gateway entries that Init has bound to LAN interfaces by index; DefaultGateway
        /// and SecondDefaultGateway read elements 0 and 1.
        /// </summary>
        private Lazy<ObservableCollection<ControllerGatewayEntryViewModel>> _defaultGateways;
        private Melnoro.ViewModel.PageViewModels.Communication.ControllerRoutesConfigViewModel _routes;

        /// <summary>
        /// True only while ReadNetworkSettings runs; LanCommunication_OnDhcpActivityChanged checks
        /// it so DHCP changes caused by reading do not trigger RefreshDHCPName.
        /// </summary>
        private bool _onReadSettings;

        #endregion

        public string Title { get; set; }

        public bool IsKPROnLinux
        {
            get
            {
                // True only for a KPR controller on Linux; Init fills ETHOperatingModes only in
                // this case.
                return DeviceOnLinux && _kp.IsKPRControllerType();
            }
        }

        public bool DeviceOnLinux
        {
            get
            {
                return _kp.OnLinux();
            }
        }

        public bool DeviceOnQNX
        {
            get
            {
                // Defined as the opposite of DeviceOnLinux, so any OS other than Linux counts as
                // QNX here.
                return !DeviceOnLinux;
            }
        }

        private ICommand _openHelpCommand;
        public ICommand OpenHelpCommand
        {
            get
            {
                return _openHelpCommand ?? (_openHelpCommand = new MelnoroCommand(OpenHelp, CanOpenHelp));
            }
        }

        /// <summary>
        /// Disables the help command when the computed help path does not exist on disk.
        /// </summary>
        private bool CanOpenHelp()
        {
            return File.Exists(_help_full_name);
        }

        private void OpenHelp()
        {
            // ShowHelp opens the help file with Topic navigation and an empty keyword, so no
            // specific topic is requested.
            string keyword = string.Empty;
            System.Windows.Forms.Help.ShowHelp(null, _help_full_name, System.Windows.Forms.HelpNavigator.Topic, keyword);
        }

        private ICommand _closeWindowCommand;
        public ICommand CloseWindowCommand
        {
            get
            {
                return _closeWindowCommand ?? (_closeWindowCommand = new MelnoroCommand(CloseWindow));
            }
        }

        void CloseWindow()
        {
            // Setting NeedClose is how this dialog closes itself; the auto-close property it
            // belongs to comes from the base class.
            NeedClose = true;
        }

        #region Информация о соединении

        private ICommand _checkConnectionCommand;
        public ICommand CheckConnectionCommand
        {
            get
            {
                return _checkConnectionCommand ?? (_checkConnectionCommand = new MelnoroCommand(CheckConnectionAction));
            }
        }

        private ICommand _openExtendedConnectionSettingsCommand;
        public ICommand OpenExtendedConnectionSettingsCommand
        {
            get
            {
                return _openExtendedConnectionSettingsCommand ?? (_openExtendedConnectionSettingsCommand = new MelnoroCommand(OpenExtendedConnectionSettings));
            }
        }

        /// <summary>
        /// Protocol types are rebuilt only after a successful check, since the filter in
        /// RefreshProtocolTypes depends on ConnectionExists; the DHCP refresh always runs but
        /// returns early when no connection exists.
        /// </summary>
        private void CheckConnectionAction()
        {
            if (ControllerUtilsViewModels.CheckConnectionFor(_agent, _kit))
            {
                RefreshProtocolTypes();
            }
            RefreshDHCPIPAddress();
        }

        private void OpenExtendedConnectionSettings()
        {
            // The extended settings dialog gets the same controller and kit; it is shown without
            // buttons and closes through its own auto-close property.
            var connectionSettingsViewModel = new ExtendedConnectionSettingsViewModel(_kp, _kit);
            Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, connectionSettingsViewModel, Strings.Properties.Resources.ConnectionSettings, new Config { AutoClosePropertyName = connectionSettingsViewModel.AutoClosePropertyName });
            // ShowWindowWithoutButtons returns once the window closes, so the child view model is
            // cleaned up right away.
            connectionSettingsViewModel.Cleanup();
            connectionSettingsViewModel = null;
        }

        public bool ConnectionExists
        {
            get
            {
                // Only Available counts as a connection; every other ConnectionAvailability value,
                // including Off when no TMPData exists, disables read and write.
                return this.ConnectionStatus == ConnectionAvailability.Available;
            }
        }

        public ConnectionAvailability ConnectionStatus
        {
            get
            {
                // With no controller or no TMPData the status is Off rather than an exception, so
                // the dialog still opens for offline controllers.
                if (_kp?.TMPData != null)
                {
                    return _kp.TMPData.ConnectionAvailabilityFor(_kit);
                }
                return ConnectionAvailability.Off;
            }
        }

        public string ConnectionStatusName
        {
            get
            {
                return ConnectionStatus.ToName();
            }
        }

        public DateTime DateTimeConnectionStatus
        {
            get
            {
                if (_kp?.TMPData != null)
                {
                    return _kp.TMPData.ConnectionAvailabilityDateTimeFor(_kit);
                }
                // DateTime.MinValue serves as a "no timestamp" marker;
                // IsTimeDataConnectionStatusExist tests for it.
                return DateTime.MinValue;
            }
        }

        public bool IsTimeDataConnectionStatusExist
        {
            get
            {
                return DateTimeConnectionStatus != DateTime.MinValue;
            }
        }

        public string TimeDataConnectionStatusName
        {
            get
            {
                // Returns an empty string instead of formatting DateTime.MinValue when no status
                // time is known.
                if (!IsTimeDataConnectionStatusExist)
                {
                    return string.Empty;
                }
                return IKPBasis.CommonExtensions.DateFormat.ToString(DateTimeConnectionStatus, IKPBasis.CommonExtensions.DateFormat.Type.Log);
            }
        }

        #endregion

        #region

        private bool OnlyOneLan
        {
            get
            {
                // KPR controllers are limited to a single LAN here, which caps the LAN counts in
                // Init and hides LAN 2 and LAN 3.
                return this._kp.IsKPRControllerType();
            }
        }

        public IEnumerable<LanCommunicationKpConfigViewModel> LanInterfaces
        {
            get
            {
                return _lanInterfaces.Value;
            }
        }

        public bool CanViewLan1
        {
            get
            {
                // Count() enumerates the lazily created collection; when no interfaces were built,
                // every LAN view flag is false.
                return LanInterfaces.Count() >= 1;
            }
        }

        public bool CanViewLan2
        {
            get
            {
                // A second interface is hidden for a KPR controller even when the controller
                // reports two or more LANs.
                return LanInterfaces.Count() >= 2 && !OnlyOneLan;
            }
        }

        public bool CanViewLan3
        {
            get
            {
                return LanInterfaces.Count() >= 3 && !OnlyOneLan;
            }
        }

        /// <summary>
        /// Returns null whenever the matching CanViewLan flag is false, so the Name, MAC and IP
        /// properties below use ?. and yield null for hidden LANs.
        /// </summary>
        public LanCommunicationKpConfigViewModel Lan1CommunicationKpConfig
        {
            get
            {
                if (!CanViewLan1)
                {
                    return null;
                }
                return LanInterfaces.ElementAt(0);
            }
        }

        public LanCommunicationKpConfigViewModel Lan2CommunicationKpConfig
        {
            get
            {
                if (!CanViewLan2)
                {
                    return null;
                }
                return LanInterfaces.ElementAt(1);
            }
        }

        public LanCommunicationKpConfigViewModel Lan3CommunicationKpConfig
        {
            get
            {
                if (!CanViewLan3)
                {
                    return null;
                }
                return LanInterfaces.ElementAt(2);
            }
        }

        #endregion

        #region

        public string NameLan1
        {
            get
            {
                // Null when LAN 1 cannot be viewed, because Lan1CommunicationKpConfig is then
                // null.
                return Lan1CommunicationKpConfig?.Name;
            }
        }

        public string NameLan2
        {
            get
            {
                return Lan2CommunicationKpConfig?.Name;
            }
        }

        public string NameLan3
        {
            get
            {
                return Lan3CommunicationKpConfig?.Name;
            }
        }

        public string DhcpIPAddressLan1
        {
            get
            {
                // Empty unless DHCP is active on LAN 1 and TMPData exists; GetDHCPIPAddressFor
                // applies those checks.
                return GetDHCPIPAddressFor(KP_Interface.LAN1);
            }
        }

        public bool DhcpIPAddressLan1Activity
        {
            get
            {
                // Drives the visibility of the DHCP address; whitespace counts as no address.
                return !string.IsNullOrWhiteSpace(DhcpIPAddressLan1);
            }
        }

        public string DhcpIPAddressLan2
        {
            get
            {
                return GetDHCPIPAddressFor(KP_Interface.LAN2);
            }
        }

        public bool DhcpIPAddressLan2Activity
        {
            get
            {
                return !string.IsNullOrWhiteSpace(DhcpIPAddressLan2);
            }
        }

        public string DhcpIPAddressLan3
        {
            get
            {
                return GetDHCPIPAddressFor(KP_Interface.LAN3);
            }
        }

        public bool DhcpIPAddressLan3Activity
        {
            get
            {
                return !string.IsNullOrWhiteSpace(DhcpIPAddressLan3);
            }
        }

        public IPropertyBase DhcpNameLan1
        {
            get
            {
                // Read straight from the controller's configuration properties; null if the
                // controller, its config or its property set is missing.
                return _kp?.Config?.Properties?.DhcpNameLAN1;
            }
        }

        public IPropertyBase DhcpNameLan2
        {
            get
            {
                return _kp?.Config?.Properties?.DhcpNameLAN2;
            }
        }

        public IPropertyBase DhcpNameLan3
        {
            get
            {
                return _kp?.Config?.Properties?.DhcpNameLAN3;
            }
        }

        public IPropertyBase LAN1MainIpAddressProperty
        {
            get
            {
                // The main IP property belongs to the LAN view model, so it follows whichever
                // interface Init placed at index 0.
                return Lan1CommunicationKpConfig?.MainIPConfig?.IPAddressProperty;
            }
        }

        public IPropertyBase LAN2MainIpAddressProperty
        {
            get
            {
                return Lan2CommunicationKpConfig?.MainIPConfig?.IPAddressProperty;
            }
        }

        public IPropertyBase LAN3MainIpAddressProperty
        {
            get
            {
                return Lan3CommunicationKpConfig?.MainIPConfig?.IPAddressProperty;
            }
        }

        public string LAN1MainIpAddress
        {
            get
            {
                return FunctionNetwork.GetOnlyIpAddress(LAN1MainIpAddressProperty.Get(""));
            }
            set
            {
                // Non-blank invalid input is dropped silently without raising a change, so the
                // bound field falls back to the stored value; blank input is allowed and clears
                // the address part.
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                // Rebuilds the combined value from the new address and the current mask read from
                // this same property, so editing the address keeps the prefix.
                var newValue = FunctionNetwork.CreateFullIpAddress(value, LAN1MainIpAddressMask, string.Empty);
                LAN1MainIpAddressProperty.Set(newValue);
                RaisePropertyChanged(() => LAN1MainIpAddress);
            }
        }

        public string LAN2MainIpAddress
        {
            get
            {
                return FunctionNetwork.GetOnlyIpAddress(LAN2MainIpAddressProperty.Get(""));
            }
            set
            {
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                var newValue = FunctionNetwork.CreateFullIpAddress(value, LAN2MainIpAddressMask, string.Empty);
                LAN2MainIpAddressProperty.Set(newValue);
                RaisePropertyChanged(() => LAN2MainIpAddress);
            }
        }

        public string LAN3MainIpAddress
        {
            get
            {
                return FunctionNetwork.GetOnlyIpAddress(LAN3MainIpAddressProperty.Get(""));
            }
            set
            {
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                var newValue = FunctionNetwork.CreateFullIpAddress(value, LAN3MainIpAddressMask, string.Empty);
                LAN3MainIpAddressProperty.Set(newValue);
                RaisePropertyChanged(() => LAN3MainIpAddress);
            }
        }

        public byte LAN1MainIpAddressMask
        {
            get
            {
                // The mask is kept in the same combined property as the address;
                // ShortNetmaskValueFromFullIpAddress extracts the prefix length as a byte.
                return FunctionNetwork.ShortNetmaskValueFromFullIpAddress(LAN1MainIpAddressProperty.Get(""));
            }
            set
            {
                // Combines the current address, read without its prefix, with the new prefix
                // length, then writes back the combined string.
                var newValue = FunctionNetwork.CreateFullIpAddress(LAN1MainIpAddress, value, string.Empty);
                LAN1MainIpAddressProperty.Set(newValue);
                RaisePropertyChanged(() => LAN1MainIpAddressMask);
            }
        }

        public byte LAN2MainIpAddressMask
        {
            get
            {
                return FunctionNetwork.ShortNetmaskValueFromFullIpAddress(LAN2MainIpAddressProperty.Get(""));
            }
            set
            {
                // This passes the address alone, without the stored prefix, as LAN 1 does.
                var newValue = FunctionNetwork.CreateFullIpAddress(LAN2MainIpAddress, value, string.Empty);
                LAN2MainIpAddressProperty.Set(newValue);
                RaisePropertyChanged(() => LAN2MainIpAddressMask);
            }
        }

        public byte LAN3MainIpAddressMask
        {
            get
            {
                return FunctionNetwork.ShortNetmaskValueFromFullIpAddress(LAN3MainIpAddressProperty.Get(""));
            }
            set
            {
                var newValue = FunctionNetwork.CreateFullIpAddress(LAN3MainIpAddress, value, string.Empty);
                LAN3MainIpAddressProperty.Set(newValue);
                RaisePropertyChanged(() => LAN3MainIpAddressMask);
            }
        }

        #endregion

        #region

        public bool IsVisibleGatewayByLANs
        {
            get
            {
                // Controls whether the per-LAN gateway fields are shown; the value comes from the
                // controller type check.
                return _kp.SupportGateawaysByInterfaces();
            }
        }

        public string LAN1GatewayNetGate
        {
            get
            {
                // Null when the gateway was not created in Init, i.e. when fewer route entries
                // were found than this LAN's index.
                return LAN1Gateway?.NetGate.Get("");
            }
            set
            {
                // Same rule as the IP address setters: non-blank invalid addresses are ignored; a
                // missing gateway makes the write a no-op but the change is still raised.
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                LAN1Gateway?.NetGate.Set(value);
                RaisePropertyChanged(() => LAN1GatewayNetGate);
            }
        }

        public string LAN2GatewayNetGate
        {
            get
            {
                return LAN2Gateway?.NetGate.Get("");
            }
            set
            {
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                LAN2Gateway?.NetGate.Set(value);
                RaisePropertyChanged(() => LAN2GatewayNetGate);
            }
        }

        public string LAN3GatewayNetGate
        {
            get
            {
                return LAN3Gateway?.NetGate.Get("");
            }
            set
            {
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                LAN3Gateway?.NetGate.Set(value);
                RaisePropertyChanged(() => LAN3GatewayNetGate);
            }
        }

        /// <summary>
        /// Assigned only in Init from the filtered route list: entries 0, 1 and 2 go to LAN 1, 2
        /// and 3, and the rest are left null.
        /// </summary>
        public ControllerGatewayEntryViewModel LAN1Gateway { get; private set; }

        public ControllerGatewayEntryViewModel LAN2Gateway { get; private set; }

        public ControllerGatewayEntryViewModel LAN3Gateway { get; private set; }

        #endregion

        #region

        public string MAC1
        {
            get
            {
                return Lan1CommunicationKpConfig?.MAC;
            }
        }

        public string MAC2
        {
            get
            {
                return Lan2CommunicationKpConfig?.MAC;
            }
        }

        public string MAC3
        {
            get
            {
                return Lan3CommunicationKpConfig?.MAC;
            }
        }

        public string FullMAC1
        {
            get
            {
                // Expands the short MAC text from the LAN view model for display; the result for a
                // null MAC depends on MACExtensions.FullMAC.
                return MACExtensions.FullMAC(MAC1);
            }
        }

        public string FullMAC2
        {
            get
            {
                return MACExtensions.FullMAC(MAC2);
            }
        }

        public string FullMAC3
        {
            get
            {
                return MACExtensions.FullMAC(MAC3);
            }
        }

        #endregion

        #region IP-адреса

        public IEnumerable<ILanIPConfig> LAN1IPConfig
        {
            get
            {
                // Builds a new list on each read, so bindings get a fresh enumeration after every
                // property change.
                return GetIpSettingsByLan(Interface_LAN.LAN1);
            }
        }

        public IEnumerable<ILanIPConfig> LAN2IPConfig
        {
            get
            {
                return GetIpSettingsByLan(Interface_LAN.LAN2);
            }
        }

        public IEnumerable<ILanIPConfig> LAN3IPConfig
        {
            get
            {
                return GetIpSettingsByLan(Interface_LAN.LAN3);
            }
        }

        public IEnumerable<ILanIPConfig> LAN1AdditionalIPConfig
        {
            get
            {
                return GetAdditionalIpSettingsByLan(Interface_LAN.LAN1);
            }
        }

        public IEnumerable<ILanIPConfig> LAN2AdditionalIPConfig
        {
            get
            {
                return GetAdditionalIpSettingsByLan(Interface_LAN.LAN2);
            }
        }

        public IEnumerable<ILanIPConfig> LAN3AdditionalIPConfig
        {
            get
            {
                return GetAdditionalIpSettingsByLan(Interface_LAN.LAN3);
            }
        }

        private ICommand _testCommunicationForLAN1Command;
        public ICommand TestCommunicationForLAN1Command
        {
            get
            {
                return _testCommunicationForLAN1Command ?? (_testCommunicationForLAN1Command = new MelnoroCommand(() => TestCommunicationFor(KP_Interface.LAN1)));
            }
        }

        private ICommand _testCommunicationForLAN2Command;
        public ICommand TestCommunicationForLAN2Command
        {
            get
            {
                return _testCommunicationForLAN2Command ?? (_testCommunicationForLAN2Command = new MelnoroCommand(() => TestCommunicationFor(KP_Interface.LAN2)));
            }
        }

        private ICommand _testCommunicationForLAN3Command;
        public ICommand TestCommunicationForLAN3Command
        {
            get
            {
                return _testCommunicationForLAN3Command ?? (_testCommunicationForLAN3Command = new MelnoroCommand(() => TestCommunicationFor(KP_Interface.LAN3)));
            }
        }

        /// <summary>
        /// A LAN with no view model (hidden or not built) counts as DHCP inactive; any other
        /// interface value also returns false.
        /// </summary>
        private bool IsDHCPActivityFor(KP_Interface lan)
        {
            switch (lan)
            {
                case KP_Interface.LAN1:
                    if (Lan1CommunicationKpConfig == null)
                    {
                        return false;
                    }
                    return Lan1CommunicationKpConfig.DhcpActive;
                case KP_Interface.LAN2:
                    if (Lan2CommunicationKpConfig == null)
                    {
                        return false;
                    }
                    return Lan2CommunicationKpConfig.DhcpActive;
                case KP_Interface.LAN3:
                    if (Lan3CommunicationKpConfig == null)
                    {
                        return false;
                    }
                    return Lan3CommunicationKpConfig.DhcpActive;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the address obtained by DHCP only when DHCP is enabled for the interface;
        /// otherwise empty, so stale TMPData values are not shown for interfaces set to static
        /// addresses.
        /// </summary>
        private string GetDHCPIPAddressFor(KP_Interface lan)
        {
            if (!IsDHCPActivityFor(lan) || _kp?.TMPData == null)
            {
                return string.Empty;
            }
            return _kp.TMPData.GetDHCPIPAddressFor(lan, _kit);
        }

        /// <summary>
        /// Collects every address a test could reach on the interface, the configured static ones
        /// plus a valid DHCP address, and opens the connection check dialog for them.
        /// </summary>
        private void TestCommunicationFor(KP_Interface @interface)
        {
            var connectionString = _agent.GetConnectionString(_kit.IsSecond(), true, true);
            // The static addresses come from the physical controller for this interface and kit,
            // not from the edits held in this dialog.
            var ipaddrs = _agent.Physical.GetIpAddressesBy(@interface, _kit).ToList();
            if (ipaddrs == null)
            {
                ipaddrs = new List<string>();
            }
            var ipDHCP = GetDHCPIPAddressFor(@interface);
            // The DHCP address is added only if it parses as an IP address; an empty result from
            // GetDHCPIPAddressFor is skipped.
            if (FunctionNetwork.IsValidIPAddress(ipDHCP))
            {
                ipaddrs.Add(ipDHCP);
            }
            // With neither static nor DHCP addresses, a message naming the interface is shown and
            // no test dialog opens.
            if (ipaddrs.IsNullOrEmpty())
            {
                Dialogs.Service.MessageBox(string.Format(Strings.Properties.Resources.ThereAreNoAvailableIPAddressesOnInterfaceTemplate, @interface.ToString()), Strings.Properties.Resources.CommunicationTest, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.OK);
                return;
            }
            var viewModel = new ConnectionCheckIPAddressesViewModel(ipaddrs);
            Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, viewModel, Strings.Properties.Resources.CommunicationTest, new Config { AutoClosePropertyName = viewModel.AutoClosePropertyName });
            // The dialog call returns after the window closes, so the test view model is cleaned
            // up at once.
            viewModel.Cleanup();
            viewModel = null;
        }

        private IEnumerable<ILanIPConfig> GetIpSettingsByLan(Interface_LAN lan)
        {
            var result = new List<ILanIPConfig>();
            switch (lan)
            {
                case Interface_LAN.LAN1:
                    {
                        var defConfig = new LanIPConfig(DefaultIpLan1);
                        result.Add(defConfig);
                        
                        if (Lan1CommunicationKpConfig != null)
                        {
                            result.AddRange(Lan1CommunicationKpConfig.IpSettings);
                        }
                    } break;
                case Interface_LAN.LAN2:
                    {
                        var defConfig = new LanIPConfig(DefaultIpLan2);
                        result.Add(defConfig);

                        if (Lan2CommunicationKpConfig != null)
                        {
                            result.AddRange(Lan2CommunicationKpConfig.IpSettings);
                        }
                    } break;
                case Interface_LAN.LAN3:
                    {
                        var defConfig = new LanIPConfig(DefaultIpLan3);
                        result.Add(defConfig);

                        if (Lan3CommunicationKpConfig != null)
                        {
                            result.AddRange(Lan3CommunicationKpConfig.IpSettings);
                        }
                    } break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetIpSettingsByLan but appends AdditionalIpSettings after the same default
        /// entry, so both lists begin with the LAN's default address.
        /// </summary>
        private IEnumerable<ILanIPConfig> GetAdditionalIpSettingsByLan(Interface_LAN lan)
        {
            var result = new List<ILanIPConfig>();
            switch (lan)
            {
                case Interface_LAN.LAN1:
                    {
                        var defConfig = new LanIPConfig(DefaultIpLan1);
                        result.Add(defConfig);

                        if (Lan1CommunicationKpConfig != null)
                        {
                            result.AddRange(Lan1CommunicationKpConfig.AdditionalIpSettings);
                        }
                    } break;
                case Interface_LAN.LAN2:
                    {
                        var defConfig = new LanIPConfig(DefaultIpLan2);
                        result.Add(defConfig);

                        if (Lan2CommunicationKpConfig != null)
                        {
                            result.AddRange(Lan2CommunicationKpConfig.AdditionalIpSettings);
                        }
                    } break;
                case Interface_LAN.LAN3:
                    {
                        var defConfig = new LanIPConfig(DefaultIpLan3);
                        result.Add(defConfig);

                        if (Lan3CommunicationKpConfig != null)
                        {
                            result.AddRange(Lan3CommunicationKpConfig.AdditionalIpSettings);
                        }
                    } break;
                default:
                    break;
            }
            return result;
        }

        #endregion

        #region DHCP

        public IPropertyBase NetworkInterfaceOperatingMode
        {
            get
            {
                return _kp?.Config?.Properties?.NetworkInterfaceOperatingMode;
            }
        }

        public IPropertyBase DhcpName
        {
            get
            {
                return _kp?.Config?.Properties?.DhcpName;
            }
        }

        /// <summary>
        /// Combo box items: only rebuilt in Init for a KPR on Linux, otherwise left as they are;
        /// RING_Begin_2 has no entry on purpose, as the getter below folds it.
        /// </summary>
        public Dictionary<ETH_OperatingMode, string> ETHOperatingModes { get; set; }

        public ETH_OperatingMode EthernetOperatingMode
        {
            get
            {
                // Off is the fallback when the property has no value.
                var ethMode = NetworkInterfaceOperatingMode.Get(ETH_OperatingMode.Off);
                // The two ring-2 variants differ only in whether this device is the ring's main
                // node, which IsMainInRing exposes; the combo shows both as RING_Begin_1.
                if (ethMode == ETH_OperatingMode.RING_Begin_2)
                {
                    ethMode = ETH_OperatingMode.RING_Begin_1;
                }
                return ethMode;
            }
            set
            {
                // Setting RING_Begin_1 here clears the main-node flag, since that is stored as
                // RING_Begin_2; the ring visibility flags are raised because they depend on the
                // mode.
                NetworkInterfaceOperatingMode.Set(value);
                RaisePropertyChanged(() => this.EthernetOperatingMode);
                RaisePropertyChanged(() => this.RingSettingsVer1Visible);
                RaisePropertyChanged(() => this.RingSettingsVer2Visible);
            }
        }

        public IPropertyBase RingId
        {
            get
            {
                return _kp?.Config?.Properties?.RingId;
            }
        }

        public IPropertyBase MulticastPeriod
        {
            get
            {
                return _kp?.Config?.Properties?.MulticastPeriod;
            }
        }

        public IPropertyBase PortReadMode
        {
            get
            {
                return _kp?.Config?.Properties?.PortReadMode;
            }
        }

        //режим ETH - ring 1.0
        public bool RingSettingsVer1Visible
        {
            get
            {
                // Ring 1.0 settings show only when the controller supports ring mode and the mode
                // is exactly RING.
                return _kp.SupportRingMode() && (EthernetOperatingMode == ETH_OperatingMode.RING);
            }
        }

        //режим ETH - ring 2.0
        public bool RingSettingsVer2Visible
        {
            get
            {
                // The range test relies on RING_Begin_1 and RING_Begin_2 bounding the ring 2.0
                // values in the enum; since the getter folds RING_Begin_2, it is in effect an
                // equality check on RING_Begin_1.
                return _kp.SupportRingMode() && (EthernetOperatingMode >= ETH_OperatingMode.RING_Begin_1 && EthernetOperatingMode <= ETH_OperatingMode.RING_Begin_2);
            }
        }

        //сап кольца
        public bool IsMainInRing
        {
            get
            {
                // Reads the raw property rather than EthernetOperatingMode, because the getter
                // hides RING_Begin_2, the value that marks the main node.
                return NetworkInterfaceOperatingMode.Get(ETH_OperatingMode.Off) == ETH_OperatingMode.RING_Begin_2;
            }
            set
            {
                var oldEthMode = NetworkInterfaceOperatingMode.Get(ETH_OperatingMode.Off);
                // Outside ring 2.0 mode the checkbox has no effect on the stored mode; the change
                // is still raised so the bound box resets to the stored state.
                if (oldEthMode == ETH_OperatingMode.RING_Begin_1 || oldEthMode == ETH_OperatingMode.RING_Begin_2)
                {
                    var newEthMode = value ? ETH_OperatingMode.RING_Begin_2 : ETH_OperatingMode.RING_Begin_1;
                    NetworkInterfaceOperatingMode.Set(newEthMode);
                }
                RaisePropertyChanged(() => this.IsMainInRing);
            }
        }

        private ICommand _ringTreeViewCommand;
        public ICommand RingTreeViewCommand
        {
            get
            {
                return _ringTreeViewCommand ?? (_ringTreeViewCommand = new MelnoroCommand(RingTreeView, CanRingTreeView));
            }
        }

        private bool CanRingTreeView()
        {
            // The ring tree is only available while the ring 2.0 settings are visible.
            return RingSettingsVer2Visible;
        }

        private void RingTreeView()
        {
            var ringTreeViewModel = new RingTreeViewModel(_kp);
            // Data is loaded before the modal dialog opens, so the tree is filled when first
            // shown.
            ringTreeViewModel.LoadData();
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, ringTreeViewModel, ringTreeViewModel.Title, System.Windows.MessageBoxButton.OK, null);
        }

        #endregion

        #region Маршруты

        public PageViewModels.Communication.ControllerRoutesConfigViewModel Routes
        {
            get
            {
                return _routes;
            }
            private set
            {
                // Cleans up the previous routes view model before replacing it, so a rebuild
                // through Init does not leave the old one in place.
                if (_routes != null)
                {
                    _routes.Cleanup();
                }
                _routes = value;
                RaisePropertyChanged(() => this.Routes);
            }
        }

        #endregion

        #region        

        #region Default gateway

        public IEnumerable<ControllerGatewayEntryViewModel> DefaultGateways
        {
            get
            {
                // Lazy only wraps the list Init built; it holds default gateway entries bound to
                // LANs in interface number order.
                return _defaultGateways.Value;
            }
        }

        public bool IsVisibleCommonDefaultGateway
        {
            get
            {
                // The shared default gateway field is shown only when the first entry exists and
                // has a NetGate property.
                return DefaultGateway?.NetGate != null;
            }
        }

        public ControllerGatewayEntryViewModel DefaultGateway
        {
            get
            {
                return DefaultGateways.FirstOrDefault();
            }
        }

        public bool IsNonVisibleSecondDefaultGateway
        {
            get
            {
                return !IsVisibleSecondDefaultGateway;
            }
        }

        public bool IsVisibleSecondDefaultGateway
        {
            get
            {
                // A second default gateway is shown only for an MP controller on QNX and only if
                // the second entry has a NetGate property.
                if (_kp.IsMPControllerType() && _kp.OnQNX())
                {
                    return this.SecondDefaultGateway?.NetGate != null;
                }
                return false;
            }
        }
        public ControllerGatewayEntryViewModel SecondDefaultGateway
        {
            get
            {
                // Returns the entry at index 1 when at least two default gateways were bound; Init
                // keeps at most two on QNX and one for a KPR.
                if (!DefaultGateways.IsNullOrEmpty() && this.DefaultGateways.Count() >= 2)
                {
                    return this.DefaultGateways.ElementAt(1);
                }
                return null;
            }
        }

        #endregion

        #endregion

        #region

        public string SoftwareTypeName
        {
            get
            {
                return _agent.GetSoftwareTypeName();
            }
        }

        public bool VisibilityTypeProtocol
        {
            get
            {
                // The protocol selector is hidden for TCP and OPC connections, and also when
                // RefreshProtocolTypes found no values.
                return ProtocolTypes.Any() && !IsTCPConnection && !IsOPCConnection;
            }
        }

        /// <summary>
        /// Each tuple pairs a display description with the protocol value; RefreshProtocolTypes
        /// fills it from the protocol parameter's enum definition.
        /// </summary>
        public ObservableCollection<Tuple<string, uint>> ProtocolTypes { get; }

        /// <summary>
        /// 33 prefix lengths, from /32 down to /0, built in Init for the mask selectors.
        /// </summary>
        public ObservableCollection<FullIPMaskInfo> IPAddressMasks { get; }

        public Parameter SoftwareParam
        {
            get
            {
                return _kp?.Software;
            }
        }

        public Parameter ConnectionTypeParam
        {
            get
            {
                return _agent?.ConnectionTypeParam;
            }
        }

        public Parameter TypeProtocolParam
        {
            get
            {
                return _agent?.TypeProtocolParam;
            }
        }

        public uint TypeProtocol
        {
            get
            {
                // The getter may write: when the agent's protocol is not among ProtocolTypes and
                // the list is not empty, the first listed value is stored before returning. For
                // example, with list {1, 2} and stored 0, the parameter is set to 1.
                var selectedType = (uint) _agent.TypeProtocol;
                if ((!ProtocolTypes.Any(t => t.Item2 == selectedType)) && ProtocolTypes.Count > 0)
                {
                    TypeProtocolParam.Set(ProtocolTypes.First().Item2);
                }
                // Read again because the Set above may have changed the agent's protocol value.
                selectedType = (uint)_agent.TypeProtocol;
                return selectedType;
            }
            set
            {
                // Choosing a protocol also fixes the software type: SPxx on Linux, and SP72 on QNX
                // versions before 14 (per IsNewQnxVersion14).
                TypeProtocolParam.Set(value);
                if (_agent.OnLinux())
                {
                    if (_agent.Physical.SoftwareType != KP_Software.SPxx)
                    {
                        _agent.Physical.Software.Set(KP_Software.SPxx);
                    }
                }
                else if (_agent.OnQNX() && !_agent.Physical.IsNewQnxVersion14())
                {
                    _agent.Physical.Software.Set(KP_Software.SP72);
                }
            }
        }

        #endregion

        #region ReadNetworkSettings

        private ICommand _readNetworkSettingsCommand;
        public ICommand ReadNetworkSettingsCommand
        {
            get
            {
                return _readNetworkSettingsCommand ?? (_readNetworkSettingsCommand = new MelnoroCommand(ReadNetworkSettings, CanReadNetworkSettings));
            }
        }

        private bool CanReadNetworkSettings()
        {
            // Reading needs a live connection and the NetworkConfigRead access right for the
            // current user.
            return ConnectionExists
                && Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.NetworkConfigRead);
        }

        private void ReadNetworkSettings()
        {
            // The flag is cleared in finally, so a failing read does not leave DHCP name refreshes
            // suppressed.
            _onReadSettings = true;
            try
            {
                // Picks the read command for the reserve set when the kit is the second device,
                // otherwise the main set's command, from the shared CommandViewModel.
                var cmd = _kit.IsSecond() ? Locator.GetInstance<Melnoro.ViewModel.CommandViewModel>().ReadNetworkConfigForReserveCommand : Locator.GetInstance<Melnoro.ViewModel.CommandViewModel>().ReadNetworkConfigForMainCommand;
                if (cmd != null && cmd.CanExecute(null))
                {
                    // Follow-up steps run only when the command can execute; after the read, the
                    // DHCP addresses are refreshed and, on Linux, issued addresses are read.
                    cmd.Execute(null);
                    RefreshDHCPIPAddress();
                    ReadIPAddressesOnDHCP();
                }
            }
            finally
            {
                _onReadSettings = false;
            }
        }

        private void ReadIPAddressesOnDHCP()
        {
            // Issued DHCP addresses are read only from Linux devices; on other systems this is a
            // no-op.
            if (!_agent.OnLinux())
            {
                return;
            }
            // A successful read rebuilds the whole view through RefreshView so the new data
            // reaches the LAN view models.
            if (ControllerUtilsViewModels.ReadIssuedIPAddresses(_agent, _kit))
            {
                RefreshView();
            }
        }

        private void RefreshDHCPIPAddress()
        {
            // No update without a physical controller or an available connection; the DHCP
            // properties then keep their last values.
            if (_agent?.Physical == null || !ConnectionExists)
            {
                return;
            }
            // Updates the DHCP data for the agent and kit, then raises each LAN's address and
            // activity flag so bindings read them again.
            ControllerUtilsViewModels.CheckDHCPConnectionFor(_agent, _kit);
            RaisePropertyChanged(() => DhcpIPAddressLan1);
            RaisePropertyChanged(() => DhcpIPAddressLan1Activity);
            RaisePropertyChanged(() => DhcpIPAddressLan2);
            RaisePropertyChanged(() => DhcpIPAddressLan2Activity);
            RaisePropertyChanged(() => DhcpIPAddressLan3);
            RaisePropertyChanged(() => DhcpIPAddressLan3Activity);
        }

        private ICommand _copyToClipboardDhcpIPAddressLAN1;
        public ICommand CopyToClipboardDhcpIPAddressLAN1
        {
            get
            {
                return _copyToClipboardDhcpIPAddressLAN1 ?? (_copyToClipboardDhcpIPAddressLAN1 = new MelnoroCommand(() => CopyToClipboard(DhcpIPAddressLan1)));
            }
        }

        private ICommand _copyToClipboardDhcpIPAddressLAN2;
        public ICommand CopyToClipboardDhcpIPAddressLAN2
        {
            get
            {
                return _copyToClipboardDhcpIPAddressLAN2 ?? (_copyToClipboardDhcpIPAddressLAN2 = new MelnoroCommand(() => CopyToClipboard(DhcpIPAddressLan2)));
            }
        }

        private ICommand _copyToClipboardDhcpIPAddressLAN3;
        public ICommand CopyToClipboardDhcpIPAddressLAN3
        {
            get
            {
                return _copyToClipboardDhcpIPAddressLAN3 ?? (_copyToClipboardDhcpIPAddressLAN3 = new MelnoroCommand(() => CopyToClipboard(DhcpIPAddressLan3)));
            }
        }

        private void CopyToClipboard(string data)
        {
            // Blank values are skipped so the clipboard is not overwritten with nothing; passing
            // true keeps the text on the clipboard after the application exits.
            if (!string.IsNullOrWhiteSpace(data))
            {
                System.Windows.Clipboard.SetDataObject(data, true);
            }
        }

        #endregion

        #region WriteNetworkSettings

        private ICommand _writeNetworkSettingsCommand;
        public ICommand WriteNetworkSettingsCommand
        {
            get
            {
                return _writeNetworkSettingsCommand ?? (_writeNetworkSettingsCommand = new MelnoroCommand(WriteNetworkSettings, CanWriteNetworkSettings));
            }
        }

        private bool CanWriteNetworkSettings()
        {
            // Writing needs a live connection and the NetworkConfigWrite access right, mirroring
            // CanReadNetworkSettings.
            return ConnectionExists
                && Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.NetworkConfigWrite);
        }

        private void WriteNetworkSettings()
        {
            var cmd = _kit.IsSecond() ? Locator.GetInstance<Melnoro.ViewModel.CommandViewModel>().WriteNetworkConfigForReserveCommand : Locator.GetInstance<Melnoro.ViewModel.CommandViewModel>().WriteNetworkConfigForMainCommand;
            if (cmd != null && cmd.CanExecute(null))
            {
                // After a write the same DHCP follow-up as a read runs, and then the host string
                // for the written kit is raised, since the controller's address may have changed.
                cmd.Execute(null);
                RefreshDHCPIPAddress();
                ReadIPAddressesOnDHCP();
                if (_kit.IsSecond())
                {
                    RaisePropertyChanged(() => ReserveHostString);
                }
                else
                {
                    RaisePropertyChanged(() => HostString);
                }
            }
        }

        #endregion        

        #region Операции с IP

        public IPropertyBase SerialPortNumber
        {
            get
            {
                // Only IEC agents have a serial port number; null is returned when the agent is
                // not IEC or the number is missing.
                if (_agentIEC != null && _agentIEC.SerialPortNumber != null)
                {
                    return _agentIEC.SerialPortNumber.SourceProperty;
                }
                return null;
            }
        }

        public bool IsTCPConnection
        {
            get
            {
                // CP and USPD controllers use TCP unless they go through an OPC channel, which
                // wins over TCP in every check here.
                return (_agent.IsCPControllerType() || _agent.IsUSPDControllerType()) && !IsOPCConnection;
            }
        }

        public bool IsNonTCPConnection
        {
            get
            {
                return !IsTCPConnection;
            }
        }

        public bool EnableChangeIP
        {
            get
            {
                // Changing the IP needs the agent's ModeChangeIP flag and a visible TCP mode
                // block.
                return _agent.ModeChangeIP && IsVisibleModeTCPConnection;
            }
        }

        public string FactoryIPToolTip
        {
            get
            {
                // Tooltip text that shows the factory address taken from settings; FactoryIpAction
                // applies the same address.
                return string.Format(Strings.Properties.Resources.IPAddressFormat, Melnoro.ViewModel.Properties.Settings.Default.FactoryIPAddress);
            }
        }

        public bool IsVisibleModeTCPConnection
        {
            get
            {
                ControllerMP04 asMPController;
                // The TCP mode block also shows for MP controllers running SP72 software, but
                // never for OPC connections.
                return (IsTCPConnection
                    || (_agent.IsMPControllerType(out asMPController) && asMPController.SoftwareType == KP_Software.SP72)) && !IsOPCConnection;
            }
        }

        public IPropertyBase ModeConnect
        {
            get
            {
                return _agent.ModeConnectProp;
            }
        }

        public IPropertyBase MaskSubnet
        {
            get
            {
                return _agent.MaskSubnetProp;
            }
        }

        public IPropertyBase MAC
        {
            get
            {
                return _agent?.MACAddressProp;
            }
        }

        #region Commands

        private ICommand _changeIpSelectedCommand;
        public ICommand ChangeIpCommand
        {
            get
            {
                return _changeIpSelectedCommand ?? (_changeIpSelectedCommand = new MelnoroCommand(ChangeIpAction));
            }
        }

        private ICommand _factoryIpSelectedCommand;

        public ICommand FactoryIpCommand
        {
            get
            {
                return _factoryIpSelectedCommand ?? (_factoryIpSelectedCommand = new MelnoroCommand(FactoryIpAction));
            }
        }

        private ICommand _pingMacSelectedCommand;
        public ICommand PingMacCommand
        {
            get
            {
                return _pingMacSelectedCommand ?? (_pingMacSelectedCommand = new MelnoroCommand(PingMacAction));
            }
        }

        /// <summary>
        /// Raises every property whose value depends on connection mode, OS or TCP state;
        /// ModeConnect_Changed calls it.
        /// </summary>
        private void RefreshChangeIPData()
        {
            this.RaisePropertyChanged(() => this.IsKPROnLinux);
            this.RaisePropertyChanged(() => this.DeviceOnLinux);
            this.RaisePropertyChanged(() => this.DeviceOnQNX);
            this.RaisePropertyChanged(() => this.FirstIpVisible);
            this.RaisePropertyChanged(() => this.IsVisibleModeTCPConnection);
            this.RaisePropertyChanged(() => this.IsTCPConnection);
            this.RaisePropertyChanged(() => this.IsNonTCPConnection);
            this.RaisePropertyChanged(() => this.EnableChangeIP);
            this.RaisePropertyChanged(() => this.FactoryIPToolTip);
        }

        private void ModeConnect_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshChangeIPData();
        }


        private void ChangeIpAction()
        {
            // Applies the first device's host string, which the HostString setter stores, as the
            // controller's new address.
            ChangeIpAction(HostString);
        }

        private void FactoryIpAction()
        {
            ChangeIpAction(Melnoro.ViewModel.Properties.Settings.Default.FactoryIPAddress);
        }

        private void ChangeIpAction(string newHost)
        {
            // Asks for confirmation with No as the default; any answer other than Yes cancels
            // without contacting the controller.
            if (DialogServiceExtentions.MessageBox(Strings.Properties.Resources.ChangeIpControllerConfirmation, Strings.Properties.Resources.ChangeIpController, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }
            // The kit is converted to its main-controller reserve type before the address is set.
            var kit = _kit.ToReserveType(KP_HotReserveType.MainController);
            var isSuccess = ControllerUtilsViewModels.SetIPController(_agent, kit, newHost);
            // The result dialog reuses the ping success and failure texts, with an information or
            // error icon.
            DialogServiceExtentions.MessageBox(isSuccess ? Strings.Properties.Resources.PingSuccess : Strings.Properties.Resources.PingFail, Strings.Properties.Resources.ChangeIpController, System.Windows.MessageBoxButton.OK, isSuccess ? System.Windows.MessageBoxImage.Information : System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.None);
        }

        private void PingMacAction()
        {
            // A new UDP service is created for each ping and always stopped in finally, even when
            // Ping or the message box throws.
            var udpService = new KPUDPService();
            try
            {
                var res = udpService.Ping(MAC.Get("000000000000"));
                DialogServiceExtentions.MessageBox(res ? Strings.Properties.Resources.PingSuccess : Strings.Properties.Resources.PingFail, Strings.Properties.Resources.Ping, System.Windows.MessageBoxButton.OK, res ? System.Windows.MessageBoxImage.Information : System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.None);
            }
            finally
            {
                udpService.StopService();
            }
        }

        #endregion

        #endregion

        #region

        public bool IsOPCConnection
        {
            get
            {
                // OPC channel detection is delegated to the agent; true hides protocol selection,
                // TCP mode and Ethernet addresses.
                return _agent.IsControllerWithOPCChannel();
            }
        }

        public IPropertyBase OpcTag
        {
            get
            {
                return _agent.OpcTagProp;
            }
        }

        public bool IsIEC101Connection
        {
            get
            {
                // Only KPR and MP controllers can be on IEC 101; reading TypeProtocol here may
                // also store the first listed protocol as a side effect of that getter.
                if (_agent.IsKPRControllerType() || _agent.IsMPControllerType())
                {
                    if (this.TypeProtocol == TypeProtocolIec101)
                    {
                        return !IsOPCConnection;
                    }
                }
                return false;
            }
        }

        public bool IsEthernetConnection
        {
            get
            {
                // TCP connections count as Ethernet even if the protocol is IEC 101; OPC never
                // does.
                return (!IsIEC101Connection || IsTCPConnection) && !IsOPCConnection;
            }
        }

        public bool FirstIpVisible
        {
            get
            {
                // Address fields for the first device appear only when editing that kit over
                // Ethernet; SecondIpVisible covers the second kit.
                return IsEthernetConnection && _kit.IsFirst();
            }
        }

        public bool SecondIpVisible
        {
            get
            {
                return IsEthernetConnection && _kit.IsSecond();
            }
        }

        #region

        public IPropertyBase Host
        {
            get
            {
                return _agent.HostProp;
            }
        }

        public string HostString
        {
            get
            {
                // Always reads the first device's host, whatever kit this dialog was opened for;
                // ReserveHostString covers the second device.
                return _agent.GetHostFor(KitNumber.FirstDevice);
            }
            set
            {
                _agent.SetHostFor(KitNumber.FirstDevice, value);
            }
        }

        #endregion

        #region

        public IPropertyBase ReserveHost
        {
            get
            {
                return _agent.HostMP2Prop;
            }
        }

        public string ReserveHostString
        {
            get
            {
                return _agent.GetHostFor(KitNumber.SecondDevice);
            }
            set
            {
                _agent.SetHostFor(KitNumber.SecondDevice, value);
            }
        }

        #endregion

        public IEnumerable<ViewModel.PageViewModels.Main.IpEntryViewModel> AvailableHosts
        {
            get
            {
                // Null rather than an empty list when the agent has no physical controller.
                if (_agent?.Physical == null)
                {
                    return null;
                }

                // Select is lazy, so every enumeration creates new IpEntryViewModel objects for
                // each address.
                return _agent.Physical.AvailableHostsBy(KitNumber.FirstDevice).Select(ip => new ViewModel.PageViewModels.Main.IpEntryViewModel(ip));
            }
        }

        public IEnumerable<ViewModel.PageViewModels.Main.IpEntryViewModel> AvailableReserveHosts
        {
            get
            {
                if (_agent?.Physical == null)
                {
                    return null;
                }

                return _agent.Physical.AvailableHostsBy(KitNumber.SecondDevice).Select(ip => new ViewModel.PageViewModels.Main.IpEntryViewModel(ip));
            }
        }

        /// <summary>
        /// Callers invoke this to make bindings read AvailableHosts again after the host list
        /// changes.
        /// </summary>
        public void UpdateAvailablesHosts()
        {
            this.RaisePropertyChanged(() => AvailableHosts);
        }

        public void UpdateAvailableReserveHosts()
        {
            this.RaisePropertyChanged(() => AvailableReserveHosts);
        }

        #endregion

        IServiceLocator Locator
        {
            get
            {
                // Resolves ServiceLocator.Current on each access, so whatever provider is current
                // at call time is used.
                return ServiceLocator.Current;
            }
        }

        #region Methods

        /// <summary>
        /// Rebuilds the protocol choices from the enum in the protocol parameter's definition; with
        /// no definition, the list is cleared and stays empty.
        /// </summary>
        void RefreshProtocolTypes()
        {
            ProtocolTypes.Clear();
            var def = _agent?.TypeProtocolParam?.SourceProperty?.Definition;
            if (def != null)
            {
                foreach (var ei in def.ValueEnum.Values)
                {
                    uint newVal;
                    // Enum entries whose value text does not parse as an unsigned integer are
                    // skipped.
                    if (uint.TryParse(ei.Value, out newVal))
                    {
                        // When connected, Linux devices list every protocol and QNX devices drop
                        // IEC 101; when offline every parsed protocol is listed.
                        if (ConnectionExists && ((DeviceOnLinux) || (DeviceOnQNX && newVal != TypeProtocolIec101))
                            || (!ConnectionExists))
                        {
                            ProtocolTypes.Add(new Tuple<string, uint>(ei.ValueDescription, newVal));
                        }
                    }
                }
            }
            RaisePropertyChanged(() => ProtocolTypes);
            // Raising TypeProtocol makes its getter run, which snaps the stored protocol onto the
            // rebuilt list if the old value is missing.
            RaisePropertyChanged(() => TypeProtocol);
        }

        /// <summary>
        /// Builds all per-controller state; it must run after ProtocolTypes and IPAddressMasks
        /// exist and is rerun by RefreshView after Cleanup.
        /// </summary>
        void Init()
        {
            Subscribe();

            IPAddressMasks.Clear();
            // Adds prefixes from 32 down to 0, so the list has 33 entries and /32 comes first.
            for (int i = 32; i >= 0; i--)
            {
                IPAddressMasks.Add(new FullIPMaskInfo((byte)i));
            }
            // Interfaces are sorted by number so index 0 is the lowest-numbered LAN; the query is
            // deferred, so Count and ElementAt enumerate again each time.
            var lans = _kp.InterfacesLan().OrderBy(i => i.Number());
            // Caps how many default gateways are bound: 1 for a KPR with several LANs, 2 on QNX
            // with three or more, else all. For example, QNX with 3 LANs gives 2.
            var countLans = (OnlyOneLan && lans.Count() > 1) ? 1 : (DeviceOnQNX && lans.Count() > 2) ? 2 : lans.Count();
            var defGateways = new ObservableCollection<ControllerGatewayEntryViewModel>(_kp.Config.GetDefaultGatewayRoutes().Select(r => new ControllerGatewayEntryViewModel(r)));
            var defGatewaysByInterfaces = new ObservableCollection<ControllerGatewayEntryViewModel>();
            // Default gateways pair with interfaces by index; extra gateways beyond countLans or
            // beyond the LAN count are dropped, and no gateways gives an empty list.
            if (!defGateways.IsNullOrEmpty())
            {
                for (int i = 0; i < countLans; i++)
                {
                    var @interface = lans.ElementAt(i);
                    if (defGateways.Count > i)
                    {
                        var value = defGateways.ElementAt(i);
                        // The gateway entry is bound to the LAN interface in place, so each entry
                        // in the list knows its interface.
                        value.Interface = @interface;
                        defGatewaysByInterfaces.Add(value);
                    }
                }
            }
            _defaultGateways = new Lazy<ObservableCollection<ControllerGatewayEntryViewModel>>(() => defGatewaysByInterfaces);
            LAN1Gateway = null;
            LAN2Gateway = null;
            LAN3Gateway = null;
            // Per-LAN gateway candidates: routes with no address property, a blank address, or an
            // address accepted by CanIpForGatewayByInterface; the first three go to LAN 1 to LAN 3
            // in order.
            var gateways = new Lazy<ObservableCollection<ControllerGatewayEntryViewModel>>(() => new ObservableCollection<ControllerGatewayEntryViewModel>(_kp.Config.GetAllRoutesIp().Where(r => r.IPAddressProperty == null || string.IsNullOrWhiteSpace(r.IPAddress) || FunctionNetwork.CanIpForGatewayByInterface(r.IPAddress)).Select(r => new ControllerGatewayEntryViewModel(r))));
            if (gateways.Value.Count > 0)
            {
                LAN1Gateway = gateways.Value.ElementAt(0);
            }
            if (gateways.Value.Count > 1)
            {
                LAN2Gateway = gateways.Value.ElementAt(1);
            }
            if (gateways.Value.Count > 2)
            {
                LAN3Gateway = gateways.Value.ElementAt(2);
            }
            // Assigning through Routes cleans up any earlier routes view model before the new one
            // replaces it.
            Routes = new PageViewModels.Communication.ControllerRoutesConfigViewModel(_kp);
            RefreshProtocolTypes();
            // Unlike countLans, QNX is not capped here, so up to all LANs get view models; only a
            // KPR with several LANs is cut to one.
            var countInterfaceLAN = (OnlyOneLan && lans.Count() > 1) ? 1 : lans.Count();
            var lanInterfaces = new ObservableCollection<LanCommunicationKpConfigViewModel>();
            for (int i = 0; i < countInterfaceLAN; i++)
            {
                var lan = lans.ElementAt(i);
                bool useSMControllerAddress;
                Model.KP.ControllerKPR01M asKPRController;
                // For a KPR, the flag is true only when a single interface is built and the
                // controller reports more than one LAN; for other controllers it is always true.
                useSMControllerAddress = _kp.IsKPRControllerType(out asKPRController) ? countInterfaceLAN == 1 && asKPRController.CountLAN > 1 : true;
                var lanConfigVM = new LanCommunicationKpConfigViewModel(lan, _kit, useSMControllerAddress);
                // Default values are checked right after construction, before the view model is
                // added and bound.
                lanConfigVM.CheckByDefaultValues();
                lanInterfaces.Add(lanConfigVM);
                // Each LAN view model reports DHCP toggles here, so DHCP names can be refreshed
                // and raised again.
                lanConfigVM.OnDhcpActivityChanged += LanCommunication_OnDhcpActivityChanged;
            }
            // The Lazy is replaced as a whole, so Dispose's IsValueCreated check refers to the set
            // built by this call.
            _lanInterfaces = new Lazy<ObservableCollection<LanCommunicationKpConfigViewModel>>(() => lanInterfaces);

            #region EthernetOperatingMode
            // Only a KPR on Linux gets operating mode names; on other devices the dictionary keeps
            // whatever it held before, or stays null.
            if (IsKPROnLinux)
            {
                if (ETHOperatingModes != null)
                {
                    ETHOperatingModes.Clear();
                }
                else
                {
                    ETHOperatingModes = new Dictionary<ETH_OperatingMode, string>();
                }
                ETHOperatingModes[ETH_OperatingMode.Off] = "Ethernet 1";
                ETHOperatingModes[ETH_OperatingMode.LAN_2] = "Ethernet 1, Ethernet 2";
                ETHOperatingModes[ETH_OperatingMode.LAN_2_Only]  = "Ethernet 2";
                ETHOperatingModes[ETH_OperatingMode.RING] = "Ring version 1.0";
                ETHOperatingModes[ETH_OperatingMode.RING_Begin_1] = "Ring version 2.0";
            }
            #endregion
        }

        void Subscribe()
        {
            // The messenger registration rebuilds the view when a configuration read completes;
            // Unsubscribe removes each subscription made here, and RefreshView runs them in that
            // order.
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
            if (_kp != null)
            {
                _kp.ChangedOSType += Physical_ChangedOSType;
            }
            // TMPData may be absent, in which case connection status changes are not tracked.
            if (_kp?.TMPData != null)
            {
                _kp.TMPData.ConnectionAvailabilityChanged += TMPData_ConnectionAvailabilityChanged;
            }
            if (SoftwareParam != null)
            {
                SoftwareParam.Changed += Software_Changed;
            }
            if (ConnectionTypeParam != null)
            {
                ConnectionTypeParam.Changed += ConnectionTypeParam_Changed;
            }
            if (TypeProtocolParam != null)
            {
                TypeProtocolParam.Changed += TypeProtocolParam_Changed;
            }
            if (ModeConnect != null)
            {
                ((IPropertyBaseEvents)ModeConnect).Changed += ModeConnect_Changed;
            }
        }

        /// <summary>
        /// Must mirror Subscribe, detaching each handler from the same objects; both read the same
        /// properties, so they only pair if those still return the same instances.
        /// </summary>
        void Unsubscribe()
        {
            MessengerInstance.Unregister<ReadCompletedMessage>(this, OnConfigReaded);
            if (_kp != null)
            {
                _kp.ChangedOSType -= Physical_ChangedOSType;
            }
            if (_kp?.TMPData != null)
            {
                _kp.TMPData.ConnectionAvailabilityChanged -= TMPData_ConnectionAvailabilityChanged;
            }
            if (SoftwareParam != null)
            {
                SoftwareParam.Changed -= Software_Changed;
            }
            if (ConnectionTypeParam != null)
            {
                ConnectionTypeParam.Changed -= ConnectionTypeParam_Changed;
            }
            if (TypeProtocolParam != null)
            {
                TypeProtocolParam.Changed -= TypeProtocolParam_Changed;
            }
            if (ModeConnect != null)
            {
                ((IPropertyBaseEvents)ModeConnect).Changed -= ModeConnect_Changed;
            }
        }

        /// <summary>
        /// Full rebuild: Cleanup unsubscribes and cleans child view models, Init builds them again,
        /// and then every dependent property is raised so the bindings pick up the new objects.
        /// </summary>
        void RefreshView()
        {
            Cleanup();
            Init();
            this.RaisePropertyChanged(() => this.TypeProtocol);
            this.RaisePropertyChanged(() => this.IsTCPConnection);
            this.RaisePropertyChanged(() => this.IsVisibleModeTCPConnection);
            this.RaisePropertyChanged(() => this.IsNonTCPConnection);
            this.RaisePropertyChanged(() => this.RingSettingsVer1Visible);
            this.RaisePropertyChanged(() => this.RingId);
            this.RaisePropertyChanged(() => this.RingSettingsVer2Visible);
            this.RaisePropertyChanged(() => this.IsMainInRing);
            this.RaisePropertyChanged(() => this.MulticastPeriod);
            this.RaisePropertyChanged(() => this.PortReadMode);
            this.RaisePropertyChanged(() => this.IsVisibleGatewayByLANs);
            this.RaisePropertyChanged(() => this.LAN1Gateway);
            this.RaisePropertyChanged(() => this.LAN2Gateway);
            this.RaisePropertyChanged(() => this.LAN3Gateway);
            this.RaisePropertyChanged(() => this.LAN1GatewayNetGate);
            this.RaisePropertyChanged(() => this.LAN2GatewayNetGate);
            this.RaisePropertyChanged(() => this.LAN3GatewayNetGate);
            this.RaisePropertyChanged(() => this.FullMAC1);
            this.RaisePropertyChanged(() => this.FullMAC2);
            this.RaisePropertyChanged(() => this.FullMAC3);

            this.RaisePropertyChanged(() => this.LanInterfaces);
            this.RaisePropertyChanged(() => this.CanViewLan1);
            this.RaisePropertyChanged(() => this.CanViewLan2);
            this.RaisePropertyChanged(() => this.CanViewLan3);

            this.RaisePropertyChanged(() => this.NameLan1);
            this.RaisePropertyChanged(() => this.NameLan2);
            this.RaisePropertyChanged(() => this.NameLan3);

            this.RaisePropertyChanged(() => this.Lan1CommunicationKpConfig);
            this.RaisePropertyChanged(() => this.Lan2CommunicationKpConfig);
            this.RaisePropertyChanged(() => this.Lan3CommunicationKpConfig);

            // These lambdas are only inspected for a property name and not run, so a null LAN view
            // model does not throw here.
            this.RaisePropertyChanged(() => this.Lan1CommunicationKpConfig.DhcpActive);
            this.RaisePropertyChanged(() => this.Lan2CommunicationKpConfig.DhcpActive);
            this.RaisePropertyChanged(() => this.Lan3CommunicationKpConfig.DhcpActive);

            this.RaisePropertyChanged(() => this.Lan1CommunicationKpConfig.DhcpName);
            this.RaisePropertyChanged(() => this.Lan2CommunicationKpConfig.DhcpName);
            this.RaisePropertyChanged(() => this.Lan3CommunicationKpConfig.DhcpName);

            this.RaisePropertyChanged(() => this.Lan1CommunicationKpConfig.IsAvailableIPAddressEditing);
            this.RaisePropertyChanged(() => this.Lan2CommunicationKpConfig.IsAvailableIPAddressEditing);
            this.RaisePropertyChanged(() => this.Lan3CommunicationKpConfig.IsAvailableIPAddressEditing);

            this.RaisePropertyChanged(() => this.Lan1CommunicationKpConfig.SelectedIpConfigEntry);
            this.RaisePropertyChanged(() => this.Lan2CommunicationKpConfig.SelectedIpConfigEntry);
            this.RaisePropertyChanged(() => this.Lan3CommunicationKpConfig.SelectedIpConfigEntry);

            this.RaisePropertyChanged(() => this.LAN1AdditionalIPConfig);
            this.RaisePropertyChanged(() => this.LAN2AdditionalIPConfig);
            this.RaisePropertyChanged(() => this.LAN3AdditionalIPConfig);

            this.RaisePropertyChanged(() => this.LAN1IPConfig);
            this.RaisePropertyChanged(() => this.LAN2IPConfig);
            this.RaisePropertyChanged(() => this.LAN3IPConfig);

            this.RaisePropertyChanged(() => this.LAN1MainIpAddressProperty);
            this.RaisePropertyChanged(() => this.LAN2MainIpAddressProperty);
            this.RaisePropertyChanged(() => this.LAN3MainIpAddressProperty);

            this.RaisePropertyChanged(() => this.LAN1MainIpAddress);
            this.RaisePropertyChanged(() => this.LAN2MainIpAddress);
            this.RaisePropertyChanged(() => this.LAN3MainIpAddress);

            this.RaisePropertyChanged(() => this.LAN1MainIpAddressMask);
            this.RaisePropertyChanged(() => this.LAN2MainIpAddressMask);
            this.RaisePropertyChanged(() => this.LAN3MainIpAddressMask);

            this.RaisePropertyChanged(() => this.DeviceOnQNX);
            this.RaisePropertyChanged(() => this.DeviceOnLinux);
            this.RaisePropertyChanged(() => this.IsKPROnLinux);
            this.RaisePropertyChanged(() => this.RingSettingsVer1Visible);
            this.RaisePropertyChanged(() => this.RingSettingsVer2Visible);
            this.RaisePropertyChanged(() => this.IsMainInRing);

            this.RaisePropertyChanged(() => this.Routes);

            this.RaisePropertyChanged(() => this.DefaultGateways);
            this.RaisePropertyChanged(() => this.DefaultGateway);
            this.RaisePropertyChanged(() => this.SecondDefaultGateway);
            this.RaisePropertyChanged(() => this.IsVisibleCommonDefaultGateway);
            this.RaisePropertyChanged(() => this.IsVisibleSecondDefaultGateway);
            this.RaisePropertyChanged(() => this.IsNonVisibleSecondDefaultGateway);
        }

        /// <summary>
        /// Lighter refresh than RefreshView: raises only the protocol, software and connection type
        /// properties without rebuilding view models.
        /// </summary>
        void Refresh()
        {
            this.RaisePropertyChanged(() => this.TypeProtocol);
            this.RaisePropertyChanged(() => this.SoftwareTypeName);
            this.RaisePropertyChanged(() => this.TimeDataConnectionStatusName);
            this.RaisePropertyChanged(() => this.IsIEC101Connection);
            this.RaisePropertyChanged(() => this.IsEthernetConnection);
            this.RaisePropertyChanged(() => this.FirstIpVisible);
            this.RaisePropertyChanged(() => this.SecondIpVisible);
        }

        /// <summary>
        /// Raises only the connection status properties; called whenever TMPData reports an
        /// availability change.
        /// </summary>
        void RefreshAvailabilityInfoData()
        {
            this.RaisePropertyChanged(() => this.ConnectionStatus);
            this.RaisePropertyChanged(() => this.ConnectionExists);
            this.RaisePropertyChanged(() => this.ConnectionStatusName);
            this.RaisePropertyChanged(() => this.IsTimeDataConnectionStatusExist);
            this.RaisePropertyChanged(() => this.TimeDataConnectionStatusName);
        }
        #endregion

        #region Event handlers

        void Software_Changed(object sender, ParameterChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// An OS change alters LAN counts, protocol filtering and mode options, so this handler
        /// rebuilds the whole view.
        /// </summary>
        void Physical_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            Refresh();
            RefreshView();
        }

        void ConnectionTypeParam_Changed(object sender, ParameterChangedEventArgs e)
        {
            Refresh();
        }

        void TypeProtocolParam_Changed(object sender, ParameterChangedEventArgs e)
        {
            Refresh();
        }

        void TMPData_ConnectionAvailabilityChanged(object sender, ConnectionAvailabilityEventArgs e)
        {
            RefreshAvailabilityInfoData();
        }

        private void LanCommunication_OnDhcpActivityChanged(object source, DhcpActivityEventArgs e)
        {
            // DHCP names are refreshed only when the user turns DHCP on, not while a read sets the
            // flags; the DHCP names for all three LANs are raised either way.
            if (!_onReadSettings && e.DhcpActivity)
            {
                _kp.RefreshDHCPName();
            }
            this.RaisePropertyChanged(() => this.Lan1CommunicationKpConfig.DhcpName);
            this.RaisePropertyChanged(() => this.Lan2CommunicationKpConfig.DhcpName);
            this.RaisePropertyChanged(() => this.Lan3CommunicationKpConfig.DhcpName);
        }

        void OnConfigReaded(ReadCompletedMessage obj)
        {
            // A completed configuration read rebuilds everything so the view shows the values just
            // read.
            RefreshView();
        }
        #endregion
    }
}
