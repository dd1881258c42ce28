/*
 * Exposes the IP address property of a wrapped network object as a string, with address-only and
 * mask-only views derived from it; writing the address stores it in the property and raises
 * PropertiesChanged for listeners.
 */
using System;
using Grid;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.Interfaces.Network;
using Thread.Utils;


namespace Melnoro.Model.KP.Interfaces
{
    public class IpConfig : IIPConfig
    {
        public event EventHandler PropertiesChanged;

        internal IpConfig(IObjectBase ip)
        {
            Object = ip;
        }

        public string IPAddress
        {
            // An unset property reads as an empty string.
            get => IPAddressProperty.Get("");
            set
            {
                IPAddressProperty.Set(value);
                // Raised after the store, so handlers already read the new value.
                SetPropertiesChangedEvent();
            }
        }

        public string IpAddressOnly => FunctionNetwork.GetOnlyIpAddress(IPAddress);

        /// <summary>
        /// Uses 24 as the mask when the address has no prefix length.
        /// </summary>
        public string MaskOnly => FunctionNetwork.GetOnlyMask(IPAddress, "24");

        public IPropertyBase IPAddressProperty => Object[IPrId.IP_ADDRESS];

        public IObjectBase Object { get; private set; }

        protected void SetPropertiesChangedEvent()
        {
            PropertiesChanged.Raise(EventArgs.Empty, this);
        }
    }
}
