/*
 * Contract for one LAN address setting: the address as text with or without a mask, the mask as a
 * byte, an activity flag, a clear command and a default check.
 */
using System.Windows.Input;
using Grid;
namespace Melnoro.ViewModel.PageViewModels.Communication
{
    public interface ILanIPConfig
    {
        string IpAddressWithShortMask { get; set; }
        string IpAddressWithMask { get; }
        string IpAddress { get; set; }
        byte IpAddressMask { get; set; }
        bool Activity { get; set; }
        IPropertyBase IpAddressProperty { get; }
        ICommand ClearIpAddressCommand { get; }

        bool IsDefault { get; }
    }
}
