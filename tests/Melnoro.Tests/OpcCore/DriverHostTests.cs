using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using OPCBase;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;
using Valnevia.OPC.Plugin.Om.QualaRa;
using Valnevia.OPC.Plugin.Om.QualaRa.ValneviaDrv;
using Xunit;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>The driver host Valnevia.OPC.Plugin.Om.ObroTia started as its plug-in starts it, driven by Valnevia.OPC.Plugin.Om.QualaRa's ObroTiaClnt, on the driver stand-in.</summary>
    // One at a time: Mono's duplex channels of one process get in each other's way.
    [Collection("Duplex WCF")]
    public class DriverHostTests
    {
        /// <summary>Valnevia.OPC.Plugin.Om.QualaRa's client with the binding Mono can make (see MonoChannels).</summary>
        class TestObroTiaClnt : ObroTiaClnt
        {
            public TestObroTiaClnt(int id, string hostName) : base(id, hostName) { }

            protected override ValneviaDrvServiceClient CreateChannel()
            {
                return MonoChannels.Keep(new ValneviaDrvServiceClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress())));
            }
        }

        static readonly string HostExe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../../Valnevia.OPC.Plugin.Om.ObroTia/bin/Debug/net48/Valnevia.OPC.Plugin.Om.ObroTia.exe"));

        [Fact]
        public void TheHostLoadsTheSpaceAndCallsBackPropertiesAndObjectData()
        {
            // The host tells "hostId:port" (UTF-16) to the port its parent listens on.
            var parent = new TcpListener(IPAddress.Loopback, 0);
            parent.Start();
            var parentPort = ((IPEndPoint)parent.LocalEndpoint).Port;
            TestObroTiaClnt client = null;
            var host = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} 3 {2}", HostExe, parentPort, Process.GetCurrentProcess().Id))
            { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(HostExe) });
            try
            {
                Assert.True(parent.Server.Poll(30 * 1000 * 1000, SelectMode.SelectRead));
                string told;
                using (var s = parent.AcceptSocket())
                {
                    var buffer = new byte[100];
                    System.Threading.Thread.Sleep(200);
                    told = Encoding.Unicode.GetString(buffer, 0, s.Receive(buffer));
                }
                Assert.StartsWith("3:", told);

                client = new TestObroTiaClnt(3, "ObroTia 3");
                client.SetTcpServiceAddress("localhost", int.Parse(told.Substring(2)));
                var changes = new List<PropertyCallback>();
                var read = new List<int>();
                var written = new Dictionary<int, byte[]>();
                var restarts = 0;
                client.OnPropsChanged += p => { lock (changes) changes.AddRange(p); };
                client.OnReadObjectData += (int id, out byte[] data) => { read.Add(id); data = new byte[] { 1, 2, (byte)id }; return 0; };
                client.OnWriteObjectData += (id, data) => { written[id] = data; return 0; };
                client.OnNeedRestartService += id => restarts++;

                client.SetDicProperties(new[] { new DicProperty { id = 100, name = "Значение" } });
                var notCreated = client.SetSpace(new[]
                {
                    new ObjectDescriptor { Id = 1, ParentId = -1, ObjectType = ObjectType.Root, Name = "Root" },
                    new ObjectDescriptor { Id = 2, ParentId = 1, ObjectType = ObjectType.Channel, Number = 1, Name = "Канал_1" },
                }, new[]
                {
                    new PropertyDescriptor { Id = 10, OwnerId = 2, TypeId = 100, Value = 5, Quality = 192, Timestamp = DateTime.Now },
                }, DateTime.Now, 3);
                client.Run();
                client.Prepare(new[] { 10 });
                var polled = changes.Count;
                var set = client.SetProperties(new[] { new SetPropertyData(10, 7, DateTime.Now.ToOADate(), 192), new SetPropertyData(99, 1) });
                client.PoolService();

                Assert.Empty(notCreated);
                // The driver read the channel's data when it started.
                Assert.Equal(new[] { 2 }, read);
                Assert.Equal(1, polled);
                Assert.Equal(new[] { 0, 1 }, set);
                Assert.Equal(new[] { 10, 10 }, changes.Select(c => c.Id).ToArray());
                Assert.Equal(192, changes[1].Quality);
                Assert.Equal(0, restarts);

                client.BeforeStop();
                client.Stop();
                // ... and gave it back when it closed.
                Assert.Equal(new byte[] { 1, 2, 2 }, written[2]);
                // Disconnect ends the session; under Mono the service instance is not disposed then
                // (no IsTerminating), so the host does not end with it here and is killed below.
                client.Disconnect();
            }
            finally
            {
                client?.Disconnect();
                MonoChannels.EndAll();
                parent.Stop();
                if (!host.HasExited) host.Kill();
            }
        }
    }
}
