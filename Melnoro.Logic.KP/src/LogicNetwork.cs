/*
 * Wraps a controller's IP route and LAN address configuration in editable view objects and answers
 * network questions about the controller. RouteSettings and InterfaceSettings hold live references
 * to the model objects, so their setters write straight into the controller configuration.
 * LogicNetwork builds these wrappers from the controller on each call, sorts routes into
 * default-gateway, per-interface, LAN-interface and non-LAN groups, and gathers IEC 104 host
 * addresses. DHCP settings are read and written per kit: the second kit uses the separate MP2
 * fields of the same LAN object.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using NLog;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Logic.KP
{
    /// <summary>
    /// Live view of one IpRoute: destination and netmask are recomputed from the route's combined
    /// address on every read, while gateway and metric write through to the underlying route.
    /// </summary>
    public class RouteSettings
    {
        public string Destination => FunctionNetwork.GetOnlyIpAddress(Source.IPAddress);
        public string Netmask => FunctionNetwork.ShortNetmaskFromFullIpAddress(Source.IPAddress);
        public string Gateway { get=> Source.Gateway; set=> Source.Gateway = value; }
        public ushort Metric { get=> Source.NetworkMetric; set=> Source.NetworkMetric = value; }
        public KP_Interface Iface => Source.Iface;
        public IpRoute Source { get; }
        
        protected internal RouteSettings(IpRoute cfg)
        {
            Source = cfg;
        }
        
        public override string ToString()
        {
            return Iface.ToString() + ": " + Source.IPAddress + " metric(" + Metric.ToString() + ")" + (Gateway.IsNullOrEmpty()? string.Empty: " gw(" + Gateway + ")");
        }

        /// <summary>
        /// Two wrappers are equal when they wrap equal IpRoute objects, so two separate wrappers
        /// over the same route compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(this, (RouteSettings)obj);
        }

        public bool Equals(RouteSettings x, RouteSettings y)
        {
            return (x == null) && (y == null) || x != null && y != null && x.Source.Equals(y.Source);
        }
    }

    /// <summary>
    /// Per-kit view of one LAN interface: each DHCP and activity accessor picks the MP2 field when
    /// Kit is the second kit and the primary field otherwise.
    /// </summary>
    public class InterfaceSettings
    {
        public KitNumber Kit { get; }
        public bool DhcpActive { get => Kit.IsSecond() ? Lan.DhcpActiveMP2 : Lan.DhcpActive; set { if (Kit.IsSecond()) Lan.DhcpActiveMP2 = value; else Lan.DhcpActive = value; } }
        public IPropertyBase DhcpActiveProperty => Kit.IsSecond() ? Lan.DhcpMP2Property : Lan.DhcpProperty;
        public string DhcpHostname { get => Kit.IsSecond() ? Lan.DhcpNameMP2 : Lan.DhcpName; set { if (Kit.IsSecond()) Lan.DhcpNameMP2 = value; else Lan.DhcpName = value; } }
        public bool Activity { get => Kit.IsSecond() ? Lan.ActivityMP2 : Lan.Activity; set { if (Kit.IsSecond()) Lan.ActivityMP2 = value; else Lan.Activity = value; } }
        public InterfaceLAN Lan { get;  }
        public KP_Interface Iface => Lan.SelectInterface;
        /// <summary>
        /// Filled once when the wrapper is built; it goes out of date if hosts are changed on the
        /// LAN object by other code.
        /// </summary>
        public IList<IpSettings> Settings { get; }
        public int HostsCount => Settings.IsNullOrEmpty()? 0: Settings.Count();
        
        public class IpSettings
        {
            public string IpAddress => Source.IPAddress;
            public string Host => Source.IpAddressOnly;
            public string Netmask => FunctionNetwork.LongNetmaskFromFullIpAddress(Source.IPAddress, "255.255.255.0");
            public IpConfig Source { get; }
            
            protected internal IpSettings(IpConfig cfg)
            {
                Source = cfg;
            }

            public override string ToString()
            {
                return IpAddress;
            }
        }

        /// <summary>
        /// A blank host is passed to the LAN unchanged. Any other host is joined with the netmask
        /// in short form, with "/24" as the fallback mask.
        /// </summary>
        public void AddHost(KitNumber kit, string host, string netmask)
        {
            if (!string.IsNullOrWhiteSpace(host))
            {
                host = FunctionNetwork.CreateFullIpAddress(host, FunctionNetwork.ToShortNetmask(netmask, "/24"), "/24");
            }

            var ip = Lan.AddIP(kit, host);
            // Adds a wrapper only when no existing entry wraps the same model object, so adding an
            // address that is already present leaves the list unchanged.
            if (Settings.All((s) => s.Source.Object != ip.Object))
            {
                Settings.Add(new IpSettings(ip));
            }
        }

        /// <summary>
        /// Clears the LAN's hosts for the given kit and also empties this wrapper's list so the two
        /// stay in step.
        /// </summary>
        public void RemoveAllHosts(KitNumber kit)
        {
            Lan.RemoveAllHosts(kit);
            Settings.Clear();
        }

        protected internal InterfaceSettings (InterfaceLAN lan, KitNumber kit)
        {
            Lan = lan;
            Kit = kit;
            Settings = new List<IpSettings>();
        }

        public override string ToString()
        {
            return Iface.ToString() + ": hosts=" + Settings.Count.ToString() + (this.DhcpActive? string.Empty : " dhcp(" + DhcpHostname + ")");
        }
    }
    
    public static class LogicNetwork
    {
        /// <summary>
        /// Creates the route in the controller configuration and wraps it. If no interface is
        /// given, Noknow is passed through.
        /// </summary>
        public static RouteSettings AddRoute(this Controller kp, string network, string gateway, KP_Interface iface = KP_Interface.Noknow)
        {
            return new RouteSettings(kp.Config.AddRoute(network, gateway, iface));
        }

        public static void RemoveAllRoute(Controller kp)
        {
            kp.Config.InitRoutes();
        }

        public static IList<IpConfig> GetAllConfigIp(this InterfaceLAN lan, KitNumber kit)
        {
            return (lan.GetAllConfigIp(kit));
        }

        /// <summary>
        /// Returns an empty list when the controller, its channels or its IEC 104 centers are
        /// missing. Otherwise it walks the centers by NumberSection and takes their four host
        /// fields in order. Hosts rejected by IsSkipIp and repeats are left out, so each address
        /// appears once, at the position where it was first seen.
        /// </summary>
        public static IList<string> GetIPAddressesFromChannels(Controller kp)
        {
            var results = new List<string>();
            var channels = kp?.Channels?.CentersIEC104?.ToArray(); 
            if (channels.IsNullOrEmpty())
                return results;

            // Reused for each channel; every slot is overwritten before it is read, so values from
            // one channel never carry over to the next.
            var hosts = new string[4];
            
            foreach (var ch in channels.OrderBy(ch => ch.NumberSection))
            {
                hosts[0] = ch.Host.Get(string.Empty);
                hosts[1] = ch.Host2.Get(string.Empty);
                hosts[2] = ch.Host3.Get(string.Empty);
                hosts[3] = ch.Host4.Get(string.Empty);
                
                foreach (var host in hosts)
                {
                    if (FunctionNetwork.IsSkipIp(host) || results.Contains(host))
                        continue;
                    results.Add(host);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns null when the controller has no LAN interface with the given number.
        /// </summary>
        public static InterfaceSettings GetInterfaceBy(Controller kp, int numLan, KitNumber kit)
        {
            var lan = kp.InterfacesLan().FirstOrDefault(o => o.Number() == numLan);
            if (lan != null)
            {
                return GetInterfaces(lan, kit);
            }

            return null;
        }
        
        public static IList<InterfaceSettings> GetLANInterfaces(Controller kp, KitNumber kit)
        {
            var result = new List<InterfaceSettings>();

            foreach (var lan in kp.InterfacesLan())
            {
                result.Add(GetInterfaces(lan, kit));
            }

            return result;
        }

        /// <summary>
        /// Builds a fresh wrapper whose host list is a snapshot of the LAN's IP configs for the
        /// kit.
        /// </summary>
        public static InterfaceSettings GetInterfaces(this InterfaceLAN lan, KitNumber kit)
        {
            var ips = lan.GetAllConfigIp(kit);
            var settings = new InterfaceSettings(lan, kit);
            foreach (var cfg in ips)
            {
                settings.Settings.Add(new InterfaceSettings.IpSettings(cfg));
            }

            return settings;
        }

        public static IList<RouteSettings> GetRoutes(Controller kp)
        {
            var result = new List<RouteSettings>();
            foreach (var route in kp.Config.GetAllRoutesIp())
            {
                result.Add(new RouteSettings(route));
            }

            return result;
        }

        /// <summary>
        /// Returns the first default-gateway route in configuration order, or null when there is
        /// none.
        /// </summary>
        public static RouteSettings GetCommonDefaultGateway(Controller kp)
        {
            return GetDefaultGateways(kp).FirstOrDefault();
        }
        
        public static IEnumerable<RouteSettings> GetDefaultGateways(Controller kp)
        {
            return SelectDefaultGateways(GetRoutes(kp));
        }

        public static IEnumerable<RouteSettings> SelectDefaultGateways(IList<RouteSettings> routes)
        {
            return routes.Where((r) => FunctionNetwork.CanIpForDefaultGateway(r.Destination));
        }

        public static IEnumerable<RouteSettings> GetGatewaysByInterface(Controller kp)
        {
            return SelectGatewaysByInterface(GetRoutes(kp));
        }
        
        public static IEnumerable<RouteSettings> SelectGatewaysByInterface(IList<RouteSettings> routes)
        {
            return routes.Where((r) => FunctionNetwork.CanIpForGatewayByInterface(r.Destination));
        }
        
        /// <summary>
        /// Keeps LAN-interface routes that are neither default-gateway nor per-interface-gateway
        /// destinations.
        /// </summary>
        public static IEnumerable<RouteSettings> SelectRouteIface(IList<RouteSettings> routes)
        {
            return routes.Where((r) => !FunctionNetwork.CanIpForDefaultGateway(r.Destination) && 
                                       !FunctionNetwork.CanIpForGatewayByInterface(r.Destination) &&
                                       FunctionNetwork.IsLanInterface(r.Iface));
        }

        /// <summary>
        /// Filters only on the interface, so a route listed here can also show up in the
        /// default-gateway or per-interface selections.
        /// </summary>
        public static IEnumerable<RouteSettings> SelectRouteNet(IList<RouteSettings> routes)
        {
            return routes.Where((r) => !FunctionNetwork.IsLanInterface(r.Iface));
        }
        
        public static void RefreshDHCPName(this Controller kp)
        {
            // Does nothing when the controller or its config is missing, or when a DHCP name is
            // already set.
            if (kp?.Config == null) return;
            if (string.IsNullOrWhiteSpace(kp.Config.DhcpName))
                kp.RefreshDHCPName();
        }

        /// <summary>
        /// The given LAN is used only to reach its controller; the new value is then written to
        /// every LAN interface of that controller for the given kit.
        /// </summary>
        public static void SetDHCPActivityForAllInterfaces(InterfaceLAN iLan, KitNumber kit, bool activity)
        {
            if (iLan == null || iLan.Controller == null)
                return;

            var ifaces = iLan.Controller.InterfacesLan();
            if (!ifaces.IsNullOrEmpty())
            {
                foreach (var interfaceLan in ifaces)
                {
                    var interfaces = LogicNetwork.GetInterfaces(interfaceLan, kit);
                    if (interfaces != null)
                    {
                        interfaces.DhcpActive = activity;
                    }
                }
            }
        }
        
        /// <summary>
        /// True as soon as any LAN interface for the kit has DHCP active and a non-empty hostname.
        /// Active DHCP with no hostname does not count.
        /// </summary>
        public static bool IsEnabledDHCP(Controller kp, KitNumber kit)
        {
            if (kp == null)
                return false;
            
            var result = false;
            var ifaces = kp.InterfacesLan();
            
            if (!ifaces.IsNullOrEmpty())
            {
                foreach (var interfaceLan in ifaces)
                {
                    var interfaces = LogicNetwork.GetInterfaces(interfaceLan, kit);
                    if (interfaces != null)
                    {
                        if (!interfaces.DhcpHostname.IsNullOrEmpty() && interfaces.DhcpActive)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }
    }

}
