/*
 * Translates a controller's network model to and from the shell-style net.conf file under
 * /KPR/BASE/CFG. ToModel loads the file and rebuilds the model's routes, per-LAN activity,
 * addresses, aliases, gateways and hot-reserve serial channel. When the file cannot be loaded, it
 * resets the model to defaults instead. FromModel copies the kit's interfaces, routes and common
 * default gateway into this object's public fields, then writes a header, each interface, the
 * hot-reserve parameters and the routes before saving. Interface keys carry the LAN number minus
 * one as a suffix, while alias and route keys use fixed 1-based slots whose unused entries are
 * written empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis;
using Melnoro.CfgFiles.Common;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Logic.KP;
using Melnoro.Function.KP;
using Melnoro.Strings;
using NLog;
using Melnoro.IKPBasis.KP;

// ReSharper disable InconsistentNaming
namespace Melnoro.CfgFiles.RAY.NetConf
{
	public class NetConf
	{
		/// <summary>
		/// Header key: ToModel stores its value in VersionFile, defaulting to 1 when the key is
		/// missing, and WriteCommon writes VersionConfig under it.
		/// </summary>
		private const string ExportVerNetConf = @"export VER_NET_CONF";
		private const string NameInterface = "INTERFACE";

		#region export params from net.conf
		/// <summary>
		/// Each prefix gets a numeric suffix appended: interface keys use the LAN number minus one,
		/// so LAN 1 reads "export IPADDR0", while route keys use a 1-based slot such as "export
		/// ROUTE_NET1".
		/// </summary>
		private const string ExportActInterface = @"export ACT_INTERFACE";
		private const string ExportInterface = @"export INTERFACE";
		private const string ExportIpaddr = @"export IPADDR";
		private const string ExportHostname = @"export HOSTNAME";
		private const string ExportGateway = @"export GATEWAY";
		private const string ExportGatewayInterface = @"export GATEWAYIF";
		private const string ExportNetmask = @"export NETMASK";
		private const string ExportGatewayMetric = @"export GATEWAY{0}_METRIC";
		private const string ExportRouteNet = @"export ROUTE_NET";
		private const string ExportRouteGw = @"export ROUTE_GW";
		private const string ExportRouteDev = @"export ROUTE_DEV";
		private const string ExportRouteMetric = @"export ROUTE_METRIC";
		/// <summary>
		/// These hot-reserve keys are written only when the controller supports hot reserve on
		/// Linux and has it available; only RS232_NUM is read back.
		/// </summary>
		private const string ExportRSIPMp1 = @"export RS_IP_MP1";
		private const string ExportRSIPMp2 = @"export RS_IP_MP2";
		private const string ExportRS232Num = @"export RS232_NUM";
		private const string ExportRS232Speed = @"export RS232_SPEED";

		#endregion

		/// <summary>
		/// Value stored under IPADDR{n} when the interface gets its address by DHCP; ReadInterface
		/// compares it with an exact, case-sensitive match.
		/// </summary>
		private const string IpAddrDhcp = "dhcp";
		private const int VersionConfig = 3;
		private const int MaxRoutes = 8;
		private const int MaxInterfaces = 3;
		/// <summary>
		/// Alias slots run from 1 to this value, matching the three extra hosts that ReadInterface
		/// and ClearModel create per interface.
		/// </summary>
		private const int MaxAliasIp = 3; // always >= 3, because we use 3 lines for net.conf
		public int VersionFile;
		public int TotalLan;
		/// <summary>
		/// When true, every written interface is marked "up" whatever its Activity flag; the
		/// constructor defaults it to true.
		/// </summary>
		public bool AlwaysEnabledLANs;
		/// <summary>
		/// FromModel fills only the list for the exported kit and clears the other one.
		/// </summary>
		public IList<InterfaceSettings> InterfacesMP1;
		public IList<InterfaceSettings> InterfacesMP2;
		public IList<RouteSettings> Routes;
		/// <summary>
		/// The one default route that WriteRoutes emits under the unsuffixed GATEWAY key; other
		/// default-gateway routes produce no key.
		/// </summary>
		public RouteSettings CommonDefaultGateway;

		public NetConf(bool alwaysEnabledLANs = true)
		{
			InterfacesMP1 = new List<InterfaceSettings>();
			InterfacesMP2 = new List<InterfaceSettings>();
			Routes = new List<RouteSettings>();
            AlwaysEnabledLANs = alwaysEnabledLANs;
		}

		/// <summary>
		/// Always returns true, whether the file was parsed or the model was reset by ClearModel.
		/// </summary>
		public bool ToModel(Controller kp, string dir, KitNumber kit)
		{
			string path = (dir).CombineWin("/KPR/BASE/CFG/net.conf");

            IniLinesWrapper netFile = new IniLinesWrapper();
			if (netFile.LoadFile(path))
			{
				VersionFile = netFile.ReadValue<int>(ExportVerNetConf, 1);

				Routes.Clear();
				// Existing model routes are dropped so that only routes found in the file remain;
				// ReadRoute skips slots whose ROUTE_NET is blank.
				LogicNetwork.RemoveAllRoute( kp );
				for ( int i = 1; i <= kp.Config.MaxCountRoutes(); i++ )
				{
					ReadRoute( kp, i, netFile );
				}
				// Materialized once, so the per-LAN gateway readers search the same arrays and set
				// Gateway on those route objects.
				var defaultGateways = LogicNetwork.GetDefaultGateways(kp).ToArray();
				var gatewaysByInterfaces = LogicNetwork.GetGatewaysByInterface(kp).ToArray();

				foreach(InterfaceLAN lan in kp.InterfacesLan( ))
				{
					ReadInterface( lan, netFile, kit );
					ReadGateway( defaultGateways, lan, netFile );
					ReadGatewayByInterface(gatewaysByInterfaces, lan, netFile);
				}
                ReadLinuxParameters(kp, netFile);
			}
			else
			{
				ClearModel(kp, kit);
			}

			return true;
		}

		/// <summary>
		/// Returns the single relative path it wrote.
		/// </summary>
		public IEnumerable<string> FromModel(Controller kp, string dir, KitNumber kit)
		{
			var logger = LogManager.GetCurrentClassLogger();
			logger.Info("Формируем файл /KPR/BASE/CFG/net.conf");

			IniLinesWrapper netFile = new IniLinesWrapper();

			// Kit values other than these two leave both interface lists unchanged.
			switch (kit)
			{
				case KitNumber.FirstDevice:
					InterfacesMP1 = LogicNetwork.GetLANInterfaces(kp, kit);
					InterfacesMP2.Clear();
					break;
				case KitNumber.SecondDevice:
					InterfacesMP2 = LogicNetwork.GetLANInterfaces(kp, kit);
					InterfacesMP1.Clear();
					break;
			}

			Routes = LogicNetwork.GetRoutes(kp);
			CommonDefaultGateway = LogicNetwork.GetCommonDefaultGateway(kp);

			WriteCommon(netFile);

			var dhcpOnInterface = new Dictionary<int, bool>();
			// Every kit except SecondDevice exports the MP1 list.
			var interfaceForRead = kit == KitNumber.SecondDevice ? InterfacesMP2 : InterfacesMP1;
			foreach (InterfaceSettings lan in interfaceForRead)
			{
				dhcpOnInterface[lan.Lan.Number()] = WriteInterface(lan, netFile);
			}
            WriteLinuxParameters(kp, netFile);
			WriteRoutes(dhcpOnInterface, netFile);

			netFile.SaveFile((dir).CombineWin("/KPR/BASE/CFG/net.conf"));

			return new[] { "/KPR/BASE/CFG/net.conf" };
		}

        private void ReadLinuxParameters(Controller kp, IniLinesWrapper netFile)
        {
            HotReserveConfig hotReserveConfig;
            // Without hot-reserve support the RS232 channel is left untouched; otherwise a missing
            // key yields channel 1.
            if(!kp.SupportHotReserveOnLinux() || !kp.HotReserveAvailable(out hotReserveConfig))
            {
                return;
            }

            hotReserveConfig.ChannelNumberRS = netFile.ReadValue<int>(ExportRS232Num, 1);
        }

		private void ReadInterface(InterfaceLAN lan, IniLinesWrapper netFile, KitNumber kit)
		{
			InterfaceSettings interfaceSettings = LogicNetwork.GetInterfaces(lan, kit);
			var numberLan = interfaceSettings.Iface.Number() - 1;
			// Any value other than "down", in any letter case, counts as active; this includes a
			// missing key.
			bool isActive = netFile.ReadValue(ExportActInterface + numberLan, "up").ToLower() != "down";
			if (kit.IsSecond())
			{
				lan.ActivityMP2 = isActive;
			}
			else
			{
				lan.Activity = isActive;
			}
			// Hosts are cleared first so the loop rebuilds the list in slot order: main address,
			// then aliases 1 to 3.
			lan.RemoveAllHosts(kit);
			// default config
			const int addConfigHostCount = 3;
			for (int i = 0; i <= addConfigHostCount; i++)
			{
				if(i == 0)
				{
					string hostname = netFile.ReadValue(ExportHostname + numberLan, string.Empty);
					// Only the first interface falls back to the unsuffixed HOSTNAME key, and only
					// when its suffixed key is blank.
					if(numberLan == 0 && string.IsNullOrWhiteSpace(hostname))
					{
						hostname = netFile.ReadValue(ExportHostname, string.Empty);
					}
					var ipStr = netFile.ReadValue(ExportIpaddr + numberLan, string.Empty);
					interfaceSettings.DhcpHostname = hostname;
					interfaceSettings.DhcpActive = ipStr == IpAddrDhcp;
					// With DHCP no main host is added and the netmask key is not read, so the list
					// holds only the three aliases.
					if (ipStr != IpAddrDhcp)
					{
						interfaceSettings.AddHost(kit, ipStr, netFile.ReadValue(ExportNetmask + numberLan, string.Empty));
					}
				}
				else
				{
					// Alias hosts are added even when their keys are blank, which keeps a fixed
					// number of alias entries per interface.
					interfaceSettings.AddHost(kit,
						netFile.ReadValue(string.Format("export IP{0}ADDR{1}", i, numberLan), string.Empty),
						netFile.ReadValue(string.Format("export IP{0}NETMASK{1}", i, numberLan), string.Empty));
				}
			}
		}

		/// <summary>
		/// Updates only a default-gateway route already bound to this LAN's selected interface. The
		/// unsuffixed GATEWAY key wins, and GATEWAY{n} is consulted only when that key is missing
		/// or equals the default.
		/// </summary>
		private void ReadGateway(RouteSettings[] routes, InterfaceLAN lan, IniLinesWrapper netFile)
		{
			var numberLan = lan.Number() - 1;
			var route = routes.FirstOrDefault(r => r.Iface == lan.SelectInterface);
			if (route != null)
			{
				var gateway = netFile.ReadValue(ExportGateway, FunctionNetwork.DefaultGateway);
				if (gateway == FunctionNetwork.DefaultGateway) // backward compatibility
				{
					gateway = netFile.ReadValue(ExportGateway + numberLan, FunctionNetwork.DefaultGateway);
				}
				route.Gateway = gateway;
			}
		}

		/// <summary>
		/// Uses the same lookup as ReadGateway but reads GATEWAYIF{n}; a missing key sets the
		/// gateway to FunctionNetwork.DefaultGateway.
		/// </summary>
		private void ReadGatewayByInterface(RouteSettings[] routes, InterfaceLAN lan, IniLinesWrapper netFile)
		{
			var numberLan = lan.Number() - 1;
			var route = routes.FirstOrDefault(r => r.Iface == lan.SelectInterface);
			if (route != null)
			{
				route.Gateway = netFile.ReadValue(ExportGatewayInterface + numberLan, FunctionNetwork.DefaultGateway);
			}
		}

		private void ReadRoute(Controller kp, int number, IniLinesWrapper netFile)
		{
			var destination = netFile.ReadValue(ExportRouteNet + number, string.Empty);
			if (!string.IsNullOrWhiteSpace(destination))
			{
				// The mask is taken from the destination text itself. Routes read here are bound
				// to KP_Interface.NotDefined, a missing gateway becomes DefaultGateway and a
				// missing metric becomes 1.
				LogicNetwork.AddRoute(kp, destination.CreateFullIpAddress(FunctionNetwork.GetOnlyMask(destination, string.Empty)), netFile.ReadValue(ExportRouteGw + number, FunctionNetwork.DefaultGateway),
					KP_Interface.NotDefined ).Metric = netFile.ReadValue<ushort>(ExportRouteMetric + number, 1); ;
			}
		}

		private void WriteCommon(IniLinesWrapper netFile)
		{
			// The alias and route totals are fixed constants rather than counts of entries used,
			// because unused slots are still written empty.
			netFile.WriteValue(ExportVerNetConf, VersionConfig);
			netFile.WriteValue("export TOTAL_ALIAS", MaxAliasIp);
			netFile.WriteValue("export TOTAL_ROUTE", MaxRoutes);
		}

        private void WriteLinuxParameters(Controller kp, IniLinesWrapper netFile)
        {
            HotReserveConfig hotReserveConfig;
            if(!kp.SupportHotReserveOnLinux() || !kp.HotReserveAvailable(out hotReserveConfig))
            {
                return;
            }

            // Both hot-reserve addresses are fixed literals, not taken from the model; channel and
            // baud rate come from the hot-reserve config and are written unquoted.
            netFile.WriteQuotesValue(ExportRSIPMp1, "10.98.76.1");
            netFile.WriteQuotesValue(ExportRSIPMp2, "10.98.76.2");
            netFile.WriteValue(ExportRS232Num, hotReserveConfig.ChannelNumberRS);
            netFile.WriteValue(ExportRS232Speed, hotReserveConfig.Baudrate);
        }

		/// <summary>
		/// Returns whether the interface uses DHCP; index tracks the next free alias slot.
		/// </summary>
		private bool WriteInterface(InterfaceSettings lan, IniLinesWrapper netFile)
		{
			var numberLan = lan.Iface.Number() - 1;

			// Only LAN 1 gets an INTERFACE0 key, whose value from NameEthernet is "eth0".
			if(numberLan == 0) // for backwards compatibility
			{
				netFile.WriteQuotesValue(ExportInterface + numberLan, NameEthernet(lan.Iface));
			}
			netFile.WriteQuotesValue(ExportActInterface + numberLan, AlwaysEnabledLANs || lan.Activity ? "up" : "down");

			bool tempDhcp = lan.DhcpActive;
			var index = 0;
			if (tempDhcp)
			{
				// ReSharper disable PossibleNullReferenceException
				netFile.WriteQuotesValue(ExportHostname + numberLan, lan.DhcpHostname);
				// In DHCP mode NETMASK{n} is not written at all, whereas the static branch writes
				// it even when it is empty.
				netFile.WriteQuotesValue(ExportIpaddr + numberLan, IpAddrDhcp);
				// With DHCP on, the alias numbering starts at IP1, because slot 0 holds "dhcp".
				// With a static address, slot 0 holds the main address, so aliases also start at IP1.
				index++;
			}
			else
			{
				netFile.WriteQuotesValue(ExportHostname + numberLan, string.Empty);
				index++;
				var mainIpConfig = lan.Lan.GetMainIpConfig(lan.Kit);
				// Without a main address both keys are still written empty.
				if (mainIpConfig != null)
				{
					netFile.WriteQuotesValue(ExportIpaddr + numberLan, mainIpConfig.IpAddressOnly);
					netFile.WriteQuotesValue(ExportNetmask + numberLan, mainIpConfig.MaskOnly);
				}
				else
				{
					netFile.WriteQuotesValue(ExportIpaddr + numberLan, string.Empty);
					netFile.WriteQuotesValue(ExportNetmask + numberLan, string.Empty);
				}
			}

			var alList = lan.Lan.GetAdditionalConfigIp(lan.Kit);
			if (!alList.IsNullOrEmpty())
			{
				// ReSharper disable once PossibleNullReferenceException
				foreach (var config in alList)
				{
                    // Aliases rejected by IsSkipIp or matched by HasHostName take no slot, so
                    // later aliases move down: with aliases A, skipped B and C, A goes to IP1 and
                    // C to IP2.
                    if (!FunctionNetwork.IsSkipIp(config.IpAddressOnly) && 
                        !FunctionNetwork.HasHostName(config.IpAddressOnly))
					{
						// Prepare additional IP
						netFile.WriteQuotesValue(string.Format("export IP{0}ADDR{1}", index, numberLan), config.IpAddressOnly);
						netFile.WriteQuotesValue(string.Format("export IP{0}NETMASK{1}", index, numberLan), config.MaskOnly);
						index++;
						// The last alias slot is now filled, so remaining aliases are dropped and
						// the reset loop is not needed.
						if (index > MaxAliasIp) {
							return tempDhcp;
						}
					}
				}
			}

			// Reset remaining additional IP
			for (; index <= MaxAliasIp; index++)
			{
				// Blanks the unused slots so every slot from 1 to MaxAliasIp appears in the
				// output; with one alias written, IP2 and IP3 are left empty.
				netFile.WriteQuotesValue(string.Format("export IP{0}ADDR{1}", index, numberLan), string.Empty);
				netFile.WriteQuotesValue(string.Format("export IP{0}NETMASK{1}", index, numberLan), string.Empty);
			}

			return tempDhcp;
		}

		/// <summary>
		/// Default-gateway and per-interface gateway routes go to their own keys and use no ROUTE
		/// slot; only other routes fill slots 1 to MaxRoutes. With no routes at all, no ROUTE keys
		/// are written.
		/// </summary>
		private void WriteRoutes(Dictionary<int, bool> dhcpOnInterface, IniLinesWrapper netFile)
		{
			if (Routes.IsNullOrEmpty())
			{
				return;
			}
			var index = 1;
			var settings = Melnoro.CfgFiles.Common.Extensions.Settings();
			foreach (var route in Routes)
			{
				var numberLan = route.Iface.Number() - 1;
				if (FunctionNetwork.CanIpForDefaultGateway(route.Destination))
				{
					// Gateway by default
					if ((CommonDefaultGateway != null) && CommonDefaultGateway.Equals(route))
					{
                        // Among default-gateway routes only the one equal to CommonDefaultGateway
                        // is written; a skipped gateway address is written as an empty value.
                        if(FunctionNetwork.IsSkipIp(route.Gateway))
                        {
                            netFile.WriteQuotesValue(ExportGateway, string.Empty);
                        }
                        else
                        {
    						netFile.WriteQuotesValue(ExportGateway, route.Gateway);
                        }
					}
				}
				else if(FunctionNetwork.CanIpForGatewayByInterface(route.Destination))
				{
					// Gateway by interface
					if(!FunctionNetwork.IsSkipIp(route.Gateway))
					{
						// The key suffix is the route's interface number minus one; a skipped
						// gateway leaves no GATEWAYIF key.
						netFile.WriteQuotesValue(ExportGatewayInterface + numberLan, route.Gateway);
					}
				}
				else
				{
                    // Routes with a skipped destination, and non-LAN routes with a skipped
                    // gateway, are dropped without using a slot.
                    if(FunctionNetwork.IsSkipIp(route.Destination))
                    {
                        continue;
                    }
                    else if(route.Iface.IsLanInterface())
                    {
                        // В данном случае у нас внутренний интерфейс, так что Gateway нужно занулить
                        netFile.WriteQuotesValue(ExportRouteNet + index, route.Destination.CreateFullIpAddress(route.Netmask));
                        netFile.WriteQuotesValue(ExportRouteMetric + index, route.Metric.ToString());
                        netFile.WriteQuotesValue(ExportRouteGw + index, string.Empty);
                    }
                    else
                    {
                        if(FunctionNetwork.IsSkipIp(route.Gateway))
                        {
                            continue;
                        }

                        // Иначе нужно записать как есть
                        netFile.WriteQuotesValue(ExportRouteNet + index, route.Destination.CreateFullIpAddress(route.Netmask));
                        netFile.WriteQuotesValue(ExportRouteMetric + index, route.Metric.ToString());
                        netFile.WriteQuotesValue(ExportRouteGw + index, route.Gateway);
                    }

					index++;

					// Slot MaxRoutes is filled, so later routes are not written and the reset loop
					// is skipped.
					if (index > MaxRoutes)
					{
						// No room for remaining route.
						return;
					}
				}
			}
			// Reset remaining additional route
			for (; index <= MaxRoutes; index++)
			{
				// Unused slots get an empty network and gateway plus metric "1", the same metric
				// ReadRoute uses when the key is absent.
				netFile.WriteQuotesValue(ExportRouteNet + index, string.Empty);
				netFile.WriteQuotesValue(ExportRouteGw + index, string.Empty);
				netFile.WriteQuotesValue(ExportRouteMetric + index, "1");
			}
		}

		/// <summary>
		/// Used when net.conf cannot be loaded: all routes are removed and each LAN gets four blank
		/// hosts (main plus three aliases) with mask 255.255.255.0. The first LAN is then switched
		/// to DHCP for the kit.
		/// </summary>
		private void ClearModel(Controller kp, KitNumber kit)
		{
			Routes.Clear();
			LogicNetwork.RemoveAllRoute( kp );
			var lanInterfaces = kp.InterfacesLan();
			foreach (InterfaceLAN lan in lanInterfaces)
			{
				lan.RemoveAllHosts(kit);
				var interfaceLan = LogicNetwork.GetInterfaces(lan, kit);
				if (interfaceLan != null)
				{
					const int addConfigHostCount = 3;
					for (int host = 0; host <= addConfigHostCount; host++)
					{
						interfaceLan.AddHost(kit, string.Empty, "255.255.255.0");
					}
				}
			}
			if ((lanInterfaces != null) && (lanInterfaces.Any()))
			{
				var firstLan = lanInterfaces.FirstOrDefault();
				if(firstLan != null)
				{
					if(kit.IsSecond())
					{
						firstLan.DhcpActiveMP2 = true;
					}
					else
					{
						firstLan.DhcpActive = true;
					}
				}
                kp.RefreshDHCPName();
			}
		}

        private string NameEthernet(KP_Interface iface)
        {
            return NameEthernet(iface.Number());
        }

        /// <summary>
        /// Maps the 1-based LAN number to a Linux device name, e.g. 1 gives "eth0".
        /// </summary>
        private string NameEthernet(int numberLan)
        {
            return "eth" + (numberLan - 1);
        }
	}

    public static class ExtensionNetConf
    {
        /// <summary>
        /// Writes the value between double quotes as-is, with no escaping. Every string value in
        /// net.conf goes through here; only the version, totals and RS232 numbers are written
        /// unquoted.
        /// </summary>
        public static void WriteQuotesValue(this IniLinesWrapper wrapper, string field, string value)
        {
            wrapper.WriteValue(field, "\"" + value + "\"");
        }
    }
}
