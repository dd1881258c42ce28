/*
 * Finds the channels and controllers exposed by the OPC server and checks whether an OPC server
 * answers. Controllers connects to the v3 server, browses the root branches for channels and each
 * channel's branches for controllers, then hands the resulting "channel.controller" IDs to
 * ControllersDescriptionReader. Both server checks launch a helper executable from this assembly's
 * folder and treat exit code 0 within a timeout as success.
 */
namespace Melnoro.Channel.OPC
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using global::OPC.Data;
    using System.Text.RegularExpressions;

    using OPCBase;

    using Melnoro.IKPBasis;

    public static class Utils
    {
        /// <summary>
        /// Resolved relative to the folder of the executing assembly, not the working directory.
        /// </summary>
        public const string OpcClientFileName = "Melnoro.OPC.Client.exe";
        public const string OpcAppId = "VALNEVIA.OPCServerOm3";
        public const string OpcAppV5Id = "VALNEVIA.OPCServerOm5";
        public const string defOPC5Host = "localhost";
        public const int defOPC5Port = 7081;

        /// <summary>
        /// Neither pattern is anchored, so IsMatch accepts any branch name that merely contains the
        /// pattern.
        /// </summary>
        private const string ChannelRegExPattern = @"Канал_\d+";
        private const string ControllerRegExPattern = @"КП_\d+";
        private static readonly Regex ChannelRegEx;
        private static readonly Regex ControllerRegEx;

        static Utils()
        {
            ChannelRegEx = new Regex(ChannelRegExPattern);
            ControllerRegEx = new Regex(ControllerRegExPattern);
        }

        /// <summary>
        /// Always connects with the v3 id, whatever the caller's OPCType.
        /// </summary>
        public static IEnumerable<ControllerInfo> Controllers()
        {
            OpcServer server = new OpcServer();
            server.Connect(OpcAppId);
            server.SetClientName("Melnoro.Channel.OPC");

            var controllers = (from channel in FindChannels(server)
                    from c in FindControllers(server, channel)
                    select c).ToArray();

            // Blocks for up to ten seconds while the descriptions are read, so it must run before
            // the disconnect below.
            var descriptionReader = new ControllersDescriptionReader(server, controllers);

            server.Disconnect();

            // The query is lazy, but it reads only the reader's filled dictionaries, so
            // enumerating it after the disconnect still works.
            return descriptionReader.Controllers;
        }

        public static IEnumerable<string> FindChannels(OpcServer server)
        {
            // Browse runs immediately rather than on enumeration, and moving to the root first
            // makes the result independent of any earlier browse position.
            server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, string.Empty);
            ArrayList arlist;
            server.Browse(OPCBROWSETYPE.OPC_BRANCH, out arlist);

            return from item in arlist.Cast<string>()
                   where ChannelRegEx.IsMatch(item)
                   select item;
        }

        public static IEnumerable<string> FindControllers(OpcServer server, string channelName)
        {
            // Browse position is shared server state; each call moves there explicitly, so calls
            // made one per channel inside the Controllers query do not disturb each other.
            server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, channelName);
            
            ArrayList arlist;
            server.Browse(OPCBROWSETYPE.OPC_BRANCH, out arlist);

            return from item in arlist.Cast<string>()
                   where ControllerRegEx.IsMatch(item)
                   select $"{channelName}.{item}";
        }

        /// <summary>
        /// HostName and PortNum are used only for OPCv5; any other type than the two known ones
        /// returns false.
        /// </summary>
        public static bool CheckOPCServer(OPCType type, string HostName = defOPC5Host, int PortNum = defOPC5Port)
        {
            switch (type)
            {
                case OPCType.OPCv3: return CheckOPCInterop();
                case OPCType.OPCv5: return CheckOPCv5(HostName, PortNum);
                default: return false;
            }
        }

        public static string GetOPCIdByType(OPCType type)
        {
            switch (type)
            {
                case OPCType.OPCv3: return OpcAppId;
                case OPCType.OPCv5: return OpcAppV5Id;
                default:
                    // Unknown types get a fixed label instead of an exception.
                    return "Неизвестный";
            }
        }

        //Проверяет доступность OPC сервера
        //если он установлен и запущен, тогда возвращает true
        private static bool CheckOPCv5(string HostName = defOPC5Host, int PortNum = defOPC5Port)
        {
            Process process = new Process();
            try
            {
                var appFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string FullFileName = Path.Combine(appFilePath, OpcClientFileName);

                // Removing quotes and backslashes keeps the host from ending the quoted argument
                // early; a null host yields "host=".
                string safeHostName = (HostName ?? string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty);

                process.StartInfo.FileName = FullFileName;
                process.StartInfo.Arguments = $"opcid={OpcAppV5Id} \"host={safeHostName}\" port={PortNum}";

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();

                // If the helper has not exited after five seconds, reading ExitCode throws
                // InvalidOperationException, which the catch turns into false.
                process.WaitForExit(5000);

                if (process.ExitCode == 0)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try
                {
                    // HasExited throws if the process never started, and Kill throws if it exits
                    // in between; both are InvalidOperationException and are ignored, so the check
                    // never throws.
                    if (!process.HasExited) process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private static bool CheckOPCInterop()
        {
            Process process = new Process();
            try
            {
                var appFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string FullFileName = Path.Combine(appFilePath, OpcClientFileName);

                process.StartInfo.FileName = FullFileName;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();

                // The interop check allows three seconds and passes no arguments; a timeout ends
                // in false the same way as above.
                process.WaitForExit(3000);

                if (process.ExitCode == 0)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try
                {
                    if (!process.HasExited) process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
