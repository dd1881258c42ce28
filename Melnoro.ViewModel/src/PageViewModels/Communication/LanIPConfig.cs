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
    public struct LanIPConfig : ILanIPConfig
    {
        /// <summary>
        /// Calling this() initializes the auto-property backing field before its setter runs, which
        /// older C# versions require in struct constructors.
        /// </summary>
        public LanIPConfig(string ip)
            : this()
        {
            IpAddressWithShortMask = ip;
        }

        public string IpAddressWithShortMask { get; set; }

        public string IpAddressWithMask
        {
            get
            {
                // The long mask is derived from the short prefix. If it comes back empty, only the
                // bare address is returned, with no slash.
                string mask = FunctionNetwork.LongNetmaskFromFullIpAddress(IpAddressWithShortMask, string.Empty);
                return FunctionNetwork.GetOnlyIpAddress(IpAddressWithShortMask) + (string.IsNullOrEmpty(mask) ? string.Empty : "/" + mask);
            }
        }
        public string IpAddress
        {
            get { return FunctionNetwork.GetOnlyIpAddress(IpAddressWithShortMask); }
            set
            {
                // An invalid address is ignored and the stored value stays the same. A valid one
                // keeps the current prefix.
                if (!FunctionNetwork.IsValidIPAddress(value))
                    return;
                string configMask = FunctionNetwork.CreateFullIpAddress(value, IpAddressMask, string.Empty);
                IpAddressWithShortMask = configMask;
            }
        }
        public byte IpAddressMask
        {
            get { return FunctionNetwork.ShortNetmaskValueFromFullIpAddress(IpAddressWithShortMask); }
            set
            {
                string configMask = FunctionNetwork.CreateFullIpAddress(IpAddressWithShortMask, value, string.Empty);
                IpAddressWithShortMask = configMask;
            }
        }
        /// <summary>
        /// The setter discards writes, so the default entry always reports itself active.
        /// </summary>
        public bool Activity { get { return true; } set { } }
        public IPropertyBase IpAddressProperty { get { return null; } }
        public ICommand ClearIpAddressCommand { get { return null; } }
        public bool IsDefault { get { return true; } }
    }
}
