using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Objects.Properties;
using lib60870;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.Update;
using SharpCompress.Common;
using SharpCompress.Writers;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// Firmware update, IEC 61850 files, addressing comparison and TU commands of a controller, run as the configurator's
    /// windows run them against the controller stand-in (IEC 60870-5-104 for Linux, FTP and Telnet for QNX).
    /// </summary>
    [Collection("SimpleIoc")]
    public class FirmwareAndFilesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "melnoro-fw-" + Guid.NewGuid().ToString("N"));
        private readonly Controller.StandIn _controller;

        public FirmwareAndFilesTests()
        {
            ThreadPool.SetMinThreads(32, 32);
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
        }

        public void Dispose()
        {
            _controller.Stop();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary> The model with the command manager and the executors, registered as ViewModelLocator registers them. </summary>
        private static KpModel NewModel(int ftpPort = 0, int telnetPort = 0)
        {
            var model = new KpModel();
            var settings = new ConfigurationProject { AppConfig_Protocol_FTP_PortNumber = ftpPort, AppConfig_Protocol_Telnet_PortNumber = telnetPort, AppConfig_Protocol_TCP_Timeout_MS = 3000 };
            SimpleIoc.Default.Register(() => settings);
            SimpleIoc.Default.Register<ICommandManagerTimeout>(() => new CommandManager(SimpleIoc.Default.GetInstance<IAddressSpace>(), model.Workspace));
            SimpleIoc.Default.Register<ICommandManager>(() => (CommandManager)SimpleIoc.Default.GetInstance<ICommandManagerTimeout>());
            typeof(Melnoro.ViewModel.ViewModelLocator).GetMethod("RegisterCommandExecutors", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return model;
        }

        /// <summary> A KPR-01M on an IEC 60870-5-104 channel, its agent pointed at the stand-in. </summary>
        private static AgentControllerIEC AddLinux(KpModel model, int port)
        {
            var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
            var channel = space.AddObject(model.Root, (int)ObjectConsts.MelnoroIecConnect);
            var agent = (AgentControllerIEC)model.AddController(ObjectConsts.MelnoroControllerKPR01M, channel).Agent;
            agent.HostParam.Set("127.0.0.1");
            agent.ConnectionType = KP_EthernetConnectionType.IEC101_104;
            agent.TCPIPPortParam.Set(port);
            return agent;
        }

        private void SetParameter(int ioa, object value)
        {
            var v = new ParamVariant();
            v.SetValue((dynamic)value);
            _controller.State.Set(ioa, v);
        }

        private static byte[] TarGz(params Tuple<string, byte[]>[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = WriterFactory.Open(stream, ArchiveType.Tar, new WriterOptions(CompressionType.GZip)))
                    foreach (var entry in entries)
                        writer.Write(entry.Item1, new MemoryStream(entry.Item2), DateTime.Now);
                return stream.ToArray();
            }
        }

        private static Tuple<string, byte[]> Entry(string key, string text)
        {
            return Tuple.Create(key, Encoding.ASCII.GetBytes(text));
        }

        private static FirmwareUpdater RunUpdate(FirmwareUpdater updater)
        {
            var done = new ManualResetEventSlim();
            updater.Completed += (s, e) => done.Set();
            updater.MainStart();
            Assert.True(done.Wait(180000), "the update did not complete");
            return updater;
        }

        /// <summary>
        /// A Linux parts package sent to a KPR-01M v5 that updates with a check: identified, each part announced by its
        /// number (4431), sent as the update file, applied by the controller, its installed version read back by the
        /// controller's command; the controller ends with both parts in its file system.
        /// </summary>
        [Fact]
        public void ALinuxPartsPackageIsAppliedPartByPartAndItsVersionsChecked()
        {
            var ini = "[Main]\nUpdateVersion=2.1.0\nDevice=kpr_armv5\nUpdateFileName0=base.tgz\nUpdateFileName1=apps.tgz\n";
            var part0 = TarGz(Entry("KPR/UPDATE/version.txt", "2.1.0\n"), Entry("bin/kpr", "elf"));
            var part1 = TarGz(Entry("KPR/UPDATE/version1.txt", "2.1.0\r\n"), Entry("KPR/APP/apps", "apps"));
            var package = Path.Combine(_dir, "update_2.1.0.tar.gz");
            File.WriteAllBytes(package, TarGz(Entry("update.ini", ini), Tuple.Create("base.tgz", part0), Tuple.Create("apps.tgz", part1)));

            int port = _controller.StartIec104(0, 1, null);
            // device type 1: a KPR-01M v5 (ARMv5, no GSM modem)
            SetParameter((int)ServiceDeviceInfo.DeviceInfoIECAddresses[InfoType.TypeDeviceControllerKPR], (ushort)1);
            using (var model = NewModel())
            {
                var agent = AddLinux(model, port);
                agent.Physical.SetStoredCapabilities(true, KP_Capabilities.CAP_UPDATE_WITH_CHECK);

                var updater = RunUpdate(new FirmwareUpdater(agent.Physical, ServiceLocator.Current, KP_HotReserveType.MainController, package));

                Assert.False(updater.Failed, updater.Status);
                Assert.Equal(TypeUpdate.LINUX_IEC_PARTS_OPTION_CHECK, updater.TypeFirmwareFile);
                Assert.Equal(KP_Modif.KPR_01M_v5, agent.Physical.ModificationType);
                Assert.Equal(2, _controller.State.AppliedUpdates.Count);
                Assert.Contains("bin/kpr", _controller.State.AppliedUpdates[0]);
                Assert.Contains("KPR/APP/apps", _controller.State.AppliedUpdates[1]);
                Assert.Equal("2.1.0\n", File.ReadAllText(Path.Combine(_dir, "KPR", "version.txt")));
                Assert.Equal("2.1.0\r\n", File.ReadAllText(Path.Combine(_dir, "KPR", "version1.txt")));
                // the last version check ran as the controller's command, its answer the installed version
                Assert.Equal("2.1.0\r\n", File.ReadAllText(Path.Combine(_dir, "tmp", "cmd_result.txt")));
            }
        }
    }
}
