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
using GalaSoft.MvvmLight.Messaging;
using Melnoro.ViewModel;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Iec61850;
using Melnoro.ViewModel.PageViewModels.Main;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.Model.Services.Addressing;
using Melnoro.Model.Services.Addressing.Interfaces;
using Melnoro.ViewModel.DialogViewModels.Addressing;
using Newtonsoft.Json;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// Firmware update, IEC 61850 files, addressing comparison and TU commands of a controller, run as the configurator's
    /// windows run them against the controller stand-in (IEC 60870-5-104 for Linux, FTP and Telnet for QNX).
    /// </summary>
    [Collection("SimpleIoc")]
    public class FirmwareAndFilesTests : StandInTests
    {
        public FirmwareAndFilesTests() : base("melnoro-fw-")
        {
        }

        /// <summary> The model with the command manager and the executors, registered as ViewModelLocator registers them. </summary>
        private static KpModel NewModel(int ftpPort = 0, int telnetPort = 0)
        {
            var model = new KpModel();
            ServicesJobsTests.RegisterPipeline(model, ftpPort, telnetPort);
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
        /// <summary>
        /// IEC 61850 files (Iec61850ViewModel, the page's "read"): the controller's IEC 61850 configuration (file 56, a
        /// tar.gz of model.cfg and kpr_model.cid) is read from the selected KPR-01M and its SCL file put in the page's folder beside a kpr_model.cid already there, under a
        /// name of its own; deleted from the page, the file leaves the folder.
        /// </summary>
        [Fact]
        public void Iec61850ConfigurationIsReadFromTheSelectedControllerIntoTheFolder()
        {
            var scl = "<SCL xmlns=\"http://www.iec.ch/61850/2003/SCL\"/>";
            _controller.State.PutFile(56, TarGz(Entry("model.cfg", "model"), Entry("kpr_model.cid", scl)));
            int port = _controller.StartIec104(0, 1, null);
            var folder = Directory.CreateDirectory(Path.Combine(_dir, "scl"));
            File.WriteAllText(Path.Combine(folder.FullName, "kpr_model.cid"), "kept");
            using (var model = NewModel())
            {
                var agent = AddLinux(model, port);
                var state = new ViewModelState();
                SimpleIoc.Default.Register(() => state);
                // the controller list as the page asks it (is the selection a reserve?); its ribbon is WPF's and is not made here
                var list = (ControllersListViewModel)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ControllersListViewModel));
                list.Channels = new System.Collections.ObjectModel.ObservableCollection<ChannelMainViewModel>();
                SimpleIoc.Default.Register(() => list);
                SimpleIoc.Default.Register(() => new CommandViewModel(Messenger.Default));
                SimpleIoc.Default.Register(() => new ComponentsConfigViewModel(Messenger.Default));
                state.SelectedObjectsEx.Add(new ComponentConfigViewModel(null, agent, null, Messenger.Default));
                var page = new Iec61850ViewModel { CurrentDirectory = folder };

                page.Read.Execute(null);

                // the new file is listed as soon as it is created; it is read once the page has written and closed it
                Assert.True(SpinWait.SpinUntil(() => page.Files.Count() == 2 && ReadsAs(page.Files.Single(f => f.Name != "kpr_model.cid"), scl), 30000), "the configuration was not read");
                var read = page.Files.Single(f => f.Name != "kpr_model.cid");
                Assert.Equal("kept", File.ReadAllText(Path.Combine(folder.FullName, "kpr_model.cid")));

                page.CurrentFile = read;
                page.DeleteFile.Execute(null);
                Assert.Equal(new[] { "kpr_model.cid" }, page.Files.Select(f => f.Name).ToArray());
            }
        }

        private static bool ReadsAs(FileInfo file, string text)
        {
            try { return File.ReadAllText(file.FullName) == text; }
            catch (IOException) { return false; }
        }

        private static T Run<T>(T service) where T : Melnoro.Model.Services.ServiceBase
        {
            var done = new ManualResetEventSlim();
            service.Completed += (s, e) => done.Set();
            service.Run();
            Assert.True(done.Wait(30000), service.GetType().Name + " did not complete");
            return service;
        }

        private static AddressingBlockData Block(params Tuple<uint, string>[] units)
        {
            var block = new AddressingBlockData { IdBlock = 1, Center = 0, Name = "МЭК-104", Protocol = "104" };
            foreach (var unit in units)
                block.AddressingDatas.Add(new MeasurementAddressingData { Address = unit.Item1, Name = unit.Item2 });
            return block;
        }

        /// <summary>
        /// Addressing comparison (AddressingComparisonService, as the comparison dialog runs it): the controller's
        /// addressing saved as JSON and read back, compared with the model's: an address only one side has is the
        /// planted difference on both sides (a unit and an empty row), a shared address is not; filtered to the
        /// differences only, just those rows stay.
        /// </summary>
        [Fact]
        public void AddressingComparisonFindsTheAddressOnlyOneSideHas()
        {
            var saved = new AddressingComparisonData { Name = "КП 1" };
            saved.AddBlockData(Block(Tuple.Create(4001u, "Ua"), Tuple.Create(4002u, "Ub")));
            var json = JsonConvert.SerializeObject(saved, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            var controllerBlock = new BlockOfAddressingUnitsForComparisonViewModel(JsonConvert.DeserializeObject<AddressingComparisonData>(json).BlockDatas.Single());
            var modelBlock = new BlockOfAddressingUnitsForComparisonViewModel(Block(Tuple.Create(4001u, "Ua"), Tuple.Create(4003u, "Uc")));

            IBlockOfAddressingUnitsForComparison[] compared = null;
            Run(new AddressingComparisonService(null, controllerBlock, modelBlock, (a, b) => compared = new[] { a, b }));
            Assert.NotNull(compared);

            var controllerUnits = controllerBlock.GetAddressingUnitsData();
            var modelUnits = modelBlock.GetAddressingUnitsData();
            Assert.Equal(new uint[] { 4001, 4002, 4003 }, controllerUnits.Keys.OrderBy(k => k).ToArray());
            Assert.False(controllerUnits[4001].IsUniq());
            Assert.True(controllerUnits[4002].IsUniq());
            Assert.True(modelUnits[4002].IsEmptyData());
            Assert.True(modelUnits[4003].IsUniq());
            Assert.True(controllerUnits[4003].IsEmptyData());

            System.Collections.Generic.IList<IUnitForComparison> first = null, second = null;
            Run(new AddressingComparisonService(null, controllerBlock, modelBlock, true, (a, b) => { first = a; second = b; }));
            Assert.Equal(2, first.Count);
            Assert.DoesNotContain(first, u => !u.IsUniq() && !u.IsEmptyData());
            Assert.Equal(2, second.Count);
        }

        /// <summary>
        /// Addressing comparison: two units at one address on both sides keep each side's second unit
        /// (neither is left an empty row), and two blocks with no units still complete with the compared blocks.
        /// </summary>
        [Fact]
        public void AddressingComparisonKeepsBothSidesDuplicatesAndCompletesOnEmptyBlocks()
        {
            var controllerBlock = new BlockOfAddressingUnitsForComparisonViewModel(Block(Tuple.Create(4001u, "Ua"), Tuple.Create(4001u, "Ub")));
            var modelBlock = new BlockOfAddressingUnitsForComparisonViewModel(Block(Tuple.Create(4001u, "Ua"), Tuple.Create(4001u, "Uc")));
            Run(new AddressingComparisonService(null, controllerBlock, modelBlock, (a, b) => { }));
            Assert.False(controllerBlock.GetDuplicateAddressingUnitsData()[4001].Single().IsEmptyData());
            Assert.False(modelBlock.GetDuplicateAddressingUnitsData()[4001].Single().IsEmptyData());

            IBlockOfAddressingUnitsForComparison[] compared = null;
            Run(new AddressingComparisonService(null, new BlockOfAddressingUnitsForComparisonViewModel(Block()),
                new BlockOfAddressingUnitsForComparisonViewModel(Block()), (a, b) => compared = new[] { a, b }));
            Assert.NotNull(compared);
        }
    }
}
