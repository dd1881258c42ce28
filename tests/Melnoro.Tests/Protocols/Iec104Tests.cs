using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using lib60870;
using lib60870.CS101;
using Melnoro.IecLibrary;
using Xunit;

namespace Melnoro.Tests.Protocols
{
    /// <summary>
    /// The IEC 60870-5-104 client Iec10X (Melnoro.IecLibrary) against the controller stand-in on a free loopback port.
    /// </summary>
    [Collection("Controller stand-in")]
    public class Iec104Tests : IDisposable
    {
        private readonly Controller.StandIn _controller;
        private readonly int _port;
        private readonly Iec10X _iec = new Iec10X();

        public Iec104Tests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "iec104-" + Guid.NewGuid().ToString("N"));
            _controller = new Controller.StandIn(new Controller.ControllerState(dir));
            _port = _controller.StartIec104(0, 1, "secret");
        }

        public void Dispose()
        {
            _iec.Disconnect();
            _controller.Stop();
        }

        private void Connect()
        {
            Assert.True(_iec.Configure(1, "127.0.0.1", _port));
            Assert.True(_iec.IsConnected());
        }

        [Fact]
        public void ParametersWrittenAreReadBackAndInterrogated()
        {
            Connect();
            Assert.True(_iec.WriteIec(500, 12.5f));
            Assert.True(_iec.WriteIec(501, (ushort)1234));
            Assert.True(_iec.WriteIec(502, 0xDEADBEEFu));
            Assert.True(_iec.WriteIec(503, true));

            Assert.Equal(12.5f, _iec.ReadFloat(500));
            Assert.Equal((ushort)1234, _iec.ReadUInt16(501));
            Assert.Equal(0xDEADBEEFu, _iec.ReadUInt32(502));
            Assert.True(_iec.ReadBool(503));
            // an address the controller does not have is refused, not waited for
            Assert.Null(_iec.ReadFloat(999));

            var values = new Dictionary<int, ParamVariant>();
            Assert.True(_iec.Interrogation(QualifierOfInterrogation.STATION, ref values));
            Assert.Equal(new[] { 500, 501, 502, 503 }, values.Keys.OrderBy(k => k));
            Assert.Equal(12.5f, (float)values[500]);
            Assert.Equal(0xDEADBEEFu, (uint)values[502]);
            Assert.Equal(0xDEADBEEFu, _iec.ReadUInt32FromInterrogationGroup(QualifierOfInterrogation.STATION, 502));
        }

        [Fact]
        public void TimeTuCommandAndAuthorisationReachTheController()
        {
            Connect();
            var time = DateTime.Now.AddHours(-3);
            Assert.True(_iec.WriteTime(time));
            Assert.InRange((_controller.State.Now - time).TotalSeconds, -1, 5);

            // a TU command is a single command to the TU's address
            var tu = new ParamVariant();
            tu.SetValue(true);
            Assert.True(_iec.WriteParam(10950, tu));
            Assert.True(_controller.State.Get(10950).ToBool());

            Assert.True(_iec.Authorize(Encoding.ASCII.GetBytes("secret")));
            for (int i = 0; i < 50 && _controller.State.LastPassword == null; i++) System.Threading.Thread.Sleep(20);
            Assert.Equal("secret", Encoding.ASCII.GetString(_controller.State.LastPassword));
        }

        [Fact]
        public void FilesGoBothWaysAndSystemCommandsAnswer()
        {
            Connect();
            var data = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            var progress = new List<int>();
            Assert.True(_iec.WriteFile(17, data, (n, sent) => progress.Add(sent)));
            Assert.Equal(data, _controller.State.GetFile(17));
            Assert.Equal(1000, progress.Last());

            byte[] back = null;
            Assert.True(_iec.ReadFile(17, ref back));
            Assert.Equal(data, back);

            // a file the controller does not have is refused
            byte[] none = null;
            Assert.False(_iec.ReadFile(18, ref none));

            Assert.Equal("hello\n", _iec.ExecuteSystemCommand("echo hello"));
        }

        [Fact]
        public void LostConnectionIsReportedAndProbesFindTheController()
        {
            Assert.True(_iec.TryConnect("127.0.0.1", _port));
            Connect();
            _controller.Stop();
            for (int i = 0; i < 100 && _iec.IsConnected(); i++) System.Threading.Thread.Sleep(20);
            Assert.False(_iec.IsConnected());
            Assert.Equal(Melnoro.IecLibrary.ErrorCode.ConnectionTerminatedByServer, _iec.ErrorCode());
            Assert.Equal("Соединение разорвано по инициативе сервера", _iec.ErrorMessage());
            Assert.False(_iec.WriteIec(500, 1f));
        }

        /// <summary> A host that answers the ping but whose IEC port is closed is found without a controller, not thrown on. </summary>
        [Fact]
        public void AProbeOfAClosedPortFindsNoController()
        {
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.False(_iec.TryConnect("127.0.0.1", port));
        }
    }
}
