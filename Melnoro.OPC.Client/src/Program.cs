/*
 * Reads an id, a host and a port from the command-line arguments, prints a title and version, then
 * runs one of two connection checks; Main returns 0 on success and -1 on failure. With the v5 id,
 * a core client and a config client connect over TCP to host:port, start, read roots, stop and
 * disconnect. With any other id, a COM runtime is created by CLSID, an OpcServer is connected by
 * the fixed v3 id, and the runtime's server state decides the result. In both checks an
 * exception's message is printed and the check reports failure.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Valnevia.OPC.Core.Client;
using OPC.Data;

namespace Melnoro.OPC.Client
{
    class Program
    {
        private const string titleOPCClient = "Утилита по проверке доступа к OPC серверу и его функциям";
        private const string versionClient = "0.0.0.1";
        private const string appName = "Melnoro.OPC.Client";
        private const string OpcAppIdV3 = "VALNEVIA.OPCServerOm3";
        private const string OpcAppIdV5 = "VALNEVIA.OPCServerOm5";
        private const string HostOPCDef = "localhost";
        private const int PortOPCDef = 7081;
        private const string attrOPCId = "opcid";
        private const string attrHost = "host";
        private const string attrPort = "port";
        private static CoreClient _opcCore;
        private static ConfigClient _opcConfig;

        public static int Main()
        {
            var customOpcAppId = string.Empty;
            var opcHost = HostOPCDef;
            var opcPort = PortOPCDef;

            var args = Environment.GetCommandLineArgs();

            if (args.Length >= 2)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    string arg = args[i];

                    // Keys match as substrings anywhere in the lowered argument, so one argument
                    // can set several values. For example, "opcid=host1" contains both "opcid" and
                    // "host", so it sets both the id and the host to "host1". Only the matching
                    // uses the lowered copy, so values keep their case, and later arguments
                    // override earlier ones.
                    if (arg.ToLower(CultureInfo.InvariantCulture).IndexOf(attrOPCId, StringComparison.Ordinal) >= 0)
                    {
                        customOpcAppId = GetStringAttributeValue(arg);
                    }

                    if (arg.ToLower(CultureInfo.InvariantCulture).IndexOf(attrHost, StringComparison.Ordinal) >= 0)
                    {
                        opcHost = GetStringAttributeValue(arg);
                    }

                    // A value that fails to parse resets the port to 7081 rather than keeping an
                    // earlier parsed port, so "port=9000 port=abc" ends at 7081.
                    if (arg.ToLower(CultureInfo.InvariantCulture).IndexOf(attrPort, StringComparison.Ordinal) >= 0)
                        opcPort = GetIntAttributeValue(arg, PortOPCDef);
                }
            }

            Console.WriteLine($"[{titleOPCClient}]");
            Console.WriteLine($"[Версия - {versionClient}]");
            if (!CheckOPCConnection(customOpcAppId, opcHost, opcPort))
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns everything after the first '=', so "host=a=b" yields "a=b". An argument with no
        /// '=' yields an empty string.
        /// </summary>
        private static string GetStringAttributeValue(string attrItem)
        {
            var result = string.Empty;

            var idx = attrItem.IndexOf('=');
            if (idx >= 0 && idx < attrItem.Length)
                result = attrItem.Substring(idx + 1);

            return result;
        }
        /// <summary>
        /// Empty, non-numeric or out-of-int-range text all give defValue.
        /// </summary>
        private static int GetIntAttributeValue(string attrItem, int defValue)
        {
            var result = defValue;

            if (int.TryParse(GetStringAttributeValue(attrItem), out int outValue))
                result = outValue;

            return result;
        }

        private static bool CheckOPCConnection(string customOpcAppId = "", string host = "localhost", int port = 7081)
        {

            // Only an exact, case-sensitive "VALNEVIA.OPCServerOm5" selects the network check. Any
            // other id, including none, falls through to the COM check, and host and port are then
            // ignored.
            if (customOpcAppId == OpcAppIdV5)
            {
                return CheckOPC5Connection(host, port);
            }

            return CheckInterop();
        }
        private static bool CheckOPC5Connection(string host = "localhost", int port = 7081)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                _opcCore = new CoreClient();

                _opcConfig = new ConfigClient();

                _opcCore.SetTcpServiceAddress(host, port);

                _opcCore.Init(appName, false);

                _opcConfig.SetTcpServiceAddress(host, port);
                _opcConfig.SetClientInfo(appName, assembly.GetType().GUID);

                if (!_opcCore.IsConnected || !_opcConfig.IsConnected)
                {
                    return false;
                }

                // The roots returned are discarded. Success here means that every call from Start
                // to Disconnect completed without throwing.
                _opcCore.Start();

                _opcConfig.GetRoots();

                _opcCore.Stop();

                _opcCore.Disconnect();
                _opcConfig.Disconnect();
            }
            catch (Exception ex)
            {
                // Only the message is printed. The false result makes Main exit with -1.
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        private static bool CheckInterop()
        {
            var oldOpc = false;
            try
            {
                var opcRuntime =
                    (OPCServerEx.OPCRuntime)Activator.CreateInstance(
                        Marshal.GetTypeFromCLSID(
                            new Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591")));

                var op = new OpcServer();

                op.Connect(OpcAppIdV3);

                op.SetClientName(appName);

                // True is returned only when creation, connect, client naming and the state query
                // all finish without throwing and the runtime reports true through the out
                // parameter. If anything throws earlier, oldOpc keeps its initial false.
                opcRuntime.GetServerState(out oldOpc);

                op.Disconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            if (!oldOpc)
            {
                return false;
            }
            return true;
        }
    }
}
