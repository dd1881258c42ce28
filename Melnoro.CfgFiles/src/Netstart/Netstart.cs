/*
 * Converts between a controller's network model and the netstart settings file, in both
 * directions. To write, FromModel or FromModelOnlyFor pull LAN interfaces, routes and default
 * gateways from LogicNetwork into the public fields and set the flags. They then drop routes whose
 * destinations repeat, and WriteConfigParams stores everything as named keys through
 * ParserNetStart over a template. To read, ToModel loads the key file through ParserNetStart, and
 * if that parser refuses the file, LoadOldNetstart scans it as a shell script of route and
 * ifconfig commands. Both read paths remove the controller's routes and add them again through
 * LogicNetwork.AddRoute, and fill InterfacesMP1/InterfacesMP2 through InterfaceByNumber, which
 * fetches an interface from the controller once and then reuses it. The fields are shared state
 * between these calls, so an instance holds whatever the last load or build left in them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Grid;
using NLog;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Netstart
{
    /// <summary>
    /// Ini файл с настройками сетевых интерфейсов
    /// </summary>
    public class Netstart
    {
        /// <summary>
        /// Версия загруженного файла netstart
        /// </summary>
        public int VersionFile;
        /// <summary>
        /// Количество интерфейсов
        /// </summary>
        public int TotalLan;
        /// <summary>
        /// Поддержка протокола DHCP
        /// </summary>
        public bool EnableDhcp;
        /// <summary>
        /// Входить ли КП шлюзом в сеть
        /// </summary>
        public bool EnableRoute;
        /// <summary>
        /// Set by LoadOldNetstart when a line mentions httpd, read from Enable_Apache (default
        /// true) in the key format, and set to true by both FromModel methods.
        /// </summary>
        public bool EnableApache;
        /// <summary>
        /// Raised when an interface carries more than one address setting, or when an old-format
        /// ifconfig line containing "alias" adds a host; the key format reads it with default true.
        /// </summary>
        public bool EnableAlias;
        /// <summary>
        /// Set when an old-format line mentions moxattyd; both FromModel methods clear it.
        /// </summary>
        public bool EnableMoxa;

        /// <summary>
        /// Interfaces of the first device; the list is readonly, so every path clears and refills
        /// it instead of replacing it, and WriteConfigParams writes its entries without a prefix.
        /// </summary>
        public readonly List<InterfaceSettings> InterfacesMP1;
        /// <summary>
        /// Interfaces of the second device, written with the MP2_ prefix; the old script format
        /// never fills it, so the load methods clear it after a fallback parse.
        /// </summary>
        public readonly List<InterfaceSettings> InterfacesMP2;
        /// <summary>
        /// Routes as returned by LogicNetwork.AddRoute or GetRoutes; the readers clear it, and the
        /// FromModel methods replace it with a fresh list.
        /// </summary>
        public List<RouteSettings> Routes;
        /// <summary>
        /// Gateways that WriteRoutes must not repeat as numbered routes; only the FromModel methods
        /// assign it, and they do so before WriteConfigParams reads it, since the constructor
        /// leaves it null.
        /// </summary>
        public List<RouteSettings> DefaultRoutes;

        private const string FieldRouteNetmask = "RouteNetmask";
        private const string FieldRouteDefault = "RouteDefault";
        /// <summary>
        /// Single default gateway key, read only from files whose VersionFile is below 17.
        /// </summary>
        private const string FieldRoute_IP = "Route_IP";

        #region [ Название полей для КП-100 ]

        private const string FieldTotal_LAN = "Total_LAN";
        private const string FieldEnable_DHCP = "Enable_DHCP";
        private const string FieldEnable_Route = "Enable_Route";
        private const string FieldEnable_Apache = "Enable_Apache";
        private const string FieldEnable_Alias = "Enable_Alias";
        private const string FieldEnable_MOXA = "Enable_MOXA";
        private const string FieldVersionFile = "VersionFile";

        #endregion

        /// <summary>
        /// Key prefix for second-device values, for example "MP2_" + "RouteDefault"; the readers
        /// for one kit fall back to the unprefixed key when the prefixed one is blank.
        /// </summary>
        private const string PrefixMP2 = "MP2_";
        /// <summary>
        /// Gateway taken from the last "route add default" line of an old-format script; each match
        /// overwrites the previous one.
        /// </summary>
        public string DefaultRoute;

        /// <summary>
        /// Version threshold for IsSkipIp: below it, a fixed list of placeholder addresses counts
        /// as empty, and at or above it FunctionNetwork.IsSkipIp decides. Every writer passes this
        /// value.
        /// </summary>
        private const int VersionNet10 = 24;
        /// <summary>
        /// Files below this version carry only Route_IP; from this version on they carry
        /// RouteDefault plus numbered RouteNet/RouteGate/RouteNetmask keys.
        /// </summary>
        private const int Version17 = 17;
        /// <summary>
        /// Максимальное количество доп. сетевых маршрутов
        /// </summary>
        internal const int MaxRoutes = 8;
        /// <summary>
        /// The readers probe LAN numbers 1 to this value; numbers the controller has no interface
        /// for are skipped.
        /// </summary>
        private const int MaxInterfaces = 3;

        /// <summary>
        /// Parses the old script format: it resets the alias and route flags, the lists and
        /// DefaultRoute, removes every controller route, then classifies each line by keyword or
        /// regex. The Moxa, DHCP and Apache flags are only ever raised here, never cleared. It
        /// returns true once every line is processed, and false if the file is missing or any
        /// exception is thrown while reading. In the exception case the controller's routes have
        /// already been removed.
        /// </summary>
        protected bool LoadOldNetstart(Controller kp, string path, string host = "")
        {
            EnableAlias = false; // только для ethernet
            EnableRoute = false;
            DefaultRoute = string.Empty;
            InterfacesMP1.Clear();
            InterfacesMP2.Clear();
            Routes.Clear();

            // Shortened addresses with three, two and one dot-separated numbers, as old route
            // commands write networks such as "192.168.85" or "10".
            var reNetmask1 = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){2}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            var reNetmask2 = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.)(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            var reNetmask3 = new Regex(@"^(:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            // route add default ip
            var reRouteDefault = new Regex(@"^\s*(\/\S+\/|)route\s+add\s+default\s+\S+");
            // route add
            var reRouteAdd = new Regex(@"^\s*(\/\S+\/|)route\s+add");
            // ifconfig
            var reIfconfig = new Regex(@"^\s*(\/\S+\/|)ifconfig\s+en");
            // A missing file returns false before the controller's routes are touched.
            if (File.Exists(path))
            {
                // Existing routes are dropped first so that only the routes found in the script
                // remain in the controller.
                LogicNetwork.RemoveAllRoute(kp);
                try
                {
                    // The file is read with Windows code page 1251.
                    foreach (string netLine in File.ReadAllLines(path, System.Text.Encoding.GetEncoding(1251)))
                    {
                        string line = netLine;
                        if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        {
                            continue;
                        }
                        // The node$NODE token is replaced by the host argument; the callers here
                        // pass no host, so the token is simply removed.
                        if (line.Contains("node$NODE"))
                        {
                            line = line.Replace("node$NODE", host);
                        }
                        // Keyword lines are handled before the regex checks, so a line mentioning
                        // moxattyd, dhcp.client or httpd is never parsed as a route or ifconfig
                        // command.
                        if (line.Contains("moxattyd"))
                        {
                            EnableMoxa = true;
                            continue;
                        }
                        if (line.Contains("dhcp.client"))
                        {
                            EnableDhcp = true;
                            continue;
                        }
                        if (line.Contains("httpd"))
                        {
                            EnableApache = true;
                            continue;
                        }
                        // Must be tested before reRouteAdd, because reRouteAdd also matches "route
                        // add default ..." lines.
                        if (reRouteDefault.Match(line).Success)
                        {
                            string[] words = line.Split(' ', '\t');
                            //route add default 192.168.15.1
                            if (words.Count() >= 4)
                            {
                                for (int i = 3; i < words.Count(); ++i)
                                {
                                    if (VerifyIP4(words[i]))
                                    {
                                        DefaultRoute = words[i];
                                        if (string.IsNullOrWhiteSpace(DefaultRoute))
                                        {
                                            break;
                                        }
                                        // Only a real IPv4 gateway turns on routing; a default
                                        // line without one leaves EnableRoute as it was.
                                        EnableRoute = true;
                                        break;
                                    }
                                }
                            }
                            continue;
                        }
                        if (reRouteAdd.Match(line).Success)
                        {
                            //route add 192.168.85(.0) 192.168.85.2
                            int index = 0;
                            string network = string.Empty;
                            string gateway = string.Empty;
                            // Any occurrence of "net" on the line, for example "-net", decides
                            // whether a shortened number is padded as a network (zeros at the end)
                            // or as a host (zeros in the middle).
                            var isNetroute = line.Contains("net");
                            var words = line.Split(' ', '\t');
                            index = 2; //skip '/sbin/route add' 
                            for (; index < words.Count(); ++index)
                            {
                                if (reNetmask3.Match(words[index]).Success)
                                {
                                    //при маске 255
                                    network = words[index] + ".0.0.0";
                                    break;
                                }
                                if (reNetmask2.Match(words[index]).Success)
                                {
                                    if (isNetroute)
                                    {
                                        network = words[index] + ".0.0";
                                        break;
                                    }
                                    var parts = words[index].Split('.');
                                    network = parts[0] + ".0.0." + parts[1];
                                    break;
                                }
                                if (reNetmask1.Match(words[index]).Success)
                                {
                                    if (isNetroute)
                                    {
                                        network = words[index] + ".0";
                                        break;
                                    }
                                    var parts = words[index].Split('.');
                                    network = parts[0] + "." + parts[1] + ".0." + parts[2];
                                    break;
                                }
                                if (VerifyIP4(words[index]))
                                {
                                    network = words[index];
                                    break;
                                }
                            }
                            // The gateway is the first full IPv4 word after the destination. If no
                            // destination was found, index already equals the word count, so this
                            // loop does not run and the route is dropped.
                            for (var i = index + 1; i < words.Count(); ++i)
                            {
                                if (VerifyIP4(words[i]))
                                {
                                    gateway = words[i];
                                    break;
                                }
                            }
                            if ((network != string.Empty) && (gateway != string.Empty))
                            {
                                // The short netmask is derived from the network address, and "/24"
                                // is passed as the fallback when building the full destination.
                                var netmaskShort = FunctionNetwork.CalculateShortNetmaskFromIpAddress(network);
                                var destination = FunctionNetwork.CreateFullIpAddress(network, netmaskShort, "/24");
                                Routes.Add(LogicNetwork.AddRoute(kp, destination, gateway, KP_Interface.UNKNOWN));
                            }
                            continue;
                        }
                        // Only interfaces whose names start with "en" are recognised; GetIfconfig
                        // decides what to keep.
                        if (reIfconfig.Match(line).Success)
                        {
                            //ifconfig en0 192.168.85.1 orah 192.168.3.1 netmask 255.255.255.0 down
                            //ifconfig en1 192.168.86.1 netmask 255.255.255.0 alias 192.168.87.1 -alias 192.168.88.1 down
                            //ifconfig en0 alias 192.168.97.20 25(5).255.255.0 down
                            //ifconfig en8 alias 192.168.90.1 255.255.255.0 down
                            GetIfconfig(kp, line);
                            continue;
                        }
                    }
                    // The default route is added once, after all lines, so it is the last entry in
                    // Routes and uses the gateway from the last matching line.
                    if (!string.IsNullOrWhiteSpace(DefaultRoute))
                    {
                        Routes.Add(LogicNetwork.AddRoute(kp, "0.0.0.1", DefaultRoute, KP_Interface.UNKNOWN));
                    }
                    // Also returned when no line matched, leaving the lists empty.
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Turns one ifconfig line into a host entry on the first device's interface. Any line that
        /// contains "down" anywhere is ignored entirely.
        /// </summary>
        private void GetIfconfig(Controller kp, string line)
        {
            if (line.Contains("down"))
            {
                return;
            }
            var aliases = new List<string>();
            var network = string.Empty;
            var netmask = string.Empty;
            var isHost = false;
            var lan = 0;
            string[] words = line.Split(' ', '\t');
            //ifconfig en0 192.168.85.1 orah 192.168.3.1 netmask 255.255.255.0 down
            //ifconfig en1 192.168.86.1 netmask 255.255.255.0 alias 192.168.87.1 -alias 192.168.88.1 down
            //ifconfig en0 alias 192.168.97.20 255.255.255.0 down
            //ifconfig en8 alias 192.168.90.1 255.255.255.0 down
            int index;
            // Word 0 is the command itself. An "en" word sets the LAN number from its digits; a
            // non-numeric suffix makes Convert.ToInt32 throw, and the exception ends the whole
            // load with false through LoadOldNetstart's catch.
            for (index = 1; index < words.Count(); ++index)
            {
                if (words[index].StartsWith("en"))
                {
                    lan = Convert.ToInt32(words[index].Substring(2));
                }
                // The word after "alias" becomes the address, but isHost stays false, so it is
                // added only if no setting already has that host. A keyword at the end of the line
                // makes words[++index] throw, which likewise aborts the load.
                if (words[index] == "alias")
                {
                    if (VerifyIP4(words[++index]))
                    {
                        network = words[index];
                    }
                }
                else if (words[index] == "-alias")
                {
                    if (VerifyIP4(words[++index]))
                    {
                        aliases.Add(words[index]);
                    }
                }
                else if (words[index] == "netmask")
                {
                    if (VerifyIP4(words[++index]))
                    {
                        netmask = words[index];
                    }
                }
                else if (VerifyIP4(words[index]))
                {
                    network = words[index];
                    isHost = true;
                }
            }
            // Old scripts describe only one device, so every address goes to the first kit.
            var kit = KitNumber.FirstDevice;
            var inter = InterfaceByNumber(kp, lan, kit);
            if (inter == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(network))
            {
                return;
            }
            // Runs only after the interface and an address are both known; a line without either
            // changes nothing.
            inter.RemoveAllHosts(kit);
            // A missing netmask defaults to a /24 mask.
            if (netmask == string.Empty)
            {
                netmask = "255.255.255.0";
            }
            //хост добавляем всегда
            if (isHost)
            {
                // The check is a substring test, so "-alias" on the line also raises EnableAlias.
                if (line.Contains("alias"))
                {
                    EnableAlias = true;
                }
                inter.AddHost(kit, network, netmask);
                return;
            }
            //псевдоним добавляем, если впц не описано
            if (inter.Settings.All(l => l.Host != network))
            {
                if (line.Contains("alias"))
                {
                    EnableAlias = true;
                }
                inter.AddHost(kit, network, netmask);
            }
        }

        /// <summary>
        /// Accepts only a dotted quad with each part from 0 to 255; leading zeros such as "01"
        /// pass. A new Regex is built on every call.
        /// </summary>
        private bool VerifyIP4(string ip)
        {
            var reIp4 = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            return reIp4.Match(ip).Success;
        }

        /// <summary>
        /// DefaultRoutes is not created here; it stays null until a FromModel method runs.
        /// </summary>
        public Netstart()
        {
            InterfacesMP1 = new List<InterfaceSettings>();
            InterfacesMP2 = new List<InterfaceSettings>();
            Routes = new List<RouteSettings>();
        }

        /// <summary>
        /// Writes only Total_LAN over the template: 3 for the KP400 and KP450 modifications,
        /// otherwise 1. Unlike FromModel, it returns the local path built from dir rather than the
        /// in-device path.
        /// </summary>
        public string FromModelDefault(Controller kp, string dir, string[] template)
        {
            var netFile = new ParserNetStart();
            netFile.WriteValue(FieldTotal_LAN, (kp.ModificationType == Model.KP.Types.KPTypeModel.KP400 || kp.ModificationType == Model.KP.Types.KPTypeModel.KP450) ? 3 : 1);
            var path = dir.CombineWin("/etc/netstart");
            netFile.SaveFile(path, template);
            return path;
        }

        /// <summary>
        /// Builds the file for a single device. That device's interfaces go into InterfacesMP1, so
        /// they are written under unprefixed keys even when kit is the second device.
        /// </summary>
        public IEnumerable<string> FromModelOnlyFor(Controller kp, KitNumber kit, string dir, string[] template)
        {
            const string pathInKp = "/etc/netstart";

            // Logs at Info level which device the file is being built for.
            LogManager.GetCurrentClassLogger().Info(string.Format("Формируем файл {0} для устройства с номером {1}", pathInKp, kit));

            InterfaceLAN[] lanList = kp.InterfacesLan();
            // TotalLan is the number of LAN interfaces the controller reports, not the number of
            // devices.
            TotalLan = lanList.Length;
            EnableApache = true;
            EnableMoxa = false;
            EnableDhcp = false;
            EnableAlias = false;
            InterfacesMP1.Clear();
            InterfacesMP2.Clear();
            foreach (InterfaceLAN lan in lanList)
            {
                InterfacesMP1.Add(GetInterfaces(lan, kit));
            }
            Routes = LogicNetwork.GetRoutes(kp).ToList();
            DefaultRoutes = LogicNetwork.GetDefaultGateways(kp).ToList();
            // Routing counts as enabled when any route has a usable gateway. This is computed
            // before duplicates are removed, so it stays true even if those routes are then
            // dropped.
            EnableRoute = Routes.Any(route => !IsSkipIp(route.Gateway, VersionNet10));
            RemoveDuplicateRoutes(Routes);
            try
            {
                var path = dir.CombineWin(pathInKp);
                WriteConfigParams(path, template);
            }
            catch (Exception)
            {
                throw;
            }
            // The returned path is the location inside the device, not the local file written
            // under dir.
            return new[] { pathInKp };
        }

        /// <summary>
        /// Same as FromModelOnlyFor, but every LAN is fetched for both devices, so
        /// WriteConfigParams writes unprefixed keys for the first and MP2_ keys for the second.
        /// </summary>
        public IEnumerable<string> FromModel(Controller kp, string dir, string[] template)
        {
            const string pathInKp = "/etc/netstart";

            LogManager.GetCurrentClassLogger().Info("Формируем общий файл " + pathInKp);

            var lanList = kp.InterfacesLan();
            TotalLan = lanList.Length;
            EnableApache = true;
            EnableMoxa = false;
            EnableDhcp = false;
            EnableAlias = false;
            InterfacesMP1.Clear();
            InterfacesMP2.Clear();
            foreach (InterfaceLAN lan in lanList)
            {
                InterfacesMP1.Add(GetInterfaces(lan, KitNumber.FirstDevice));
                InterfacesMP2.Add(GetInterfaces(lan, KitNumber.SecondDevice));
            }
            Routes = LogicNetwork.GetRoutes(kp).ToList();
            DefaultRoutes = LogicNetwork.GetDefaultGateways(kp).ToList();
            EnableRoute = Routes.Any(route => !IsSkipIp(route.Gateway, VersionNet10));
            RemoveDuplicateRoutes(Routes);
            try
            {
                var path = dir.CombineWin(pathInKp);
                WriteConfigParams(path, template);
            }
            catch (Exception)
            {
                throw;
            }
            return new[] { pathInKp };
        }

        /// <summary>
        /// Loads the whole file for both devices from dir plus /etc/netstart.
        /// </summary>
        public void ToModel(Controller kp, string dir)
        {
            var path = dir.CombineWin("/etc/netstart");
            LoadFile(kp, path);
        }

        /// <summary>
        /// Loads only the values for one device, falling back to unprefixed keys where that device
        /// has none of its own.
        /// </summary>
        public void ToModel(Controller kp, KitNumber kit, string dir)
        {
            var path = dir.CombineWin("/etc/netstart");
            LoadFileFor(kp, kit, path);
        }

        /// <summary>
        /// Only routes with a non-blank gateway are grouped. Every destination that appears more
        /// than once is removed completely, including any blank-gateway entries to it. For example,
        /// two routes to one destination with different gateways both disappear, while a single
        /// gated route plus a blank-gateway one forms a group of one and both stay.
        /// </summary>
        private void RemoveDuplicateRoutes(List<RouteSettings> routes)
        {
            var duplicates = routes
                .Where(r => !string.IsNullOrWhiteSpace(r.Gateway))
                .GroupBy(r => r.Destination)
                .Where(g => g.Count() > 1);
            if (duplicates == null || !duplicates.Any())
            {
                return;
            }
            foreach (var route in duplicates.ToArray()) //чтобы  был снимок
            {
                routes.RemoveAll(r => r.Destination == route.Key);
            }
        }

        /// <summary>
        /// Besides returning the interface's settings, it raises EnableAlias for more than one
        /// address and EnableDhcp for an active hostname; the callers clear both flags beforehand.
        /// </summary>
        private InterfaceSettings GetInterfaces(InterfaceLAN lan, KitNumber mp)
        {
            InterfaceSettings inter = LogicNetwork.GetInterfaces(lan, mp);
            if (inter.Settings.Count() > 1)
            {
                EnableAlias = true;
            }
            if (!inter.DhcpHostname.IsNullOrEmpty() && inter.DhcpActive)
            {
                EnableDhcp = true;
            }
            return inter;
        }

        /// <summary>
        /// A file that ParserNetStart cannot load is retried as an old script. That parse fills
        /// only the first device, whichever kit was asked for, so the second device's list is
        /// cleared.
        /// </summary>
        private bool LoadFileFor(Controller kp, KitNumber kit, string filename)
        {
            var netFile = new ParserNetStart();
            if (!netFile.LoadFile(filename))
            {
                if (!LoadOldNetstart(kp, filename))
                {
                    return false;
                }
                else
                {
                    InterfacesMP2.Clear();
                    return true;
                }
            }
            ReadConfigParamsFor(kp, netFile, kit);
            return true;
        }

        /// <summary>
        /// Same fallback as LoadFileFor, but a key file is read for both devices.
        /// </summary>
        private bool LoadFile(Controller kp, string filename)
        {
            var netFile = new ParserNetStart();
            if (!netFile.LoadFile(filename))
            {
                if (!LoadOldNetstart(kp, filename))
                {
                    return false;
                }
                else
                {
                    InterfacesMP2.Clear();
                    return true;
                }
            }
            ReadConfigParams(kp, netFile);
            return true;
        }

        /// <summary>
        /// A missing VersionFile reads as -1, which is below both 17 and 24, so the file is treated
        /// as the oldest key layout and IsSkipIp uses the fixed placeholder list.
        /// </summary>
        private void ReadConfigParamsFor(Controller kp, ParserNetStart iniFile, KitNumber kit)
        {
            VersionFile = iniFile.ReadValue(FieldVersionFile, -1);
            TotalLan = iniFile.ReadValue(FieldTotal_LAN, 1);
            EnableDhcp = iniFile.ReadValue(FieldEnable_DHCP, false);
            EnableRoute = iniFile.ReadValue(FieldEnable_Route, false);
            EnableApache = iniFile.ReadValue(FieldEnable_Apache, true);
            EnableAlias = iniFile.ReadValue(FieldEnable_Alias, true);
            EnableMoxa = iniFile.ReadValue(FieldEnable_MOXA, false);
            Routes.Clear();
            // The controller's routes are removed before any route from the file is added back.
            LogicNetwork.RemoveAllRoute(kp);
            // In files before version 17 the Route_IP value is added as the default route even
            // when it is empty.
            if (EnableRoute && VersionFile < Version17)
            {
                Routes.Add(LogicNetwork.AddRoute(kp, FunctionNetwork.GetDefaultRoute(), iniFile.ReadValue(FieldRoute_IP, string.Empty), KP_Interface.UNKNOWN));
            }
            var prefix = kit == KitNumber.SecondDevice ? PrefixMP2 : string.Empty;

            if (EnableRoute && VersionFile >= Version17)
            {
                // The device's own MP2_RouteDefault wins; when it is blank the shared RouteDefault
                // is used, so a second device without its own keys inherits the first one's
                // gateway.
                var route = iniFile.ReadValue(prefix + FieldRouteDefault, string.Empty);
                if (string.IsNullOrWhiteSpace(route))
                {
                    route = iniFile.ReadValue(FieldRouteDefault, string.Empty);
                }
                if (!string.IsNullOrWhiteSpace(route))
                {
                    Routes.Add(LogicNetwork.AddRoute(kp, FunctionNetwork.GetDefaultRoute(), route, KP_Interface.UNKNOWN));
                }
                for (int i = 1; i <= MaxRoutes; i++)
                {
                    var routeNet = iniFile.ReadValue(NameFieldRouteNet(prefix, i), string.Empty);
                    if (string.IsNullOrWhiteSpace(routeNet))
                    {
                        routeNet = iniFile.ReadValue(NameFieldRouteNet(string.Empty, i), string.Empty);
                    }
                    // Entries are skipped when their RouteNet equals the Destination of a route
                    // already added, or when it is empty or a placeholder for this file version.
                    if (!Routes.Any(r => r.Destination == routeNet) && !IsSkipIp(routeNet, VersionFile))
                    {
                        var routeGate = iniFile.ReadValue(NameFieldRouteGate(prefix, i), string.Empty);
                        if (string.IsNullOrWhiteSpace(routeGate))
                        {
                            routeGate = iniFile.ReadValue(NameFieldRouteGate(string.Empty, i), string.Empty);
                        }
                        var routeNetmask = iniFile.ReadValue(NameFieldRouteNetmask(prefix, i), string.Empty);
                        if (string.IsNullOrWhiteSpace(routeNetmask))
                        {
                            routeNetmask = iniFile.ReadValue(NameFieldRouteNetmask(string.Empty, i), string.Empty);
                        }
                        // A missing netmask key leaves "/24" as the fallback when the full
                        // destination is built.
                        var destination = FunctionNetwork.CreateFullIpAddress(routeNet, routeNetmask, "/24");
                        Routes.Add(LogicNetwork.AddRoute(kp, destination, routeGate, KP_Interface.UNKNOWN));
                    }
                }
            }

            for (int i = 1; i <= MaxInterfaces; i++)
            {
                InterfaceSettings inter = InterfaceByNumber(kp, i, kit);
                if (inter == null)
                {
                    continue;
                }
                // fieldLan is the device-specific key base; fieldLan2 is the unprefixed base used
                // whenever the device-specific key is blank.
                var fieldLan = prefix + FunctionNetwork.NameLAN(i);
                var fieldLan2 = FunctionNetwork.NameLAN(i);

                var lan = iniFile.ReadValue(NameFieldDHCP(fieldLan), string.Empty);
                if (string.IsNullOrWhiteSpace(lan))
                {
                    lan = iniFile.ReadValue(NameFieldDHCP(fieldLan2), string.Empty);
                }
                // The DHCP hostname is kept only when DHCP is enabled for the whole file;
                // otherwise it is cleared and DHCP is marked inactive.
                inter.DhcpHostname = EnableDhcp ? lan : string.Empty;
                inter.DhcpActive = EnableDhcp && !string.IsNullOrWhiteSpace(inter.DhcpHostname);
                inter.RemoveAllHosts(kit);

                var dhcp = iniFile.ReadValue(NameFieldIP(fieldLan), string.Empty);
                if (string.IsNullOrWhiteSpace(dhcp))
                {
                    dhcp = iniFile.ReadValue(NameFieldIP(fieldLan2), string.Empty);
                }
                var dhcpMask = iniFile.ReadValue(NameFieldNetmask(fieldLan), string.Empty);
                if (string.IsNullOrWhiteSpace(dhcpMask))
                {
                    dhcpMask = iniFile.ReadValue(NameFieldNetmask(fieldLan2), "255.255.255.0");
                }
                // A placeholder address still adds an empty host with its mask. Together with the
                // three alias passes, AddHost is called four times per interface, so the address
                // slots keep their positions.
                if (!IsSkipIp(dhcp, VersionFile))
                {
                    inter.AddHost(kit, dhcp, dhcpMask);
                }
                else
                {
                    inter.AddHost(kit, string.Empty, dhcpMask);
                }

                // Alias keys are numbered 1 to 3 and paired with numbered masks, for example
                // F_Alias2 with F_Netmask2; the address and the mask each fall back to the
                // unprefixed key on their own.
                for (int j = 1; j <= 3; j++)
                {
                    dhcp = iniFile.ReadValue(NameFieldAlias(fieldLan) + j.ToString(), string.Empty);
                    if (string.IsNullOrWhiteSpace(dhcp))
                    {
                        dhcp = iniFile.ReadValue(NameFieldAlias(fieldLan2) + j.ToString(), string.Empty);
                    }
                    dhcpMask = iniFile.ReadValue(NameFieldNetmask(fieldLan) + j.ToString(), string.Empty);
                    if (string.IsNullOrWhiteSpace(dhcpMask))
                    {
                        dhcpMask = iniFile.ReadValue(NameFieldNetmask(fieldLan2) + j.ToString(), "255.255.255.0");
                    }
                    if (IsSkipIp(dhcp, VersionFile))
                    {
                        inter.AddHost(kit, string.Empty, dhcpMask);
                    }
                    else
                    {
                        inter.AddHost(kit, dhcp, dhcpMask);
                    }
                }
            }
        }

        /// <summary>
        /// Reads both devices in one pass. Unlike ReadConfigParamsFor, the second device never
        /// falls back to unprefixed keys, and the default mask comes directly from the parser's
        /// default.
        /// </summary>
        private void ReadConfigParams(Controller kp, ParserNetStart iniFile)
        {
            VersionFile = iniFile.ReadValue(FieldVersionFile, -1);
            TotalLan = iniFile.ReadValue(FieldTotal_LAN, 1);
            EnableDhcp = iniFile.ReadValue(FieldEnable_DHCP, false);
            EnableRoute = iniFile.ReadValue(FieldEnable_Route, false);
            EnableApache = iniFile.ReadValue(FieldEnable_Apache, true);
            EnableAlias = iniFile.ReadValue(FieldEnable_Alias, true);
            EnableMoxa = iniFile.ReadValue(FieldEnable_MOXA, false);
            Routes.Clear();
            LogicNetwork.RemoveAllRoute(kp);
            if (EnableRoute && VersionFile < Version17)
            {
                Routes.Add(LogicNetwork.AddRoute(kp, FunctionNetwork.GetDefaultRoute(), iniFile.ReadValue(FieldRoute_IP, string.Empty), KP_Interface.UNKNOWN));
            }
            // Walks the KitNumber values from FirstDevice through SecondDevice inclusive; the
            // second pass uses the MP2_ prefix for every key.
            for (var kit = KitNumber.FirstDevice; kit <= KitNumber.SecondDevice; kit++)
            {
                var prefix = (kit == KitNumber.SecondDevice) ? PrefixMP2 : string.Empty;
                if (EnableRoute && VersionFile >= Version17)
                {
                    var route = iniFile.ReadValue(prefix + FieldRouteDefault, string.Empty);
                    if (!string.IsNullOrWhiteSpace(route))
                    {
                        Routes.Add(LogicNetwork.AddRoute(kp, FunctionNetwork.GetDefaultRoute(), route, KP_Interface.UNKNOWN));
                    }
                    for (int i = 1; i <= MaxRoutes; i++)
                    {
                        var routeNet = iniFile.ReadValue(NameFieldRouteNet(prefix, i), string.Empty);
                        // The duplicate check spans both passes, so a second-device RouteNet equal
                        // to an existing route's Destination is not added again.
                        if (!Routes.Any(r => r.Destination == routeNet) && !IsSkipIp(routeNet, VersionFile))
                        {
                            var routeGate = iniFile.ReadValue(NameFieldRouteGate(prefix, i), string.Empty);
                            var routeNetmask = iniFile.ReadValue(NameFieldRouteNetmask(prefix, i), string.Empty);
                            var destination = FunctionNetwork.CreateFullIpAddress(routeNet, routeNetmask, "/24");
                            Routes.Add(LogicNetwork.AddRoute(kp, destination, routeGate, KP_Interface.UNKNOWN));
                        }
                    }
                }
                for (int i = 1; i <= MaxInterfaces; i++)
                {
                    InterfaceSettings inter = InterfaceByNumber(kp, i, kit);
                    if (inter == null)
                    {
                        continue;
                    }
                    var fieldLan = prefix + FunctionNetwork.NameLAN(i);
                    inter.DhcpHostname = EnableDhcp ? iniFile.ReadValue(NameFieldDHCP(fieldLan), string.Empty) : string.Empty;
                    inter.DhcpActive = EnableDhcp && !string.IsNullOrWhiteSpace(inter.DhcpHostname);
                    inter.RemoveAllHosts(kit);
                    var dhcp = iniFile.ReadValue(NameFieldIP(fieldLan), string.Empty);
                    var dhcpMask = iniFile.ReadValue(NameFieldNetmask(fieldLan), "255.255.255.0");
                    if (!IsSkipIp(dhcp, VersionFile))
                    {
                        inter.AddHost(kit, dhcp, dhcpMask);
                    }
                    else
                    {
                        inter.AddHost(kit, string.Empty, dhcpMask);
                    }
                    for (int j = 1; j <= 3; j++)
                    {
                        dhcp = iniFile.ReadValue(NameFieldAlias(fieldLan) + j.ToString(), string.Empty);
                        dhcpMask = iniFile.ReadValue(NameFieldNetmask(fieldLan) + j.ToString(), "255.255.255.0");
                        if (IsSkipIp(dhcp, VersionFile))
                        {
                            inter.AddHost(kit, string.Empty, dhcpMask);
                        }
                        else
                        {
                            inter.AddHost(kit, dhcp, dhcpMask);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LAN numbers start at 1 and map onto KP_Interface.LAN1 onward, so 2 gives LAN1 + 1. The
        /// cached list of the kit is searched first; otherwise the interface is fetched from the
        /// controller and appended, so later calls return the same object. Null means the
        /// controller has no such interface.
        /// </summary>
        private InterfaceSettings InterfaceByNumber(Controller kp, int numLan, KitNumber kit)
        {
            var iface = KP_Interface.LAN1 + numLan - 1;
            var inter = kit.IsSecond() ? InterfacesMP2.FirstOrDefault(l => l.Iface == iface) : InterfacesMP1.FirstOrDefault(l => l.Iface == iface);
            if (inter == null)
            {
                inter = LogicNetwork.GetInterfaceBy(kp, numLan, kit);
                if (inter == null)
                {
                    return null;
                }
                if (kit == KitNumber.SecondDevice)
                {
                    InterfacesMP2.Add(inter);
                }
                else
                {
                    InterfacesMP1.Add(inter);
                }
            }
            return inter;
        }

        /// <summary>
        /// Writes the flags, then one route set with no prefix, then first-device interfaces with
        /// unprefixed keys and second-device ones with MP2_, and finally saves over the template.
        /// VersionFile is not written here.
        /// </summary>
        private void WriteConfigParams(string filename, string[] template)
        {
            var netFile = new ParserNetStart();
            netFile.WriteValue(FieldTotal_LAN, TotalLan);
            netFile.WriteValue(FieldEnable_DHCP, EnableDhcp);
            netFile.WriteValue(FieldEnable_Route, EnableRoute);
            netFile.WriteValue(FieldEnable_Apache, EnableApache);
            netFile.WriteValue(FieldEnable_Alias, EnableAlias);
            netFile.WriteValue(FieldEnable_MOXA, EnableMoxa);
            WriteRoutes(netFile, Routes, string.Empty);

            foreach (InterfaceSettings lan in InterfacesMP1)
            {
                WriteLAN(netFile, lan, FunctionNetwork.NameLAN(lan.Iface.Number()));
            }
            foreach (InterfaceSettings lan in InterfacesMP2)
            {
                WriteLAN(netFile, lan, PrefixMP2 + FunctionNetwork.NameLAN(lan.Iface.Number()));
            }
            netFile.SaveFile(filename, template);
        }

        private void WriteLAN(ParserNetStart netFile, InterfaceSettings lan, string nameField)
        {
            var inter = 0;
            // The hostname is written only when DHCP is active and a name is present.
            if (lan.DhcpActive && !lan.DhcpHostname.IsNullOrEmpty())
            {
                netFile.WriteValue(NameFieldDHCP(nameField), lan.DhcpHostname);
            }
            // Placeholder addresses are skipped without using up a slot. The first real one goes
            // to _IP/_Netmask and the next ones to _Alias1-3 with _Netmask1-3. With settings A,
            // placeholder, B, C, D, E, the file gets A, B, C, D, and E is dropped.
            foreach (InterfaceSettings.IpSettings setting in lan.Settings)
            {
                if (IsSkipIp(setting.Host, VersionNet10))
                {
                    continue;
                }
                if (inter == 0)
                {
                    netFile.WriteValue(NameFieldIP(nameField), setting.Host);
                    netFile.WriteValue(NameFieldNetmask(nameField), setting.Netmask);
                }
                else
                {
                    netFile.WriteValue(NameFieldAlias(nameField) + inter.ToString(), setting.Host);
                    netFile.WriteValue(NameFieldNetmask(nameField) + inter.ToString(), setting.Netmask);
                }
                inter++;
                if (inter > 3)
                {
                    return;
                }
            }
        }

        private void WriteRoutes(ParserNetStart netFile, List<RouteSettings> routes, string prefix)
        {
            RouteSettings defRoute = null;
            // The first route whose destination qualifies as a default gateway becomes
            // RouteDefault; its gateway is written only when it is not a placeholder.
            RouteSettings[] defGateways = routes.Where(r => FunctionNetwork.CanIpForDefaultGateway(r.Destination)).ToArray();
            if (defGateways.Any())
            {
                defRoute = defGateways.First();
                if (!IsSkipIp(defRoute.Gateway, VersionNet10))
                {
                    netFile.WriteValue(prefix + FieldRouteDefault, defRoute.Gateway);
                }
            }
            int i = 1;
            foreach (RouteSettings route in routes)
            {
                // Numbered routes leave out the default route (matched by reference), placeholder
                // destinations or gateways, and any route whose gateway also appears in
                // DefaultRoutes.
                if (ReferenceEquals(route, defRoute)
                    || IsSkipIp(route.Destination, VersionNet10)
                    || IsSkipIp(route.Gateway, VersionNet10)
                    || DefaultRoutes.Any(r => r.Gateway == route.Gateway))
                {
                    continue;
                }
                netFile.WriteValue(NameFieldRouteNet(prefix, i), route.Destination);
                netFile.WriteValue(NameFieldRouteGate(prefix, i), route.Gateway);
                // The numbered mask is derived from the route's Source address, not from its
                // Destination.
                netFile.WriteValue(prefix + FieldRouteNetmask + i.ToString(), FunctionNetwork.LongNetmaskFromFullIpAddress(route.Source.IPAddress, string.Empty));
                i++;
                // Numbering starts at 1 and stops after MaxRoutes entries, matching the 1-to-8
                // loop in the readers.
                if (i > MaxRoutes)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Below version 24, a blank value or one of four fixed addresses counts as unset; from 24
        /// on, FunctionNetwork.IsSkipIp decides. Callers that give no version get the newer rule.
        /// </summary>
        public static bool IsSkipIp(string ip, int versionFile = VersionNet10)
        {
            if (versionFile < VersionNet10)
            {
                var resetIp = new[] { "10.0.0.10", "11.0.0.11", "12.0.0.12", "0.0.0.0" };
                return string.IsNullOrWhiteSpace(ip) || resetIp.Contains(ip);
            }
            return FunctionNetwork.IsSkipIp(ip);
        }

        private string NameLAN(InterfaceLAN lan)
        {
            return FunctionNetwork.NameLAN(((InterfaceKP)lan).SelectInterface.Number());
        }
        /// <summary>
        /// Builds numbered route keys, for example prefix "MP2_" and route 3 give "MP2_RouteNet3".
        /// </summary>
        private static string NameFieldRouteNet(string prefix, int numRoute)
        {
            return prefix + "RouteNet" + numRoute.ToString();
        }
        private static string NameFieldRouteNetmask(string prefix, int numRoute)
        {
            return prefix + FieldRouteNetmask + numRoute.ToString();
        }
        private static string NameFieldRouteGate(string prefix, int numRoute)
        {
            return prefix + "RouteGate" + numRoute.ToString();
        }
        /// <summary>
        /// Interface keys append a suffix to a LAN base name, such as base + "_IP"; WriteLAN and
        /// the readers add a digit for alias masks.
        /// </summary>
        private static string NameFieldIP(string prefix)
        {
            return prefix + "_IP";
        }
        private static string NameFieldAlias(string prefix)
        {
            return prefix + "_Alias";
        }
        private static string NameFieldNetmask(string prefix)
        {
            return prefix + "_Netmask";
        }
        private static string NameFieldDHCP(string prefix)
        {
            return prefix + "_DHCP";
        }
    }
}
