using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Melnoro.IKPBasis.Interfaces.Network
{
	/// <summary>
	/// Класс для работы с сетевыми интерфейсами, которые есть на ПК
	/// </summary>
	public static class NetworkInterfaceExtensions
	{
		/// <summary>
		/// Получить список доступных ip адресов, которые есть на данном ПК
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<string> AvailablePCHosts()
		{
			// Only adapters that are up and not loopback are listed.
			var netinterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(o => o.OperationalStatus == OperationalStatus.Up & o.NetworkInterfaceType != NetworkInterfaceType.Loopback);
			foreach (var nif in netinterfaces)
			{
				// Yields a header line "name:" followed by indented lines "  address (mask)" for
				// each IPv4 unicast address of that adapter.
				if (!string.IsNullOrWhiteSpace(nif.Name))
					yield return nif.Name + ":";

				foreach (var unicast in nif.GetIPProperties().UnicastAddresses.Where(o => o.Address.AddressFamily == AddressFamily.InterNetwork).Select(u => $"  {u.Address} ({u.IPv4Mask})"))
					yield return unicast;
			}
		}
	}
}
