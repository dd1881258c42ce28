/*
 * View model for one editable IP entry of a LAN interface. It reads and writes the address through
 * the IpConfig entry's IPAddress string in short-mask form. The address-only, prefix and long-mask
 * forms are views of that one string, converted by FunctionNetwork. A change on the LAN interface
 * or on the entry's address property marks the service view model changed and re-raises every
 * derived property. Cleanup removes both subscriptions.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Grid;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using Melnoro.Function.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels.Service;
using MelnoroCommand = Melnoro.Model.Services.MelnoroCommand;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public class LanIpConfigEntryViewModel : ViewModelBase, ILanIPConfig
    {
        public const string IpAddressRegExPattern = @"^(25[0-5]|2[0-4][0-9]|[0-1][0-9]{2}|[0-9]{2}|[0-9])(\.(25[0-5]|2[0-4][0-9]|[0-1][0-9]{2}|[0-9]{2}|[0-9])){3}$";
        public static readonly Regex IpAddressRegEx = new Regex(IpAddressRegExPattern);

        private readonly InterfaceLAN _lan;
        private readonly IpConfig _ipConfigEntry;

        public LanIpConfigEntryViewModel(InterfaceLAN lan, IpConfig ipConfigEntry)
        {
            _lan = lan;
            _ipConfigEntry = ipConfigEntry;

            _lan.PropertiesChanged += Lan_PropertiesChanged;
            // Edits made through the entry's address property refresh this view model too, not
            // only changes at the interface level.
            IpAddressProperty.Changed += Lan_PropertiesChanged;
        }

        private void Lan_PropertiesChanged(object sender, EventArgs e)
        {
            ServiceLocator.Current.GetInstance<ServiceViewModel>().OnPropertyChanged();

            RaisePropertyChanged(() => IpAddressWithShortMask);
            RaisePropertyChanged(() => IpAddressWithMask);
            RaisePropertyChanged(() => IpAddressMask);
            RaisePropertyChanged(() => IpAddress);
            RaisePropertyChanged(() => Activity);
        }

        public override void Cleanup()
        {
            _lan.PropertiesChanged -= Lan_PropertiesChanged;
            IpAddressProperty.Changed -= Lan_PropertiesChanged;
            base.Cleanup();
        }

        public IpConfig IpConfigEntry { get { return _ipConfigEntry; } }
        public bool IsDefault { get { return false; } }

        /// <summary>
        /// An entry is active exactly when its stored string is non-blank.
        /// </summary>
        public bool Activity
        {
            get { return !string.IsNullOrWhiteSpace(IpAddressWithShortMask); }
            set
            {
                IpAddressWithShortMask = value ? "0.0.0.0/24" : "";
                RaisePropertyChanged(() => IpAddressWithShortMask);
                RaisePropertyChanged(() => IpAddressWithMask);
            }
        }
        public IPropertyBase IpAddressProperty { get { return _ipConfigEntry.IPAddressProperty; } }


        public string IpAddressWithShortMask // 192.168.1.32/24
        {
            get { return _ipConfigEntry.IPAddress; }
            set { _ipConfigEntry.IPAddress = value; }
        }

        public string IpAddressWithMask // 192.168.1.32/255.255.255.0
        {
            get
            {
                string mask = FunctionNetwork.LongNetmaskFromFullIpAddress(IpAddressWithShortMask, string.Empty);
                return FunctionNetwork.GetOnlyIpAddress(IpAddressWithShortMask) + (string.IsNullOrEmpty(mask) ? string.Empty : "/" + mask);
            }
        }
        public string IpAddress // 192.168.1.32
        {
            get { return FunctionNetwork.GetOnlyIpAddress(IpAddressWithShortMask); }
            set
            {
                // A blank value is let through here and goes to CreateFullIpAddress with the
                // current prefix, whereas an invalid non-blank value is ignored.
                if (!FunctionNetwork.IsValidIPAddress(value) && !string.IsNullOrWhiteSpace(value))
                    return;
                string configMask = FunctionNetwork.CreateFullIpAddress(value, IpAddressMask, string.Empty);
                IpAddressWithShortMask = configMask;
            }
        }
        public byte IpAddressMask // 32
        {
            get { return FunctionNetwork.ShortNetmaskValueFromFullIpAddress(IpAddressWithShortMask); }
            set
            {
                // The new prefix is applied to the stored address. The entry string is the single
                // store, so every other form reflects it on the next read.
                string configMask = FunctionNetwork.CreateFullIpAddress(IpAddressWithShortMask, value, string.Empty);
                IpAddressWithShortMask = configMask;
            }
        }

        private ICommand _clearIpAddressCommand;
        public ICommand ClearIpAddressCommand 
        {
            get { return _clearIpAddressCommand ?? (_clearIpAddressCommand = new MelnoroCommand(ClearIpAddress)); }
        }
        private void ClearIpAddress()
        {
            // Does nothing when the entry has no address property; otherwise it clears through
            // that property rather than the entry string.
            if (IpAddressProperty == null)
                return;
            IpAddressProperty.Set(string.Empty);
        }
    }
}
