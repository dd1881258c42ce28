/*
 * Wraps an object-model node that describes one IP route. It offers typed getters and setters,
 * each with a fallback default, plus a CIDR-like rendering of the address. Equality compares the
 * interface, address, gateway and metric values rather than the node.
 */
using System;
using Grid;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Controllers
{
	public class IpRoute
	{
		internal IpRoute(IObjectBase ip)
		{
			Object = ip;
		}

		public string IPAddress
		{
			// A node without an address reads as 10.0.0.10.
			get { return IPAddressProperty.Get("10.0.0.10"); }
			set { IPAddressProperty.Set(value); }
		}

		public string IPAddressExtended
		{
			get
			{
				// Splits the stored address into its plain address and netmask, and appends
				// "/netmask" only when a netmask comes back non-empty.
				string netmask = FunctionNetwork.LongNetmaskFromFullIpAddress(IPAddress, string.Empty);
				return FunctionNetwork.GetOnlyIpAddress(IPAddress) + (String.IsNullOrEmpty(netmask) ? string.Empty : "/" + netmask);
			}
		}

		public string Gateway
		{
			get { return NetGateProperty.Get(String.Empty); }
			set { NetGateProperty.Set(value); }
		}

		public ushort NetworkMetric
		{
			// The metric falls back to 1.
			get { return NetworkMetricProperty.Get((ushort)1); }
			set { NetworkMetricProperty.Set(value); }
		}

		public KP_Interface Iface
		{
			get { return InterfaceEthernetProperty.Get(KP_Interface.None); }
			set { InterfaceEthernetProperty.Set(value); }
		}

		public IPropertyBase IPAddressProperty
		{ 
			get { return Object[PropertyType.IPAddress]; }
		}
		public IPropertyBase NetGateProperty
		{ 
			get { return Object[PropertyType.NetGate]; }
		}
		public IPropertyBase NetworkMetricProperty
		{ 
			get { return Object[PropertyType.NetworkMetric]; }
		}

		public IPropertyBase InterfaceEthernetProperty
		{ 
			get { return Object[PropertyType.InterfaceEthernet]; }
		}

		public IObjectBase Object { get; private set; }

		#region Equals & ToString

		public override bool Equals(object obj)
		{
			return Equals(this, (IpRoute) obj);
		}

		public bool Equals(IpRoute x, IpRoute y)
		{
			// Two nulls are equal, and one null is unequal to anything. Otherwise the four route
			// values decide equality, and the underlying node is not compared.
			return (x == null && y == null) || 
					(x != null && y != null && 
					x.Iface == y.Iface && 
					x.IPAddress == y.IPAddress && 
					x.Gateway == y.Gateway && 
					x.NetworkMetric == y.NetworkMetric);
		}

		public override string ToString()
		{
			return Iface.ToString() + ": " + IPAddress + " metric(" + NetworkMetric + ")" + (Gateway.IsNullOrEmpty() ? string.Empty : " gw(" + Gateway + ")");

		}

		#endregion
	}
}
