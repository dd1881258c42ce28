using System;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Function.KP;
using Melnoro.Model.KP.Controllers;

using Melnoro.IKPBasis.KP;

namespace Melnoro.ViewModel.PageViewModels.Nets
{
	public class HotReserveMainConfigViewModel : ViewModelBase
	{
		private readonly HotReserveMainConfig _config;

		public HotReserveMainConfigViewModel(HotReserveMainConfig config)
		{
			_config = config;
		}

		public int Identifier => _config?.Identifier ?? -1;

		public bool Activity
		{
			// Derived from the combined address, so clearing the host also turns Activity off.
			get { return !String.IsNullOrWhiteSpace(IpAddressWithMask); }

			set
			{
				IpAddressWithMask = value ? "0.0.0.0/24" : String.Empty;
				RaisePropertyChanged(() => Activity);
			}
		}

		public string IpAddressHintStr
		{
			get
			{
				var mask = FunctionNetwork.LongNetmaskFromFullIpAddress(IpMask, String.Empty);
				return FunctionNetwork.GetOnlyIpAddress(IpAddress) + ((String.IsNullOrEmpty(mask)) ? String.Empty : "/" + mask);
			}
		}

		public string IpAddressWithFullMask
		{
			get
			{
				return FunctionNetwork.GetOnlyIpAddress(IpAddress) + ((String.IsNullOrEmpty(IpMask)) ? String.Empty : "/" + IpMask);
			}
		}

		public string IpAddressWithMask
		{
			get
			{
				// "/24" is passed only when the host is non-blank, so an empty host gives no mask
				// suffix.
				return FunctionNetwork.CreateFullIpAddress(IpAddress, IpMask, String.IsNullOrWhiteSpace(IpAddress) ? String.Empty : "/24");
			}

			set
			{
				if (_config == null)
					return;

				_config.Host = FunctionNetwork.GetOnlyIpAddress(value);
				// A blank host clears the mask; otherwise the mask comes from the value, with "24"
				// as the fallback.
				_config.Mask = String.IsNullOrWhiteSpace(_config.Host) ? String.Empty : FunctionNetwork.GetOnlyMask(value, "24");

				RaisePropertyChanged(() => IpAddressWithMask);
				RaisePropertyChanged(() => IpAddressWithFullMask);
				RaisePropertyChanged(() => IpAddressHintStr);
				RaisePropertyChanged(() => Activity);
			}
		}

		public string IpAddress => _config == null ? String.Empty : _config.Host;

		public string IpMask => _config == null ? String.Empty : _config.Mask;

		public IPropertyBase LanProperty => _config?.Properties?.ChannelNumber;

		public KP_Interface LanInterface
		{
			get
			{
				// The channel number is a 1-based offset from IL_LAN_FIRST: channel 1 maps to
				// IL_LAN_FIRST and channel 2 to the next interface. Any result that IsLAN rejects,
				// including the one from a missing value, falls back to IL_LAN_FIRST.
				var lan = KP_Interface.IL_LAN_FIRST - 1 + LanProperty.Get(-1);
				return (KP_InterfaceConsts.IsLAN(lan)) ? lan : KP_Interface.IL_LAN_FIRST;
			}
		}

		public string LanInterfaceName => KP_InterfaceConsts.GetName(LanInterface);

	}
}
