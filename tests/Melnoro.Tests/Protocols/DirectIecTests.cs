using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IecDriver;
using lib60870;
using Melnoro.Channel.Direct.IEC;
using Xunit;

namespace Melnoro.Tests.Protocols
{
    /// <summary>
    /// The operations of Melnoro.Channel.Direct.IEC (DirectIEC: open, parameters, general request, files, system commands, TU) over a driver
    /// channel (stubs/IecDriver, which talks IEC 60870-5-104 through Iec10X) to the controller stand-in.
    /// </summary>
    [Collection("Controller stand-in")]
    public class DirectIecTests : IDisposable
    {
        private readonly Controller.StandIn _controller;
        private readonly IecDriverChannel _driver = new IecDriverChannel();
        private readonly DirectIEC _iec;
        private readonly int _port;

        public DirectIecTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "direct-iec-" + Guid.NewGuid().ToString("N"));
            _controller = new Controller.StandIn(new Controller.ControllerState(dir));
            _port = _controller.StartIec104(0, 1, "secret");
            var device = _driver.AddDevice("КП1");
            _driver.AddParameter(device, 500);
            _driver.AddParameter(device, 501);
            _driver.AddTu(device, 10950);
            _iec = new DirectIEC(_driver, device);
        }

        public void Dispose()
        {
            _driver.Dispose();
            _controller.Stop();
            _closed.Dispose();
        }

        // a port bound but not listening: connects are refused and no other server can take it meanwhile
        private readonly Socket _closed = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        private int ClosedPort()
        {
            if (!_closed.IsBound) _closed.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)_closed.LocalEndPoint).Port;
        }

        [Fact]
        public void OpensOnTheAnsweringPortThenWritesReadsAndPollsParameters()
        {
            // the first port has no controller: the operation moves on to the next one
            Assert.Equal(_port, _iec.TryOpen("127.0.0.1", new[] { ClosedPort(), _port }, 1, null, 10000));

            Assert.True(_iec.WriteParameter(500, 12.5f, null, 5000));
            Assert.True(_iec.WriteParameter(501, 0xDEADBEEFu, null, 5000));
            Assert.Equal(12.5f, _controller.State.Get(500).Value);
            Assert.Equal(12.5f, _iec.ReadParameter(500, null, 5000));

            var polled = new ConcurrentDictionary<uint, object>();
            _iec.InitGeneralRequest(0, 200, p => polled[p.Address] = p.Value);
            for (int i = 0; i < 100 && polled.Count < 2; i++) System.Threading.Thread.Sleep(50);
            _iec.StopGeneralRequest();
            Assert.Equal(12.5f, polled[500]);
            Assert.Equal(0xDEADBEEFu, polled[501]);

            Assert.True(_iec.SendTUCommand(1, 10950, null, 5000));
            Assert.True(_controller.State.Get(10950).ToBool());
        }

        [Fact]
        public void FilesGoBothWaysAndSystemCommandsAnswer()
        {
            Assert.Equal(-1, _iec.TryOpen("127.0.0.1", new[] { ClosedPort() }, 1, null, 10000));
            Assert.Equal(_port, _iec.TryOpen("127.0.0.1", new[] { _port }, 1, null, 10000));

            var data = new byte[3000];
            new Random(5).NextBytes(data);
            OperationStateChangedArgs sent = null;
            var done = new ManualResetEventSlim();
            _iec.SendFileAsync(7, 17, data, a => { if (a.State != OperationState.InWork) { sent = a; done.Set(); } });
            Assert.True(done.Wait(10000));
            Assert.Equal(OperationState.Completed, sent.State);
            Assert.Equal(7, sent.OperationId);
            Assert.Equal(data, _controller.State.GetFile(17));

            Assert.Equal(data, _iec.ReceiveFile(17, null, 5000));
            // a file the controller does not have comes back as the one-byte result code, not as content
            Assert.Single(_iec.ReceiveFile(18, null, 5000));

            Assert.Equal("hello\n", _iec.ExecuteSystemCommand("echo hello", 10000));
        }
    }
}
