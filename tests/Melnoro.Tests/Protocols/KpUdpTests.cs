using System;
using System.IO;
using System.Linq;
using Melnoro.UDPclient;
using Xunit;
using ModelSettings = Melnoro.Model.Properties.Settings;

namespace Melnoro.Tests.Protocols
{
    /// <summary>
    /// The UDP service of the controllers (KPUDPService, Melnoro.UDPclient) against the controller stand-in's UDP service on
    /// 127.0.0.1: the broadcast address and the port are pointed at it by their settings.
    /// </summary>
    [Collection("Controller stand-in")]
    public class KpUdpTests : IDisposable
    {
        private readonly Controller.StandIn _controller;
        private readonly KPUDPService _udp;

        public KpUdpTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "kp-udp-" + Guid.NewGuid().ToString("N"));
            _controller = new Controller.StandIn(new Controller.ControllerState(dir));
            File.WriteAllText(Path.Combine(dir, "melnoro.ini"),
                "[Main]\nName=КП Север\nGuid=5d1c2f0e-8a34-4b7e-9a51-1c2d3e4f5a6b\nUID=7\n");
            // the stand-in on a free port of the loopback, which the service's port setting names
            ModelSettings.Default.UdpPort = _controller.StartUdp(0);
            ModelSettings.Default.UdpBroadcastAddress = "127.0.0.1";
            _udp = new KPUDPService();
        }

        public void Dispose()
        {
            _udp.StopService();
            _controller.Stop();
            ModelSettings.Default.UdpBroadcastAddress = "255.255.255.255";
            ModelSettings.Default.UdpPort = 4800;
        }

        [Fact]
        public void SearchFindsTheControllerWithItsDescriptionAndAddresses()
        {
            var found = _udp.FindAllKP().ToList();

            var kp = Assert.Single(found);
            Assert.Equal("020000004801", kp.ParamIP[0].MAC);
            Assert.Equal("020000004803", kp.ParamIP[2].MAC);
            Assert.Equal("КП Север", kp.Name);
            Assert.Equal(7, kp.UID);
            Assert.Contains("127.0.0.1", kp.ParamIP[0].NetIPs);
            // the routes to the gateways are added for the search and taken away after it (sent without waiting)
            for (int i = 0; i < 100 && _controller.UdpReceived.Count(l => l.StartsWith("route ")) < 10; i++) System.Threading.Thread.Sleep(20);
            Assert.Equal(10, _controller.UdpReceived.Count(l => l.StartsWith("route ")));
            Assert.Empty(_controller.State.Routes);
        }

        [Fact]
        public void ChangeIpSetsEveryInterfaceOfTheController()
        {
            _udp.ChangeIP("02:00:00:00:48:01", "127.0.0.5", "255.255.255.0");

            for (int i = 0; i < 100 && _controller.State.Addresses[2] != "127.0.0.5"; i++) System.Threading.Thread.Sleep(20);
            Assert.Equal(new[] { "127.0.0.5", "127.0.0.5", "127.0.0.5" }, _controller.State.Addresses);
            Assert.Equal("255.255.255.0", _controller.State.Masks[0]);
        }

        /// <summary>
        /// A file read from the controller part by part (KPUDPService.TryGetFile, the parts answered as Melnoro.UDPclient's
        /// FakeServerForTests sends them, 482 bytes of file a part) whose last part is 485 bytes long comes whole: the
        /// 482 bytes of the second part do not end the transfer.
        /// </summary>
        [Fact]
        public void AFileWhoseLastPartIsLongerThanAPartIsReadWhole()
        {
            var remote = Path.GetTempFileName();
            var local = Path.GetTempFileName();
            var content = Enumerable.Range(0, 482 + 485).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(remote, content);
            _udp.isTest = true;
            _udp.SetIPAddress("127.0.0.1");
            _udp.PutRepliesForTest(FakeServerForTests.GetFileEx_ServerSendsFile(remote, new uint[0]), "0A0000000001");

            Assert.True(_udp.TryGetFile("/KPR/BASE/file.bin", content.Length, local, "0A0000000001", out _, out _));
            Assert.Equal(content, File.ReadAllBytes(local));
        }
    }
}
