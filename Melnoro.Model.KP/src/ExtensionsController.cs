/*
 * Gathers candidate IP addresses for a controller, one polling kit at a time. Each kit gets the
 * default LAN addresses, limited by the Ethernet port count from the probed capabilities, followed
 * by that kit's configured addresses that pass validation. AllAvailableHosts merges both kits into
 * a set so that shared defaults appear only once.
 */
using System.Collections.Generic;
using System.Linq;

using Grid;

using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.KP
{
	public static class ExtensionsController
	{
		public static IEnumerable<string> AllAvailableHosts(this Controller kp)
		{
			// Обязательно добавляем ip-адреса по умолчанию

			HashSet<string> set = new HashSet<string>();

			// The loop relies on FirstDevice and SecondDevice being consecutive enum values.
			for (KitNumber kit = KitNumber.FirstDevice; kit <= KitNumber.SecondDevice; kit++)
			{
				IEnumerable<string> hosts = kp.AvailableHostsBy(kit);

				if (hosts.IsNullOrEmpty())
				{
					continue;
				}

				foreach (string ipAddress in hosts)
				{
					set.Add(ipAddress);
				}
			}

			return set;
		}


		public static IEnumerable<string> AvailableHostsBy(this Controller kp, KitNumber kit)
		{
			List<string> ipAddressList = new List<string>();

			CapabilitiesController capabilitesController = kp.ProbeCapabilities();

			int totalEthernetTx = capabilitesController.TotalEthernetTX();

			// Empty capabilities mean the port count is unknown, so every default address is
			// offered.
			if (capabilitesController.IsEmpty())
			{
				// В случае неопределенности берем значения по умолчанию
				totalEthernetTx = FunctionNetwork.DefaultIpByLAN.Length;
			}

			// The count is capped by both limits; for example, four ports and two defaults give
			// two addresses.
			for (int i = 0; i < totalEthernetTx && i < FunctionNetwork.DefaultIpByLAN.Length; i++)
			{
				ipAddressList.Add(FunctionNetwork.DefaultIpByLAN[i]);
			}

			switch (kit)
			{
			// Addresses that fail validation are dropped. A kit value other than the two handled
			// gets only the defaults.
			case KitNumber.FirstDevice:
				// 1-й комплект опроса
				if (kp != null && kp.IpAddresses != null)
				{
					ipAddressList.AddRange(kp.IpAddresses
						.Where(ip => FunctionNetwork.IsValidIPAddress(ip)));
				}

				break;
			case KitNumber.SecondDevice:
				// 2-й комплект опроса
				if (kp != null && kp.IpAddressesMp2 != null)
				{
					ipAddressList.AddRange(kp.IpAddressesMp2
						.Where(ip => FunctionNetwork.IsValidIPAddress(ip)));
				}

				break;
			}

			return ipAddressList;
		}
	}
}
