using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Melnoro.Channel;
using Melnoro.Channel.Direct;
using Xunit;

namespace Melnoro.Tests.Protocols
{
    /// <summary>
    /// Talking to a QNX controller: command lines over Telnet (FastTelnet) and files over FTP (Ftp, QueueFtp),
    /// against the controller stand-in on free loopback ports.
    /// </summary>
    [Collection("Controller stand-in")]
    public class QnxTests : IDisposable
    {
        private readonly Controller.StandIn _controller;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "qnx-" + Guid.NewGuid().ToString("N"));

        public QnxTests()
        {
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
        }

        public void Dispose()
        {
            _controller.Stop();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TelnetCommandLineIsAnsweredAfterLogin(bool linux)
        {
            int port = _controller.StartTelnet(0, "root", "pw", linux);
            File.WriteAllText(Path.Combine(_dir, "version.txt"), "4.25");
            var telnet = new FastTelnet("127.0.0.1", port, "root", "pw", linux);
            CommandLineCallbackArgs result = null;
            var done = new ManualResetEventSlim();
            telnet.BeginCommandLine(1, "cat version.txt", true, 5000, 300, a =>
            {
                if (a.State == OperationState.Done || a.State == OperationState.Failed) { result = a; done.Set(); }
            });
            Assert.True(done.Wait(20000));
            Assert.True(OperationState.Done == result.State, result.Error?.ToString());
            Assert.Contains("4.25", result.Context.Answer);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FilesArePutFetchedAndRemovedOverFtp(bool queue)
        {
            int port = _controller.StartFtp(0, "root", "pw");
            IFtp ftp = queue ? (IFtp)new QueueFtp() : new Ftp();
            ftp.SetUp("127.0.0.1", port, "root", "pw", 15000);
            var data = Enumerable.Range(0, 70000).Select(i => (byte)(i % 251)).ToArray();

            PutFileCallbackArgs put = null;
            var putDone = new ManualResetEventSlim();
            ftp.BeginPutFile(1, "/etc/cfg/setup.bin", new MemoryStream(data), false, a =>
            {
                if (a.State != OperationState.Work) { put = a; putDone.Set(); }
            });
            Assert.True(putDone.Wait(20000));
            Assert.True(OperationState.Done == put.State, put.Error?.ToString());
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_dir, "etc", "cfg", "setup.bin")));

            GetFileCallbackArgs got = null;
            var getDone = new ManualResetEventSlim();
            ftp.BeginGetFile(2, "/etc/cfg/setup.bin", a =>
            {
                if (a.State != OperationState.Work) { got = a; getDone.Set(); }
            });
            Assert.True(getDone.Wait(20000));
            Assert.True(OperationState.Done == got.State, got.Error?.ToString());
            Assert.Equal(data, got.FileContent);

            RemoveFileCallbackArgs removed = null;
            var rmDone = new ManualResetEventSlim();
            ftp.BeginRemoveFile(3, "/etc/cfg/setup.bin", a =>
            {
                if (a.State != OperationState.Work) { removed = a; rmDone.Set(); }
            });
            Assert.True(rmDone.Wait(20000));
            Assert.True(OperationState.Done == removed.State, removed.Error?.ToString());
            Assert.False(File.Exists(Path.Combine(_dir, "etc", "cfg", "setup.bin")));
            if (ftp is QueueFtp q) q.FtpClient.Disconnect(); else ftp.Dispose();
        }


        /// <summary>
        /// A controller whose shell logs the user in and then does not answer the command line within its answer time
        /// (a command that runs longer): the command ends Failed with the timeout, not Done without an answer.
        /// </summary>
        [Fact]
        public void ACommandLineNotAnsweredInItsTimeFails()
        {
            var silent = SilentShell();
            var telnet = new FastTelnet("127.0.0.1", ((System.Net.IPEndPoint)silent.LocalEndpoint).Port, "root", "pw", false, 3000);
            CommandLineCallbackArgs result = null;
            var done = new ManualResetEventSlim();
            telnet.BeginCommandLine(1, "tar -czf /tmp/all.tgz /", true, 1000, 0, a =>
            {
                if (a.State == OperationState.Done || a.State == OperationState.Failed) { result = a; done.Set(); }
            });
            Assert.True(done.Wait(20000));
            Assert.Equal(OperationState.Failed, result.State);
            Assert.IsType<TimeoutException>(result.Error);
            telnet.Dispose();
            silent.Stop();
        }

        /// <summary>
        /// A controller's Telnet that gives the login and password prompts and the shell prompt, and then answers no
        /// command line (each session's reads go on until the client closes it).
        /// </summary>
        internal static System.Net.Sockets.TcpListener SilentShell()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new System.Threading.Thread(() =>
                        {
                            using (client)
                            {
                                try
                                {
                                    var s = client.GetStream();
                                    void Write(string text) { var b = Encoding.ASCII.GetBytes(text); s.Write(b, 0, b.Length); }
                                    int lines = 0;
                                    Write("login: ");
                                    int b1;
                                    while ((b1 = s.ReadByte()) >= 0)
                                    {
                                        if (b1 != '\n') continue;
                                        lines++;
                                        if (lines == 1) Write("password: ");
                                        else if (lines == 2) Write("# ");
                                    }
                                }
                                catch (Exception)
                                {
                                    // the client closed the session
                                }
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void WrongPasswordAndMissingFileAreReported()
        {
            int telnetPort = _controller.StartTelnet(0, "root", "pw");
            var telnet = new FastTelnet("127.0.0.1", telnetPort, "root", "wrong", false, 1500);
            CommandLineCallbackArgs refused = null;
            var done = new ManualResetEventSlim();
            telnet.BeginCommandLine(1, "echo x", true, 2000, 100, a =>
            {
                if (a.State == OperationState.Done || a.State == OperationState.Failed) { refused = a; done.Set(); }
            });
            Assert.True(done.Wait(20000));
            Assert.Equal(OperationState.Failed, refused.State);

            // a file the controller does not have ends the read without content, not as a failure
            int ftpPort = _controller.StartFtp(0, "root", "pw");
            var ftp = new QueueFtp();
            ftp.SetUp("127.0.0.1", ftpPort, "root", "pw", 5000);
            GetFileCallbackArgs got = null;
            var getDone = new ManualResetEventSlim();
            ftp.BeginGetFile(2, "/nothing.bin", a =>
            {
                if (a.State != OperationState.Work) { got = a; getDone.Set(); }
            });
            Assert.True(getDone.Wait(20000));
            Assert.Equal(OperationState.Done, got.State);
            Assert.Null(got.FileContent);
            ftp.FtpClient.Disconnect();
        }

        /// <summary>
        /// QueueFtp's worker ends once its queue is empty: an operation queued by another thread just then (here each
        /// read is queued once the last one has called back, as a service waiting for its file does) is still carried out.
        /// (A race: on the old code about one run in three to six left a read behind.)
        /// </summary>
        [Fact]
        public void EveryOperationQueuedWhileTheQueueWorkerEndsIsCarriedOut()
        {
            var ftp = new QueueFtp();
            ftp.SetUp("127.0.0.1", _controller.StartFtp(0, "root", "pw"), "root", "pw", 5000);
            var done = new AutoResetEvent(false);
            for (int i = 0; i < 1000; i++)
            {
                ftp.BeginGetFile(i, "/nothing.bin", a => { if (a.State != OperationState.Work) done.Set(); });
                Assert.True(done.WaitOne(10000), "read " + i + " was not carried out");
            }
            ftp.FtpClient.Disconnect();
        }
    }
}
