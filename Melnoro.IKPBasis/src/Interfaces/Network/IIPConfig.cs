/*
 * Contract for an IP address setting: a settable IPAddress, a read-only IpAddressOnly and a
 * PropertiesChanged event.
 */
using System;

namespace Melnoro.IKPBasis.Interfaces.Network
{
    /// <summary>
    /// Описатель свойств IP-адреса
    /// </summary>
    public interface IIPConfig
    {
        event EventHandler PropertiesChanged;

        string IPAddress { get; set; }
        string IpAddressOnly { get; }
    }
}
