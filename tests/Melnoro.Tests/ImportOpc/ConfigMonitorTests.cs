using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Melnoro.Import.OPC.Model.Client;
using OPC;
using Xunit;

namespace Melnoro.Tests.ImportOpc
{
    /// <summary>
    /// ConfigMonitor → ControllerMonitor against the stand-in OPC DA server: a controller with a
    /// "Феникс" branch is watched; a config file whose CRC has no ".processed" marker is reported
    /// with its path, CRC, channel and controller names; once marked it is not reported again.
    /// </summary>
    // The stand-in OPC DA server has one tree a process, which OpcChannelSearchTests fill too.
    [Collection("OPC DA space")]
    public class ConfigMonitorTests
    {
        const int Crc = 1, Path_ = 2, Description = 3;

        [Fact]
        public void ReportsNewConfigOnceUntilMarkedProcessed()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var configPath = Path.Combine(dir, "kp1.zip");
            var content = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            File.WriteAllBytes(configPath, content);

            OpcDaSpace.Clear();
            OpcDaSpace.PropertyNames[Crc] = "CRC_конфигурации";
            OpcDaSpace.PropertyNames[Path_] = "Путь_к_конфигурации";
            OpcDaSpace.PropertyNames[Description] = "Описание";
            var channel = OpcDaSpace.Add(OpcDaSpace.Root, "Канал_1", 1, 0, 1);
            OpcDaSpace.SetValue(channel, Description, "Подстанция");
            var kp = OpcDaSpace.Add(channel, "КП_1", 2, 0, 1);
            OpcDaSpace.SetValue(kp, Description, "КП Север");
            OpcDaSpace.Add(channel, "КП_2", 2, 0, 2); // no "Феникс" branch: not watched
            var phoenix = OpcDaSpace.Add(kp, "Феникс", 4, 0, 1);
            OpcDaSpace.SetValue(phoenix, Crc, 0);
            OpcDaSpace.SetValue(phoenix, Path_, configPath);

            var type = typeof(NewConfigDescriptor).Assembly.GetType("Melnoro.Import.OPC.Model.Client.ConfigMonitor");
            var monitor = Activator.CreateInstance(type, true);
            var received = new System.Collections.Concurrent.ConcurrentQueue<NewConfigDescriptor>();
            EventHandler<NewConfigEventArgs> handler = (s, e) => received.Enqueue(e.ConfigDescriptor);
            type.GetEvent("ConfigChanged").AddEventHandler(monitor, handler);
            type.GetMethod("Run").Invoke(monitor, null);
            try
            {
                OpcDaSpace.SetValue(phoenix, Crc, 12345);
                Assert.True(SpinWait.SpinUntil(() => received.Count > 0, 10000), "no new config reported");
                System.Threading.Thread.Sleep(300);
                var d = received.First();
                Assert.Equal("Канал_1.КП_1", d.ControllerItemId);
                Assert.Equal("Канал_1", d.ChannelItemId);
                Assert.Equal("Подстанция", d.ChannelName);
                Assert.Equal("КП Север", d.ControllerName);
                Assert.Equal(configPath, d.ConfigPath);
                Assert.Equal(Force.Crc32.Crc32Algorithm.Compute(content), d.Crc);

                // Marked as processed: the same file is not reported again.
                ControllerMonitorMark(d);
                while (received.TryDequeue(out _)) { }
                OpcDaSpace.SetValue(phoenix, Crc, 12346);
                System.Threading.Thread.Sleep(1500);
                Assert.Empty(received);

                // The file changes: reported again.
                File.WriteAllBytes(configPath, new byte[] { 9, 9 });
                OpcDaSpace.SetValue(phoenix, Crc, 12347);
                Assert.True(SpinWait.SpinUntil(() => received.Count > 0, 10000), "changed config not reported");
                Assert.Equal(Force.Crc32.Crc32Algorithm.Compute(new byte[] { 9, 9 }), received.First().Crc);
            }
            finally
            {
                type.GetMethod("Stop").Invoke(monitor, null);
                OpcDaSpace.Clear();
                Directory.Delete(dir, true);
            }
        }

        static void ControllerMonitorMark(NewConfigDescriptor d)
        {
            var type = typeof(NewConfigDescriptor).Assembly.GetType("Melnoro.Import.OPC.Model.Client.ControllerMonitor");
            var crc = BitConverter.GetBytes(d.Crc);
            type.GetMethod("MarkAsProcessed", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { d, crc });
        }
    }
}
