/*
 * Connects to an OPC server, finds each controller under each channel whose browse branches
 * include the configuration source object, and starts one ControllerMonitor for every such
 * controller. Each monitor's ConfigChanged is passed on through this class's own ConfigChanged,
 * with the monitor as sender. Run and Stop share the server connection and the monitor list. Stop
 * stops every monitor before it disconnects and clears the server, so Run can connect again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPC.Data;
using Thread.Utils;

namespace Melnoro.Import.OPC.Model.Client
{
    class ConfigMonitor
    {


        private const string OpcAppId = "VALNEVIA.OPCServerOm3";
        private const string ConfigSourceObjectName = "Феникс";

        private OpcServer _server;
        private readonly List<ControllerMonitor> _controllerMonitors;

        public ConfigMonitor()
        {
            _controllerMonitors = new List<ControllerMonitor>();
        }

        public void Run()
        {
            // A non-null server means Run already succeeded, so a second call is ignored until
            // Stop clears it.
            if (_server != null)
                return;

            _server = new OpcServer();
            _server.Connect(OpcAppId);

            _server.SetClientName("Монитор конфигурации Феникс");

            foreach (string channelItemId in Channel.OPC.Utils.FindChannels(_server).ToArray())
            {
                string[] readyControllers = Channel.OPC.Utils.FindControllers(_server, channelItemId).Where(IsMelnoroReadyController).ToArray();
                // The handler is attached before the monitor's Run, so changes reported once
                // monitoring starts reach it. AddRange enumerates the lazy Select at once, so
                // every monitor is created and started here.
                _controllerMonitors.AddRange(readyControllers.Select(c =>
                    {
                        var monitor = new ControllerMonitor(_server, c);
                        monitor.ConfigChanged += OnConfigChanged;
                        monitor.Run();
                        return monitor;
                    }));
            }
        }

        public void Stop()
        {
            if (_server == null)
                return;

            foreach (ControllerMonitor monitor in _controllerMonitors)
            {
                monitor.Stop();
            }
            _controllerMonitors.Clear();

            _server.Disconnect();
            _server = null;
        }

        public event EventHandler<NewConfigEventArgs> ConfigChanged;

        private void OnConfigChanged(object sender, NewConfigEventArgs e)
        {
            if (ConfigChanged != null)
                e.Raise(sender, ref ConfigChanged);
        }

        private bool IsMelnoroReadyController(string controllerItemId)
        {
            // Moves the server's shared browse position to the controller so the Browse below
            // lists that controller's branches. The position is left there after the call.
            _server.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, controllerItemId);
            System.Collections.ArrayList collection;
            _server.Browse(OPCBROWSETYPE.OPC_BRANCH, out collection);
            return collection.Cast<string>().Any(item => item == ConfigSourceObjectName);
        }


    }
}
