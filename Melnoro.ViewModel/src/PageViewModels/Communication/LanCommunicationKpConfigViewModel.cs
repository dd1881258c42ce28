/*
 * Presents one LAN interface as seen from one kit, the first or the second device. Each read and
 * write goes to either the plain or the MP2 variant of a model property, chosen by that kit. The
 * constructor wraps the interface's full and additional IP configs in LanIpConfigEntryViewModel
 * collections and watches the main IP config's address. Address changes on the main config, and on
 * entries hooked by CheckByDefaultValues, are rolled back when the new value matches a reserved
 * default address. DHCP toggles raise OnDhcpActivityChanged and refresh the properties that depend
 * on them.
 */
namespace Melnoro.ViewModel.PageViewModels.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using IKPBasis;
    using Melnoro.Model.KP.Interfaces;
    using Thread.Utils;

    /// <summary>
    /// Carries the kit-specific DHCP state, read back from the model after DhcpActive was set.
    /// </summary>
    public class DhcpActivityEventArgs : EventArgs
    {
        public bool DhcpActivity;
    }

    public class LanCommunicationKpConfigViewModel : ViewModelBase
    {
        #region Constants
        public static Regex IpAddressDefaultRegEx = new Regex(IpAddressDefaultRegExPattern);
        public const string IpAddressDefaultRegExPattern = @"^((10\.0\.0\.10)|(10\.1\.0\.10)|(10\.2\.0\.10)|(10\.3\.0\.10))$";
        #endregion

        #region Fields

        private readonly InterfaceLAN _lan;
        private readonly KitNumber _kit;
        private readonly bool _canChangeActivity;
        private readonly ObservableCollection<LanIpConfigEntryViewModel> _ipSettings;
        private readonly ObservableCollection<LanIpConfigEntryViewModel> _additionalIpSettings;
        private readonly IpConfig _mainIPConfig;
        private LanIpConfigEntryViewModel _selectedIpConfigEntry;

        private readonly RelayCommand _removeSelectedIpConfigEntryCommand;
        private readonly RelayCommand _addNewIpConfigEntryCommand;
        #endregion

        #region Constructors

        /// <summary>
        /// A null lan throws ArgumentNullException. The main IP config may be null, and then its
        /// address gets no default-value guard. Both DHCP properties, when present, feed the same
        /// handler.
        /// </summary>
        public LanCommunicationKpConfigViewModel(InterfaceLAN lan, KitNumber kit, bool canChangeActivity = true)
        {
            if (lan == null)
            {
                throw new ArgumentNullException("lan");
            }

            _lan = lan;
            _kit = kit;
            _canChangeActivity = canChangeActivity;
            var ipConfigs = _lan.GetAllConfigIp(this._kit);

            _ipSettings =
                new ObservableCollection<LanIpConfigEntryViewModel>(
                    ipConfigs.Select(ip => new LanIpConfigEntryViewModel(_lan, ip)));

            var additionalConfigs = _lan.GetAdditionalConfigIp(this._kit);

            _additionalIpSettings =
                new ObservableCollection<LanIpConfigEntryViewModel>(
                    additionalConfigs.Select(ip => new LanIpConfigEntryViewModel(_lan, ip)));

            _mainIPConfig = _lan.GetMainIpConfig(this._kit);
            if (_mainIPConfig != null) _mainIPConfig.IPAddressProperty.Changed += IPAddressMainProperty_Changed;


            if (_lan?.DhcpProperty != null) _lan.DhcpProperty.Changed += DhcpProperty_Changed;
            if (_lan?.DhcpMP2Property != null) _lan.DhcpMP2Property.Changed += DhcpProperty_Changed;
        }

        private void DhcpProperty_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            this.RaisePropertyChanged(() => this.DhcpActive);
        }

        /// <summary>
        /// The loop starts at index 1, so the first entry of IpSettings gets no default-address
        /// guard. Every later non-null entry gets the rollback handler.
        /// </summary>
        public void CheckByDefaultValues()
        {
            for (var i = 1; i < this._ipSettings.Count(); i++)
            {
                var item = this._ipSettings.ElementAt(i);
                if (item == null) continue;

                item.IpAddressProperty.Changed += this.IpAddress_Changed;
            }
        }

        public bool IsDefaultValue(string ipAddr)
        {
            return IpAddressDefaultRegEx.IsMatch(ipAddr);
        }

        private void IpAddress_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            var addr = e.NewValue;
            if (IsDefaultValue(addr.ToString()))
            {
                e.Property.Value = e.OldValue;
            }
        }
        private void IPAddressMainProperty_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            var addr = e.NewValue;
            if (IsDefaultValue(addr.ToString()))
            {
                e.Property.Value = e.OldValue;
            }
        }
        public bool Activity
        {
            get
            {
                return _kit.IsSecond() ? _lan.ActivityMP2 : _lan.Activity;
            }
            set
            {
                // Switching off is ignored unless another LAN remains. On a ControllerKPR01M,
                // CountLAN must be above 1. On other controllers, another interface must be active
                // for this kit. For example, with two interfaces and the other one inactive,
                // setting false does nothing.
                if (!value)
                {
                    var anyActive = _lan.Controller.InterfacesLan().Where(l => l != _lan && (_kit.IsSecond() ? l.ActivityMP2 : l.Activity)).Any();
                    var r101 = this._lan.Controller as Melnoro.Model.KP.ControllerKPR01M;
                    if (!(r101 != null ? r101.CountLAN > 1 : anyActive))
                    {
                        return;
                    }
                }

                if (_kit.IsSecond())
                {
                    _lan.ActivityMP2 = value;
                }
                else
                {
                    _lan.Activity = value;
                }
            }
        }

        public bool EditableActivity
        {
            get { return _canChangeActivity; }
        }

        public string Name
        {
            get { return _lan?.Name; }
        }

        public string TypeReserveName
        {
            // Falls back to the No resource text when the interface has no reserve mode or that
            // mode has no description.
            get { return _lan?.ModeReserve?.ValueDescription ?? global::Common.Strings.Properties.Resources.No; }
        }

        public bool IsAvailableIPAddressEditing
        {
            get { return !DhcpActive; }
        }

        public bool DhcpActive
        {
            get
            {
                return _kit.IsSecond() ? _lan.DhcpActiveMP2 : _lan.DhcpActive;
            }
            set
            {
                // Setting the current value returns early, so neither the event nor the
                // notifications fire.
                if ((_kit.IsSecond() ? _lan.DhcpActiveMP2 : _lan.DhcpActive) == value)
                {
                    return;
                }
                if (_kit.IsSecond())
                {
                    _lan.DhcpActiveMP2 = value;
                }
                else
                {
                    _lan.DhcpActive = value;
                }

                // The event carries the value read back from the model.
                // IsAvailableIPAddressEditing is re-raised with DhcpActive because it is its
                // negation.
                var dhcpActivityChanged = OnDhcpActivityChanged;
                dhcpActivityChanged?.Invoke(this, new DhcpActivityEventArgs { DhcpActivity = _kit.IsSecond() ? _lan.DhcpActiveMP2 : _lan.DhcpActive });

                RaisePropertyChanged(() => DhcpActive);
                RaisePropertyChanged(() => DhcpName);
                RaisePropertyChanged(() => IsAvailableIPAddressEditing);
            }
        }

        public string DhcpName
        {
            get
            {
                return _kit.IsSecond() ? _lan.DhcpNameMP2 : _lan.DhcpName;
            }
            set
            {
                if (_kit.IsSecond())
                {
                    _lan.DhcpNameMP2 = value;
                }
                else
                {
                    _lan.DhcpName = value;
                }
                RaisePropertyChanged(() => DhcpName);
            }
        }

        public string MAC
        {
            get
            {
                // Only KitNumber.FirstDevice reads MACAddress. Any other kit value reads
                // MACAddressMP2, unlike the IsSecond checks used elsewhere in this class.
                return _kit == KitNumber.FirstDevice ? _lan.MACAddress : _lan.MACAddressMP2;
            }
        }

        public IEnumerable<LanIpConfigEntryViewModel> IpSettings { get { return _ipSettings; } }
        public IEnumerable<LanIpConfigEntryViewModel> AdditionalIpSettings { get { return _additionalIpSettings; } }

        public IpConfig MainIPConfig { get { return _mainIPConfig; } }
        public LanIpConfigEntryViewModel SelectedIpConfigEntry
        {
            get
            {
                return _selectedIpConfigEntry;
            }
            set
            {
                // Assigning the same instance is skipped, so no redundant change notification is
                // raised.
                if (_selectedIpConfigEntry == value)
                {
                    return;
                }
                _selectedIpConfigEntry = value;
                RaisePropertyChanged(() => SelectedIpConfigEntry);
            }
        }

        private bool CanAddNewIpConfigEntry()
        {
            // This is true while IpSettings holds fewer entries than the interface's MaxCountIp.
            // With a limit of 4 and 4 entries, no more can be added.
            return _ipSettings.Count < _lan.MaxCountIp();
        }

        #region Events

        public delegate void DhcpActivityChangedHandler(object source, DhcpActivityEventArgs e);

        public event DhcpActivityChangedHandler OnDhcpActivityChanged;

        #endregion
        #endregion
    }
}
