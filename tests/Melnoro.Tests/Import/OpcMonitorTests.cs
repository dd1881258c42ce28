using System;
using System.IO;
using System.Reflection;
using AddressSpaceStorage.Xml;
using Grid;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.ImportExport;
using Melnoro.Tests.Dictionaries;
using OPC;
using Xunit;

namespace Melnoro.Tests.Import
{
    /// <summary>
    /// The watch for new controller configurations as the Engine runs it: OpcMonitor connects
    /// (what its window loop does once it has found the server, which needs Windows),
    /// ConfigMonitor finds the controller with a "Феникс" branch, ControllerMonitor sees a new
    /// config checksum, and the Engine rates the config against the stand-in server.
    /// </summary>
    [Collection("OPC DA space")]
    public class OpcMonitorTests
    {
        [Fact]
        public void ANewConfigChecksumReachesTheEngineRated()
        {
            using (var server = new MergePlanTests.Server())
            {
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;

                // The server: КП_07 with its description and the "Феникс" branch the configurator writes to.
                var kp = server.Kp;
                OpcDaSpace.SetValue(kp, (int)OPCBase.PropertyType.Description, "КП Север");
                OpcDaSpace.SetValue(kp.Parent, (int)OPCBase.PropertyType.Description, "Подстанция");
                OpcDaSpace.PropertyNames[1] = "CRC_конфигурации";
                OpcDaSpace.PropertyNames[2] = "Путь_к_конфигурации";
                var phoenix = OpcDaSpace.Add(kp, "Феникс", (int)OPCBase.ObjectType.TimeTask, 0, 1);
                OpcDaSpace.SetValue(phoenix, 1, 0);
                OpcDaSpace.SetValue(phoenix, 2, archive);

                var engine = new Engine(dictionary, space);
                var changed = new System.Collections.Concurrent.BlockingCollection<NewConfigDescriptor>();
                engine.ConfigChanged += (o, e) => changed.Add(e.ConfigDescriptor);
                engine.Run();
                try
                {
                    typeof(OpcMonitor).GetMethod("ConnectToOpc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(engine.Monitor, null);
                    // Connected, or already computing the changes of the config the monitor found on connecting
                    Assert.Contains(engine.Monitor.State, new[] { OpcMonitor.MonitorState.Connected, OpcMonitor.MonitorState.ComputeChangesFor });

                    // The configurator wrote a new config (no ".processed" marker beside it): its
                    // checksum changes on the server.
                    OpcDaSpace.SetValue(phoenix, 1, 12345);
                    Assert.True(changed.TryTake(out var config, 30000), "the new config was not reported");
                    Assert.Equal("Канал_1.КП_07", config.ControllerItemId);
                    Assert.Equal("Подстанция", config.ChannelName);
                    Assert.Equal("КП Север", config.ControllerName);
                    Assert.Equal(archive, config.ConfigPath);
                    Assert.Equal(Force.Crc32.Crc32Algorithm.Compute(File.ReadAllBytes(archive)), config.Crc);
                    Assert.Equal(ChangesLevel.UnsafeChanges, config.Level);
                }
                finally
                {
                    engine.Stop();
                }
            }
        }
    }
}
