using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using lib60870;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.Update;
using SharpCompress.Common;
using SharpCompress.Writers;
using Xunit;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The firmware update of a QNX controller, the identification of a KPR-01M v7 and its power profiles read over
    /// IEC 60870-5-104, run as the controller window runs them against the controller stand-in.
    /// </summary>
    public partial class ServicesJobsTests
    {
        private void PutFile(string path, string text)
        {
            var local = Path.Combine(_dir, path.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllText(local, text);
        }

        private string ReadFile(string path)
        {
            return File.ReadAllText(Path.Combine(_dir, path.TrimStart('/')));
        }

        private static byte[] TarGz(params Tuple<string, string>[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = WriterFactory.Open(stream, ArchiveType.Tar, new WriterOptions(CompressionType.GZip)))
                    foreach (var entry in entries)
                        writer.Write(entry.Item1, new MemoryStream(Encoding.ASCII.GetBytes(entry.Item2)), DateTime.Now);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A QNX package sent in parts to an MP-04 on the older disk layout (partitioned: /bin/safe, hd0t78 in df): the
        /// helper started, the software structure and disk checked, virtual disks made by vdir for the script folder and
        /// /tmp_update, each
        /// part sent and unpacked by its background script, the unpacked files checked by size, then the new system
        /// copied over the root by the last script; the version it installs (/TM/ver) is the package's.
        /// </summary>
        [Fact]
        public void QnxPackageIsSentInPartsAndInstalledOverTheSystem()
        {
            PutFile("melnoro.ini", "[Main]\nTHard=MP-04\nModif=2\nTotalDisk=8000\nFreeDisk=5000\nFID=14.2\n");
            PutFile("/TM/melnoro", "#!/bin/sh\n# Version: 4.8.2\n");
            PutFile("/bin/vdir", "vdir");
            PutFile("/bin/safe", "safe");
            PutFile("/TM/auth", "auth");
            PutFile("/TM/ver", "3.4.0\n");
            PutFile("/Rescue/fscn", "fscn");
            PutFile("/bin/iu_old", "iu");
            var package = Path.Combine(_dir, "mp04_3.5.0.tar.gz");
            File.WriteAllBytes(package, TarGz(Tuple.Create("ver", "3.5.0\n"), Tuple.Create("NS/TM/msgdt", new string('m', 120)),
                Tuple.Create("NS/TM/info.csv", "id;name\n"), Tuple.Create("NS/TM/ipse144", new string('i', 300)),
                Tuple.Create("NS/TM/sbor_detect", new string('s', 200)), Tuple.Create("NS/bin/kp", new string('k', 150))));

            // the service program the configurator sends (not in the tree): a file with its version line, the one the controller has
            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = Path.Combine(_dir, "TM", "melnoro");
            try
            {
            using (NewQnxModel(out var kp))
            {
                var updater = new FirmwareUpdater(kp, ServiceLocator.Current, KP_HotReserveType.MainController, package);
                var done = new ManualResetEventSlim();
                updater.Completed += (s, e) => done.Set();
                updater.MainStart();
                Assert.True(done.Wait(180000), "the update did not complete");

                Assert.False(updater.Failed, updater.Status);
                Assert.Equal(TypeUpdate.QNX_PARTS, updater.TypeFirmwareFile);
                Assert.Equal("3.5.0\n", ReadFile("/TM/ver"));
                Assert.Equal(new string('m', 120), ReadFile("/TM/msgdt"));
                Assert.Equal(new string('k', 150), ReadFile("/bin/kp"));
                Assert.Equal("id;name\n", ReadFile("/TM/info.csv"));
                // the links the last script makes, the old system's pieces it removes
                Assert.Equal(new string('i', 300), ReadFile("/TM/god"));
                Assert.Equal(new string('s', 200), ReadFile("/TM/sbor"));
                Assert.False(File.Exists(Path.Combine(_dir, "bin", "iu_old")));
                Assert.False(Directory.Exists(Path.Combine(_dir, "Rescue")));
                Assert.Contains(_controller.TelnetReceived, l => l.EndsWith("vdir -D -m40M -n /tmp_update"));
                Assert.False(Directory.Exists(Path.Combine(_dir, "tmp_update", "SWParts", "NS")));
                Assert.False(File.Exists(Path.Combine(_dir, "tmp", "script.run")));
            }
            }
            finally
            {
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
            }
        }

        /// <summary>
        /// The user stops the QNX update of an MP-04 while a part is being sent over a slow link (the controller has not
        /// yet answered the store): Stop cancels the send and returns at once, the update ending as failed, instead of
        /// waiting for the send to end on its own.
        /// </summary>
        [Fact]
        public void QnxUpdateStoppedDuringAPartsSendEndsAtOnce()
        {
            PutFile("melnoro.ini", "[Main]\nTHard=MP-04\nModif=2\nTotalDisk=8000\nFreeDisk=5000\nFID=14.2\n");
            PutFile("/TM/melnoro", "#!/bin/sh\n# Version: 4.8.2\n");
            PutFile("/bin/vdir", "vdir");
            PutFile("/bin/safe", "safe");
            PutFile("/TM/ver", "3.4.0\n");
            var package = Path.Combine(_dir, "mp04_3.5.0.tar.gz");
            File.WriteAllBytes(package, TarGz(Tuple.Create("ver", "3.5.0\n"), Tuple.Create("NS/TM/msgdt", new string('m', 120)), Tuple.Create("NS/bin/kp", new string('k', 150))));

            // the controller's FTP behind a slow link: once a part is stored, its answers stop coming
            var sending = new ManualResetEventSlim();
            var relay = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            relay.Start();
            int ftp = _controller.StartFtp(0, "root", "1");
            var links = new System.Collections.Concurrent.ConcurrentBag<System.Net.Sockets.TcpClient>();
            Action<System.Net.Sockets.NetworkStream, System.Net.Sockets.NetworkStream, bool> pump = (from, to, toController) =>
                new System.Threading.Thread(() =>
                {
                    var buffer = new byte[65536];
                    int n;
                    try
                    {
                        while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            var line = Encoding.UTF8.GetString(buffer, 0, n);
                            if (toController && line.StartsWith("STOR") && line.Contains("SWParts")) sending.Set();
                            if (!sending.IsSet) to.Write(buffer, 0, n);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var user = relay.AcceptTcpClient();
                        var controller = new System.Net.Sockets.TcpClient("127.0.0.1", ftp);
                        links.Add(user);
                        links.Add(controller);
                        pump(user.GetStream(), controller.GetStream(), true);
                        pump(controller.GetStream(), user.GetStream(), false);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();

            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = Path.Combine(_dir, "TM", "melnoro");
            try
            {
                using (var model = NewModel(((System.Net.IPEndPoint)relay.LocalEndpoint).Port, _controller.StartTelnet(0, "root", "1", false)))
                {
                    var kp = model.AddMp04();
                    kp.Agent.Host = "127.0.0.1";
                    var updater = new FirmwareUpdater(kp, ServiceLocator.Current, KP_HotReserveType.MainController, package);
                    var done = new ManualResetEventSlim();
                    updater.Completed += (s, e) => done.Set();
                    updater.MainStart();
                    Assert.True(sending.Wait(60000), updater.Status);

                    var stop = System.Diagnostics.Stopwatch.StartNew();
                    updater.Stop();

                    Assert.InRange(stop.ElapsedMilliseconds, 0, 1000);
                    Assert.True(done.IsSet);
                    Assert.True(updater.Failed);
                }
            }
            finally
            {
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
                relay.Stop();
                foreach (var link in links) link.Close();
            }
        }

        /// <summary>
        /// Identification of a KPR-01M v7 over IEC 60870-5-104 (ConfigReaderWriter IdentificateCP): the device type it
        /// reports (a KPR-01M with a KSZ8795 switch) gives the modification KPR-01M v7 on its Linux 4.xx system, with
        /// the software of a Linux controller, so the jobs that need a Linux controller (the update) take it as one.
        /// </summary>
        [Fact]
        public void KprV7IsIdentifiedAsALinuxController()
        {
            IdentifyKpr((ushort)ETypeDevice.KPR_01M_KSZ8795, (kp, agent) =>
            {
                Assert.Equal(KP_Modif.KPR_01M_v7, kp.ModificationType);
                Assert.Equal(KP_Software.Version_2xx_3xx_15xx, kp.SoftwareType);
                Assert.Equal(KP_System.Linux4_xx, kp.System);
                Assert.True(agent.OnLinux());
            });
        }

        /// <summary>
        /// A file outside the numbered list sent to a Linux controller into a folder it does not have yet (FileWriterIEC,
        /// as the files page sends it, with its folder made) and received back (FileReaderIEC): both go by name through the
        /// transfer file; a file the controller lacks fails with the controller's error text.
        /// </summary>
        [Fact]
        public void AFileWithNoNumberIsSentIntoANewFolderAndReceivedBack()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            var content = new byte[] { 0, 1, 2, 0x98, 0xFF, (byte)'\n', 7 };
            using (var model = NewModel())
            {
                var agent = (AgentControllerIEC)NewLinuxController(model, port).Agent;
                var writer = new Melnoro.Model.Services.IEC60870.FileWriterIEC(agent, ServiceLocator.Current, new[] { new Melnoro.CfgFiles.Common.FileData { Name = "/KPR/user/new/notes.bin", Content = content } }, 1);
                Assert.True(Run(writer), writer.ErrorMessage);
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(_dir, "KPR", "user", "new", "notes.bin")));

                var reader = new Melnoro.Model.Services.IEC60870.FileReaderIEC(agent, ServiceLocator.Current, new[] { "/KPR/user/new/notes.bin" }, 1);
                Assert.True(Run(reader), reader.ErrorMessage);
                Assert.Equal(content, FileCache.ReadFile(agent.Physical.Object, "/KPR/user/new/notes.bin"));

                Assert.False(Melnoro.Model.Services.IEC60870.IECConnectionService.ReadFile(agent, "/KPR/user/absent.bin", ServiceLocator.Current, out var none));
            }
        }

        /// <summary>
        /// Identification of a controller whose IEC answers leave its type unknown (an MP-04 on Linux): the console
        /// fallback runs 'uname -a' through the command file (250, the answer 251) and its system line gives the MP-04.
        /// </summary>
        [Fact]
        public void Mp04OnLinuxIsIdentifiedByItsUname()
        {
            _controller.State.Uname = "Linux MP04 4.9.88 #1 PREEMPT armv7l GNU/Linux";
            IdentifyKpr((ushort)ETypeDevice.Unknown, (kp, agent) => Assert.Equal(KP_Modif.MP_04_00, kp.ModificationType));
        }
    }
}
