using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Netstart {

    public class NetstartGates {

        private readonly string[] _emptyScript = new[] { string.Empty };

        /// <summary>
        /// The variable names here match the keys passed to `WriteValue`. The last line hands the
        /// sleep time, both gateways and all sixteen server variables to `/TM/croute` in that
        /// order.
        /// </summary>
        private readonly string[] _scriptGates = new[] {
            "#!/bin/sh",
            string.Empty,
            "G1MP1=",
            "G2MP1=",
            string.Empty,
            "SERVER0MP1=",
            "SERVER1MP1=",
            "SERVER2MP1=",
            "SERVER3MP1=",
            "SERVER4MP1=",
            "SERVER5MP1=",
            "SERVER6MP1=",
            "SERVER7MP1=",
            "SERVER8MP1=",
            "SERVER9MP1=",
            "SERVER10MP1=",
            "SERVER11MP1=",
            "SERVER12MP1=",
            "SERVER13MP1=",
            "SERVER14MP1=",
            "SERVER15MP1=",
            string.Empty,
            "SLEEPTIME=500",
            string.Empty,
            "chmod 0777 /TM/croute",
            "/TM/croute $SLEEPTIME $G1MP1 $G2MP1 $SERVER0MP1 $SERVER1MP1 $SERVER2MP1 $SERVER3MP1 $SERVER4MP1 $SERVER5MP1 $SERVER6MP1 $SERVER7MP1 $SERVER8MP1 $SERVER9MP1 $SERVER10MP1 $SERVER11MP1 $SERVER12MP1 $SERVER13MP1 $SERVER14MP1 $SERVER15MP1",
        };

        private const string Gate1Template = "G1MP1";
        private const string Gate2Template = "G2MP1";
        /// <summary>
        /// Formatted with a number from `MinServerNumber` to `MaxServerNumber`, so 0 gives
        /// SERVER0MP1 and 15 gives SERVER15MP1, matching the template lines.
        /// </summary>
        private const string ServerTemplate = "SERVER{0}MP1";
        private const int MinServerNumber = 0;
        private const int MaxServerNumber = 15;

        /// <summary>
        /// Routes are added and the file deleted only when `LoadFile` returns true, so a missing or
        /// unreadable file leaves the controller unchanged.
        /// </summary>
        public void ToModel(Controller kp, string dir) {
            string path = ExtensionsPath.CombineWin(dir, "/etc/netstartOptions");
            var iniFile = new ParserNetStart();
            if (iniFile.LoadFile(path)) {
                ToModelMpComplect(kp, iniFile);
                // The options file is deleted after it is read, so it is not read again on a later
                // load.
                File.Delete(path);
            }
        }

        /// <summary>
        /// Both values default to an empty string, so a missing key still reaches `AddRoute` as an
        /// empty gateway.
        /// </summary>
        private static void ToModelMpComplect(Controller kp, ParserNetStart iniFile) {
            var gate1 = iniFile.ReadValue(Gate1Template, string.Empty);
            var gate2 = iniFile.ReadValue(Gate2Template, string.Empty);
            LogicNetwork.AddRoute(kp, "0.0.0.1", gate1, KP_Interface.VirtualChannel_1);
            LogicNetwork.AddRoute(kp, "0.0.0.1", gate2, KP_Interface.VirtualChannel_2);
        }

        public IEnumerable<string> FromModel(Controller kp, string dir) {
            // Without duplicate routes the file holds just one empty line, turning off the gateway
            // switching.
            var script = _emptyScript;
            var net = new ParserNetStart();
            var routeFirst = LogicNetwork.GetDefaultGateways(kp).ToList();
            // Gateway-switching only applies when at least two routes share a destination.
            var listDups = GetDuplicateSrcAddrRoutes(routeFirst);
            if (listDups != null) {
                // Works on a copy so the shared template field is never altered by saving.
                script = new string[_scriptGates.Length];
                _scriptGates.CopyTo(script, 0);
                WriteParams(listDups, net);
                // Only the first server slot is set, to 0.0.0.0. The other fifteen server
                // variables stay as they are in the template.
                WriteDefaultIPAddress(net);
            }
            string path = ExtensionsPath.CombineWin(dir, "/etc/netstartOptions");
            net.SaveFile(path, script);

            // The croute helper is always copied, even when the script is empty.
            ConfigurationFromFolderFiles.CopyToFolderTM_ByName("croute", dir);

            // Both paths are relative to `dir`.
            return new[] { "/etc/netstartOptions", "/TM/croute" };
        }

        private void WriteDefaultIPAddress(ParserNetStart net) {
            net.WriteValue(string.Format(ServerTemplate, MinServerNumber), "0.0.0.0");
        }

        private void WriteIPAddressesFromChannels(Controller kp, ParserNetStart net) {
            var listAdresses = LogicNetwork.GetIPAddressesFromChannels(kp);
            for (int i = MinServerNumber; i <= MaxServerNumber; i += 1) {
                if (i >= listAdresses.Count) {
                    break;
                }
                var item = listAdresses.ElementAt(i);
                net.WriteValue(string.Format(ServerTemplate, i), item);
            }
        }

        /// <summary>
        /// For example, routes A via gw1, A via gw2 and B via gw3 yield one group for A holding two
        /// routes, while B is dropped.
        /// </summary>
        private List<IGrouping<string, RouteSettings>> GetDuplicateSrcAddrRoutes(IList<RouteSettings> routes) {
            // Gateways that IsSkipIp accepts for a prefix of 24 are left out before grouping by
            // destination.
            var listDuplicates = routes.Where(r => !Netstart.IsSkipIp(r.Gateway, 24)).GroupBy(r => r.Destination)
                .Where(g => g.Count() > 1).ToList();
            if (listDuplicates.Any()) {
                return listDuplicates;
            }
            // Returns null rather than an empty list, which is how `FromModel` decides to keep the
            // blank script.
            return null;
        }

        private void WriteParams(List<IGrouping<string, RouteSettings>> ipRoutes, ParserNetStart net) {
            if (ipRoutes != null && ipRoutes.Count > 0) {
                // Only the first duplicate group is used: its first gateway becomes G1 and its
                // last becomes G2, so any middle gateways are dropped.
                var rs = ipRoutes.First();
                var gateFirst = rs.First().Gateway;
                var gateLast = rs.Last().Gateway;
                net.WriteValue(Gate1Template, gateFirst);
                net.WriteValue(Gate2Template, gateLast);
            }
        }
    }

}
