using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Melnoro.Model.KP.Objects.Properties;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Commands;
using lib60870;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Backup;
using Melnoro.Model.Services.Diagnostics;
using Melnoro.Model.Services.Diagnostics.Scanners;
using Melnoro.Model.Services.Oscillograms;
using Melnoro.Model.Services.CommandLine;
using Melnoro.Model.Services.Data;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.Update;
using Melnoro.Model.Services.Journals;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.RAY;
using Valnevia.Melnoro.Journals;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.Model.KP;
using FileReaderIEC = Melnoro.Model.Services.IEC60870.FileReaderIEC;
using IECConnectionService = Melnoro.Model.Services.IEC60870.IECConnectionService;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The services of Melnoro.Model.Services that run their jobs through the command pipeline (QNX: FTP and Telnet) or over
    /// IEC 60870-5-104 (Linux), created as the configurator's windows create them, against the controller stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public partial class ServicesJobsTests : StandInTests
    {
        public ServicesJobsTests() : base("melnoro-jobs-")
        {
        }

        public override void Dispose()
        {
            foreach (var manager in _managers) manager.Dispose();
            base.Dispose();
        }

        /// <summary> The model with the command manager the services take and the executors, registered as ViewModelLocator registers them. </summary>
        private readonly List<CommandManager> _managers = new List<CommandManager>();

        private KpModel NewModel(int ftpPort = 0, int telnetPort = 0)
        {
            var model = new KpModel();
            _managers.Add(RegisterPipeline(model, ftpPort, telnetPort));
            return model;
        }

        /// <summary> The settings, the command manager over the model and the executors, registered as ViewModelLocator registers them. </summary>
        internal static CommandManager RegisterPipeline(KpModel model, int ftpPort, int telnetPort)
        {
            var settings = new ConfigurationProject { AppConfig_Protocol_FTP_PortNumber = ftpPort, AppConfig_Protocol_Telnet_PortNumber = telnetPort, AppConfig_Protocol_TCP_Timeout_MS = 3000 };
            SimpleIoc.Default.Register(() => settings);
            var manager = new CommandManager(SimpleIoc.Default.GetInstance<IAddressSpace>(), model.Workspace);
            SimpleIoc.Default.Register<ICommandManagerTimeout>(() => manager);
            SimpleIoc.Default.Register<ICommandManager>(() => manager);
            typeof(Melnoro.ViewModel.ViewModelLocator).GetMethod("RegisterCommandExecutors", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return manager;
        }

        private KpModel NewQnxModel(out Melnoro.Model.KP.Controller kp)
        {
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);
            var model = NewModel(ftp, telnet);
            kp = model.AddMp04();
            kp.Agent.Host = "127.0.0.1";
            return model;
        }

        private void SetParameter(InfoType type, object value)
        {
            var v = new ParamVariant();
            v.SetValue((dynamic)value);
            _controller.State.Set((int)ServiceDeviceInfo.DeviceInfoIECAddresses[type], v);
        }

        /// <summary>
        /// Identification of a QNX controller (Preparer, as the controller window runs it): the controller has no
        /// helper yet, so the helper (the service program of the setting) is uploaded to /TM and made executable, then its description
        /// gives the modification (MP-04.02), of the model's controller.
        /// </summary>
        [Fact]
        public void QnxControllerGetsTheHelperAndIsIdentified()
        {
            File.WriteAllText(Path.Combine(_dir, "melnoro.ini"),
                "[Main]\nTHard=MP-04\nModif=2\nTotalDisk=8000\nFreeDisk=5000\nFID=14.2\n");
            // the service program the configurator sends (not in the tree): a file with its version line
            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            var service = Path.Combine(_dir, "melnoro.service");
            File.WriteAllText(service, "#!/bin/sh\n# Version: 4.8.2\n");
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = service;
            try
            {
            using (NewQnxModel(out var kp))
            {
                var preparer = new Preparer(kp.Agent, ServiceLocator.Current, KP_HotReserveType.MainController, PrepareType.IdentificationKP);
                Assert.True(Run(preparer), preparer.ErrorMessage);

                Assert.Contains("Version:", File.ReadAllText(Path.Combine(_dir, "TM", "melnoro")));
                Assert.Equal(KP_Modif.MP_04_02, kp.ModificationType);
            }
            }
            finally
            {
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
            }
        }

        /// <summary>
        /// Preparation of a QNX controller in IP-change mode whose address cannot be changed (no MAC address known):
        /// the run fails there, and no version check of the helper follows.
        /// </summary>
        [Fact]
        public void QnxControllerWhoseIpChangeFailsIsNotPrepared()
        {
            using (NewQnxModel(out var kp))
            {
                kp.Agent.ModeConnectProp.Set(1);
                var preparer = new Preparer(kp.Agent, ServiceLocator.Current, KP_HotReserveType.MainController);
                Assert.False(Run(preparer));
                Assert.Equal(0, preparer.StagesComplitedCnt);
                Assert.Null(preparer.State);
            }
        }

        /// <summary>
        /// Backup and restore of a QNX controller (BackupControllersFirmware, as the controller window runs it): the
        /// backup lists the controller's directories, reads each file (logs left out) into a ZIP; the files then changed
        /// on the controller are put back by the restore, which first saves the current state beside the archive.
        /// </summary>
        [Fact]
        public void QnxControllerIsBackedUpAndRestored()
        {
            var files = Path.Combine(_dir, "etc", "cfg");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(Path.Combine(_dir, "TM", "logs"));
            File.WriteAllText(Path.Combine(files, "link.ini"), "[Main]\nCutLength=100\n");
            File.WriteAllText(Path.Combine(_dir, "TM", "uchet.ini"), "[Main]\nUID=7\n");
            File.WriteAllText(Path.Combine(_dir, "TM", "logs", "kp.log"), "log");
            WithQnxBackup((kp, local) =>
                {
                    var archive = Path.Combine(local, "kp.zip");
                    var backup = new BackupControllersFirmware(kp.Agent, archive, ServiceLocator.Current, BackupOperation.Backup, KP_HotReserveType.MainController);
                    Assert.True(Run(backup), backup.ErrorMessage);
                    ICollection<string> directories;
                    BackupFilesDefinitions saved;
                    using (var zip = File.OpenRead(archive))
                        saved = BackupArchiveReaderWriter.ReadBackupArchive(zip, archive, Hardware, out directories);
                    Assert.Equal(new[] { "/TM/uchet.ini", "/etc/cfg/link.ini" }, saved.BackupFilesInfos.Select(f => f.Filename).OrderBy(n => n, StringComparer.Ordinal).ToArray());

                    File.WriteAllText(Path.Combine(files, "link.ini"), "changed");
                    File.Delete(Path.Combine(_dir, "TM", "uchet.ini"));
                    var restore = new BackupControllersFirmware(kp.Agent, archive, ServiceLocator.Current, BackupOperation.Restore, KP_HotReserveType.MainController);
                    Assert.True(Run(restore), restore.ErrorMessage);
                    Assert.Equal("[Main]\nCutLength=100\n", File.ReadAllText(Path.Combine(files, "link.ini")));
                    Assert.Equal("[Main]\nUID=7\n", File.ReadAllText(Path.Combine(_dir, "TM", "uchet.ini")));
                    Assert.Empty(Directory.GetFiles(_dir, "*_not_confirmed", SearchOption.AllDirectories));
                    Assert.Single(Directory.GetFiles(local, "AutoBackup_*.zip"));
                });
        }

        /// <summary>
        /// A backup saved over an older, larger archive of the same name is read back whole: no bytes of
        /// the old file stay at its end.
        /// </summary>
        [Fact]
        public void QnxBackupOverALargerArchiveIsReadBack()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "TM"));
            File.WriteAllText(Path.Combine(_dir, "TM", "uchet.ini"), "[Main]\nUID=7\n");
            WithQnxBackup((kp, local) =>
                {
                    var archive = Path.Combine(local, "kp.zip");
                    File.WriteAllBytes(archive, new byte[1 << 20]);
                    var backup = new BackupControllersFirmware(kp.Agent, archive, ServiceLocator.Current, BackupOperation.Backup, KP_HotReserveType.MainController);
                    Assert.True(Run(backup), backup.ErrorMessage);
                    using (var zip = File.OpenRead(archive))
                        Assert.Contains("/TM/uchet.ini", BackupArchiveReaderWriter.ReadBackupArchive(zip, archive, Hardware, out _).BackupFilesInfos.Select(f => f.Filename));
                });
        }

        private const string Hardware = "DETECT\n\"MP-04.02\"\nBoard:\nCPU=2|RAM=256\n";

        /// <summary>
        /// Runs a backup job on a QNX controller whose detector reports <see cref="Hardware"/>, with the detect program
        /// the backup sends first (not in the tree) set for the run; the job gets the controller and the local folder.
        /// </summary>
        private void WithQnxBackup(Action<Melnoro.Model.KP.Controller, string> job)
        {
            File.WriteAllText(Path.Combine(_dir, "detect.txt"), Hardware);
            var local = Path.Combine(_dir, "backups");
            Directory.CreateDirectory(local);
            var detectPath = Melnoro.Model.Properties.Settings.Default.DetectServiceFilePath;
            var detect = Path.Combine(local, "detect");
            File.WriteAllText(detect, "#!/bin/sh\n");
            Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detect;
            try
            {
                using (NewQnxModel(out var kp))
                    job(kp, local);
            }
            finally
            {
                Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detectPath;
            }
        }

        /// <summary>
        /// Configuration diagnostics (DiagnosticsService with the property validator, one check as the service page
        /// runs it): a controller's archive depth beyond its range (1..365) is reported as out of range on that
        /// controller and property; the controller without it has no problem.
        /// </summary>
        [Fact]
        public void DiagnosticsReportsAValueOutOfItsRange()
        {
            using (var model = NewModel())
            {
                var wrong = model.AddMp04();
                var right = model.AddMp04();
                wrong.Object[PropertyType.DayStorageDeep].Value = 400;
                var diagnostics = new DiagnosticsService(ServiceLocator.Current, new IProblemScanner[] { new PropertyValidator(model.Workspace) });
                var problems = new System.Collections.Concurrent.ConcurrentBag<Problem>();
                var done = new ManualResetEventSlim();
                diagnostics.ProblemsDetected += (s, e) => { foreach (var p in e.Problems) problems.Add(p); };
                diagnostics.Completed += (s, e) => done.Set();
                diagnostics.Start(true);
                Assert.True(done.Wait(60000));
                var problem = Assert.Single(problems);
                Assert.Equal(ProblemType.OutOfRange, problem.Type);
                Assert.Equal(PropertyType.DayStorageDeep, problem.AffectedProperty);
                Assert.Same(wrong.Object, problem.Controller);
                Assert.DoesNotContain(problems, p => p.Controller == right.Object);
            }
        }

        /// <summary> A scanner that fails every time on one object, as a scanner throws on an object it cannot read. </summary>
        private class ScannerFailingOn : IProblemScanner
        {
            private readonly IObjectBase _object;
            public int Calls;
            public ScannerFailingOn(IObjectBase @object) { _object = @object; }
            public IEnumerable<Problem> DetectProblems(IObjectBase @object, CancellationToken cancellationToken)
            {
                if (@object != _object) return null;
                Interlocked.Increment(ref Calls);
                throw new InvalidOperationException("unreadable");
            }
        }

        /// <summary>
        /// Configuration diagnostics, one check, with a scanner that fails on one controller every time: the check
        /// still completes, that controller scanned no more often than the objects it hangs from queue it, and the
        /// property validator's problem on the other controller is reported.
        /// </summary>
        [Fact]
        public void DiagnosticsCompletesWhenAScannerFailsOnAnObject()
        {
            using (var model = NewModel())
            {
                var wrong = model.AddMp04();
                var unreadable = model.AddMp04();
                wrong.Object[PropertyType.DayStorageDeep].Value = 400;
                var diagnostics = new DiagnosticsService(ServiceLocator.Current, new IProblemScanner[] { new PropertyValidator(model.Workspace) });
                var failing = new ScannerFailingOn(unreadable.Object);
                diagnostics.AddScanner(failing);
                var problems = new System.Collections.Concurrent.ConcurrentBag<Problem>();
                var done = new ManualResetEventSlim();
                diagnostics.ProblemsDetected += (s, e) => { foreach (var p in e.Problems) problems.Add(p); };
                diagnostics.Completed += (s, e) => done.Set();
                diagnostics.Start(true);
                Assert.True(done.Wait(60000), "the check did not complete");
                Assert.InRange(failing.Calls, 1, unreadable.Object.IncomingLinks.Count());
                var problem = Assert.Single(problems);
                Assert.Equal(PropertyType.DayStorageDeep, problem.AffectedProperty);
                Assert.Same(wrong.Object, problem.Controller);
            }
        }

        /// <summary>
        /// The snapshot of a QNX controller's helper in its /ram/current.data (dir: the controller's file system):
        /// generation 42 of all the data, taken at 10:00 UTC on 1 March 2026, with no records.
        /// </summary>
        internal static void PutCurrentDataSnapshot(string dir)
        {
            var time = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var snapshot = new List<byte> { 1 };                                // version
            snapshot.AddRange(BitConverter.GetBytes(42u));                      // generation
            snapshot.AddRange(new byte[] { 1, 0xFF, 0xFF });                    // all data, not a channel's, all groups
            snapshot.AddRange(BitConverter.GetBytes((int)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds));
            snapshot.AddRange(BitConverter.GetBytes(0u));                       // records
            Directory.CreateDirectory(Path.Combine(dir, "ram"));
            File.WriteAllBytes(Path.Combine(dir, "ram", "current.data"), snapshot.ToArray());
        }

        /// <summary> A sampled oscillogram as a KPR records it: the 116-byte header, then per sample a record of floats. </summary>
        internal static byte[] SampledOscillogram(string bay, DateTime start, uint rate, float[][] samples)
        {
            var data = new List<byte>();
            var name = new byte[52];
            Encoding.GetEncoding(1251).GetBytes(bay).CopyTo(name, 0);
            data.AddRange(name);
            data.AddRange(new byte[] { 1, 0, 0, 0 });                        // version, source, cause, CAN address
            data.AddRange(new byte[8]);                                     // Ku, Ki (version 2 on)
            uint seconds = (uint)(start - new DateTime(1970, 1, 1)).TotalSeconds;
            foreach (var t in new[] { seconds, seconds, seconds + 1 })       // start, trigger, end
            {
                data.AddRange(BitConverter.GetBytes(t));
                data.AddRange(BitConverter.GetBytes(0u));
            }
            data.AddRange(BitConverter.GetBytes(rate));
            data.AddRange(BitConverter.GetBytes((uint)samples.Length));
            data.AddRange(new byte[] { 0, (byte)samples[0].Length, 1, 0 });  // SMP, analog channels, floats, discrete channels
            data.AddRange(new byte[14]);                                    // discrete records, Ku 10^n, scheme, mask, reserve, CRC
            foreach (var unused in samples[0])
            {
                data.AddRange(BitConverter.GetBytes(1f));                    // Kf
                data.AddRange(BitConverter.GetBytes(0f));                    // skew
            }
            foreach (var sample in samples)
            {
                data.Add(0);
                foreach (var v in sample) data.AddRange(BitConverter.GetBytes(v));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Oscillograms of a Linux controller (OscillogramsReader, then OscillogramToComtradeKPR, as the oscillograms
        /// page runs them): the recording selected by its ID is read from the controller and converted to COMTRADE,
        /// its channels and samples in the .cfg and .dat.
        /// </summary>
        [Fact]
        public void OscillogramIsReadAndConvertedToComtrade()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            var start = new DateTime(2026, 3, 1, 10, 0, 0);
            var recording = SampledOscillogram("Bay 1", start, 1000, new[] { new[] { 1f, 10f }, new[] { 2f, 20f }, new[] { 3f, 30f }, new[] { 4f, 40f } });
            Directory.CreateDirectory(Path.Combine(_dir, "osc"));
            File.WriteAllBytes(Path.Combine(_dir, "osc", "smp_5.bin"), recording);
            using (var model = NewModel())
            {
                var kp = NewLinuxController(model, port);
                var reader = new OscillogramsReader(kp.Agent, ServiceLocator.Current, new[] { new OscillogramCommonInformation(1005, OscType.otSMP) });
                Assert.True(Run(reader), reader.ErrorMessage);
                Assert.Equal(recording, reader.ReadedByNumbersData[1005]);

                var converter = new OscillogramToComtradeKPR();
                var time = DateTime.MinValue;
                converter.ToComtrade(reader.ReadedByNumbersData[1005], out var cfg, out var dat, "KP1", "test", ref time);
                Assert.Equal(start, time);
                var cfgLines = Encoding.ASCII.GetString(cfg).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Assert.StartsWith("Bay 1,KP1", cfgLines[0]);
                Assert.StartsWith("2,2A,0D", cfgLines[1]);
                Assert.Contains(cfgLines, l => l.StartsWith("1000,4"));
                Assert.NotEmpty(dat);
            }
        }

        /// <summary> A KPR-01M on the IEC channel, its agent on the stand-in's port (IEC 60870-5-104 connection type). </summary>
        private static Melnoro.Model.KP.Controller NewLinuxController(KpModel model, int port)
        {
            var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
            var kp = model.AddController(ObjectConsts.MelnoroControllerKPR01M, space.AddObject(model.Root, 239850));
            var agent = (AgentControllerIEC)kp.Agent;
            agent.HostParam.Set("127.0.0.1");
            agent.ConnectionType = KP_EthernetConnectionType.IEC101_104;
            agent.TCPIPPortParam.Set((ushort)port);
            agent.AddressIECParam.Set(1);
            Assert.Equal(port, agent.TCPIPPort);
            return kp;
        }

        /// <summary>
        /// Shell command lines (ControllerCommandLineService): each line's output comes back with its own result, in
        /// order.
        /// </summary>
        [Fact]
        public void CommandLinesAreRunAndEachGivesItsOutput()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "etc"));
            File.WriteAllText(Path.Combine(_dir, "etc", "version"), "QNX 6.5\n");
            using (NewQnxModel(out var kp))
            {
                var service = new ControllerCommandLineService(kp.Agent, new[] { "cat /etc/version", "if [ -f /bin/safe ]; then echo exist; else echo notfound; fi" },
                    ServiceLocator.Current, KP_HotReserveType.MainController);
                Assert.True(Run(service), service.ErrorMessage);
                var results = service.Results.ToArray();
                Assert.Equal(2, results.Length);
                Assert.True(results.All(r => r.Success));
                Assert.Contains("QNX 6.5", results[0].ResultCommand);
                Assert.Contains("notfound", results[1].ResultCommand);
            }
        }

        /// <summary>
        /// A meter's time set over Telnet (CEETimeSetModel): the controller's usettime gets the date with its year, so
        /// the meter takes the day set, in a year not the meter's own.
        /// </summary>
        [Fact]
        public void MeterTimeIsSetWithItsYear()
        {
            using (NewQnxModel(out var kp))
            {
                var model = new Melnoro.Model.Services.CEETimeService.CEETimeSetModel(kp);
                Assert.True(model.TelnetLogIn("127.0.0.1", "root", "1"));
                var set = new DateTime(2025, 3, 1, 10, 20, 30);
                Melnoro.Channel.CommandLineCallbackArgs result = null;
                var done = new ManualResetEventSlim();
                model.BeginSetTime(new[] { 3 }, set, Season.Winter, a =>
                {
                    if (a.State == Melnoro.Channel.OperationState.Done || a.State == Melnoro.Channel.OperationState.Failed) { result = a; done.Set(); }
                });
                Assert.True(done.Wait(20000));
                Assert.Contains("CEE_3 ERR00", result.Context.Answer);
                Assert.InRange(_controller.State.MeterTime(3), set, set.AddMinutes(1));
            }
        }

        /// <summary>
        /// Files read from a QNX controller (FileReader) land in the controller's file cache, where the services read
        /// them; a file the controller lacks leaves none, and cleaning the cache removes them.
        /// </summary>
        [Fact]
        public void FilesReadFromAControllerAreKeptInItsCache()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "etc", "cfg"));
            File.WriteAllText(Path.Combine(_dir, "etc", "cfg", "link.ini"), "[Main]\nCutLength=100\n");
            using (NewQnxModel(out var kp))
            {
                var reader = new FileReader(kp.Agent, ServiceLocator.Current, new[] { "/etc/cfg/link.ini", "/etc/cfg/absent.ini" });
                Run(reader);
                Assert.Equal("[Main]\nCutLength=100\n", Encoding.ASCII.GetString(FileCache.ReadFile(kp, "/etc/cfg/link.ini")));
                Assert.False(FileCache.FileExists(kp, "/etc/cfg/absent.ini", out _));
                FileCache.CleanCache(kp);
                Assert.False(FileCache.FileExists(kp, "/etc/cfg/link.ini", out _));
            }
        }

        /// <summary>
        /// A flash disk made on a QNX controller (CreateFlashDiskService, as the disk dialog runs it): the controller's
        /// image script is run for the chosen device and USB port, its success line is checked and the controller
        /// restarted; a script that does not report the device's disk done fails the service.
        /// </summary>
        [Fact]
        public void FlashDiskIsMadeByTheControllersScriptAndTheControllerRestarts()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "OBRAZE"));
            File.WriteAllText(Path.Combine(_dir, "OBRAZE", "_image.cmd"), "echo EXCELENT!!! CREATE DISK FOR '$1' IS DONE\n");
            using (NewQnxModel(out var kp))
            {
                var create = new CreateFlashDiskService(kp.Agent, ServiceLocator.Current, "MP04", "/dev/umass0", KP_HotReserveType.MainController);
                Assert.True(Run(create), create.ErrorMessage);
                Assert.Contains("CREATE DISK FOR 'MP04' IS DONE", create.ScriptOutput);
                Assert.Equal(1, _controller.State.Restarts);

                File.WriteAllText(Path.Combine(_dir, "OBRAZE", "_image.cmd"), "echo image: no disk on $2\n");
                var failed = new CreateFlashDiskService(kp.Agent, ServiceLocator.Current, "MP04", "/dev/umass0", KP_HotReserveType.MainController);
                Assert.False(Run(failed));
                Assert.Contains("no disk on /dev/umass0", failed.ScriptOutput);
            }
        }

        /// <summary>
        /// Current data of a QNX controller (CurrentDataService, as the current data page starts it): the controller's
        /// helper is asked to collect, its snapshot /ram/current.data is read and its generation and time become the
        /// collector's; the collection goes on until stopped.
        /// </summary>
        [Fact]
        public void CurrentDataSnapshotOfAQnxControllerIsCollected()
        {
            PutCurrentDataSnapshot(_dir);
            using (NewQnxModel(out var kp))
            {
                var service = new CurrentDataService(ServiceLocator.Current.GetInstance<IAddressSpace>(), ServiceLocator.Current.GetInstance<ICommandManager>());
                var collector = service.StartCollecting(kp.Agent, CurrentDataCollector.NonCenter);
                try
                {
                    for (int i = 0; i < 200 && collector.LatestSurveyStatus != CurrentDataCollectionStatus.Collected; i++) System.Threading.Thread.Sleep(100);
                    Assert.Equal(CurrentDataCollectionStatus.Collected, collector.LatestSurveyStatus);
                    Assert.Equal(42u, collector.DataGeneration);
                    Assert.Same(collector, service.StartCollecting(kp.Agent, CurrentDataCollector.NonCenter));
                }
                finally
                {
                    service.StopCollecting(kp.Agent, CurrentDataCollector.NonCenter);
                }
                Assert.True(collector.StopRequested);
            }
        }

        /// <summary>
        /// Identification of a Linux controller over IEC 60870-5-104 (ConfigReaderWriter IdentificateCP): the device
        /// type it reports (1, KPR-01M v5) becomes the model's modification, with the software of its Linux system.
        /// </summary>
        [Fact]
        public void LinuxControllerIsIdentifiedFromItsDeviceType()
        {
            IdentifyKpr(1, (kp, agent) =>
            {
                Assert.Equal(KP_Modif.KPR_01M_v5, kp.ModificationType);
                Assert.Equal(KP_Software.Version_2xx_3xx_15xx, kp.SoftwareType);
            });
        }

        /// <summary>
        /// A KPR-01M of the model identified over IEC 60870-5-104 (ConfigReaderWriter IdentificateCP), the controller
        /// reporting the device type given; check then looks at the model's controller.
        /// </summary>
        private void IdentifyKpr(ushort deviceType, Action<Melnoro.Model.KP.Controller, AgentControllerIEC> check)
        {
            int port = _controller.StartIec104(0, 1, "000000");
            SetParameter(InfoType.TypeDeviceControllerKPR, deviceType);
            using (var model = NewModel())
            {
                var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                var kp = model.AddController(ObjectConsts.MelnoroControllerKPR01M, space.AddObject(model.Root, 239850));
                var agent = (AgentControllerIEC)kp.Agent;

                // on the direct address the hot-standby dialog gives (the agent's own port is the standard 2404)
                var identify = new ConfigReaderWriter(agent, KP_HotReserveType.MainController, 1, "127.0.0.1", port, _dir,
                    ServiceLocator.Current, ConfigOperationType.IdentificateCP);
                Assert.True(Run(identify), identify.ErrorMessage);
                check(kp, agent);
            }
        }

        /// <summary> A journal as a Linux controller keeps it: the header, then records (time, source, value, CRC; the time-correction journal's values are extended). </summary>
        private static byte[] KpJournalFile(bool extended, params int[] codes)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)2); w.Write((byte)1); w.Write(new byte[2]);
            for (var i = 0; i < 8; i++) w.Write(0);
            w.Write(codes.Length); w.Write(extended ? 20 : 16); w.Write(100); w.Write(codes.Length);
            w.Write(new byte[14]); w.Write((ushort)0);
            for (var i = 0; i < codes.Length; i++)
            {
                w.Write(1600000000u + (uint)i * 60); w.Write((ushort)0); w.Write((byte)0); w.Write((byte)0);
                if (extended) { w.Write((ushort)7); w.Write((short)codes[i]); w.Write(0u); }
                else { w.Write(7); w.Write(codes[i]); }
                w.Write(0u);
            }
            return ms.ToArray();
        }

        private void PutFile(string path, byte[] data)
        {
            var local = Path.Combine(_dir, path.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, data);
        }

        /// <summary>
        /// Journals of a Linux controller read by name over IEC 60870-5-104 (FileReaderIEC, as the journals page asks
        /// for them): each name goes by its filesrv.ini number, the archives land in the controller's cache, and the
        /// event and time-correction journals in them are parsed as the journal pages parse them.
        /// </summary>
        [Fact]
        public void LinuxJournalsAreReadByNameAndParsed()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            var events = new TgzPackage("/KPR/BASE/JRN/events.tgz");
            events.AddFile("events.tbl", KpJournalFile(false, 0x0101, 0x0202));
            PutFile("/KPR/BASE/JRN/events.tgz", events.GetPackageAsBytes());
            var tdiff = new TgzPackage("/KPR/BASE/JRN/tdiff.tgz");
            tdiff.AddFile("tdiff.tbl", KpJournalFile(true, 5));
            PutFile("/KPR/BASE/JRN/tdiff.tgz", tdiff.GetPackageAsBytes());
            using (var model = NewModel())
            {
                var kp = NewLinuxController(model, port);
                var reader = new FileReaderIEC((AgentControllerIEC)kp.Agent, ServiceLocator.Current,
                    new[] { @"/KPR/BASE/JRN/tdiff.tgz", @"/KPR/BASE/JRN/events.tgz" }, 2, false, false, KP_HotReserveType.MainController);
                Assert.True(Run(reader), reader.ErrorMessage);

                var eventJournal = KpJournal.FromFile(FileCache.ReadFileFromArchive(kp.Object, @"/KPR/BASE/JRN/events.tgz", "events.tbl"), false);
                Assert.Equal(new[] { 0x0101, 0x0202 }, eventJournal.Items.Select(i => i.Code).ToArray());
                var timeJournal = KpJournal.FromFile(FileCache.ReadFileFromArchive(kp.Object, @"/KPR/BASE/JRN/tdiff.tgz", "tdiff.tbl"), true);
                Assert.Equal(5, timeJournal.Items.Single().Code);
            }
        }

        /// <summary>
        /// Power-quality journals of a Linux controller (JournalsReader, as the event-logs page runs it): the window
        /// and mask are sent, the controller's ready state is polled, then the journal file is read by its number
        /// into the cache; a name with no number that the controller lacks is not read.
        /// </summary>
        [Fact]
        public void LinuxPowerQualityJournalIsRequestedAndRead()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            var freq = Encoding.ASCII.GetBytes("freq journal");
            PutFile("/KPR/BASE/JRN/freq.bin", freq);
            var ready = new ParamVariant();
            ready.SetValue(2);
            _controller.State.Set(1553, ready);
            using (var model = NewModel())
            {
                var kp = NewLinuxController(model, port);
                var start = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
                var mask = JournalsReader.GetMask(true);
                var reader = new JournalsReader(kp.Agent, JournalsReadType.PKEJournalsLinux, new[] { @"/KPR/BASE/JRN/freq.bin" },
                    start, start.AddDays(1), mask, ServiceLocator.Current);
                Assert.True(Run(reader), reader.ErrorMessage);
                Assert.Equal(freq, FileCache.ReadFile(kp.Object, @"/KPR/BASE/JRN/freq.bin"));
                Assert.Equal((int)mask, _controller.State.Get(1552).ToInt());

                Assert.False(IECConnectionService.ReadFile((AgentControllerIEC)kp.Agent, "/KPR/BASE/ARCH/unnumbered.tbl", ServiceLocator.Current, out var none));
            }
        }

        /// <summary>
        /// Power-quality journals whose ready state the controller does not answer (JournalsReader): the request
        /// ends, failed, instead of leaving the page waiting.
        /// </summary>
        [Fact]
        public void LinuxPowerQualityJournalWhoseStateCannotBeReadFails()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            using (var model = NewModel())
            {
                var kp = NewLinuxController(model, port);
                var start = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
                var reader = new JournalsReader(kp.Agent, JournalsReadType.PKEJournalsLinux, new[] { @"/KPR/BASE/JRN/freq.bin" },
                    start, start.AddDays(1), JournalsReader.GetMask(true), ServiceLocator.Current);
                Assert.False(Run(reader));
            }
        }

        /// <summary>
        /// A Linux configuration read over IEC 60870-5-104 into the model (ConfigReaderWriter ReadConfig: identification,
        /// then ModelConverterLinux's file set read by number through FileReader/FileReaderIEC and parsed): the
        /// controller holds the files a KPR-01M's model writes, and the read controller gets its LAN1 addresses back.
        /// </summary>
        [Fact]
        public void LinuxConfigurationIsReadOverIecIntoTheModel()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            SetParameter(InfoType.TypeDeviceControllerKPR, (ushort)1);
            using (var model = NewModel())
            {
                var written = NewLinuxController(model, port);
                var lan1 = LogicNetwork.GetInterfaces(written.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
                lan1.DhcpActive = false;
                lan1.RemoveAllHosts(KitNumber.FirstDevice);
                lan1.AddHost(KitNumber.FirstDevice, "192.0.2.17", "255.255.255.0");
                written.Config.DhcpName = "kpr-substation-7";
                var names = new ModelConverterLinux().FromModel(written, _dir, KitNumber.FirstDevice, FilterConfigurationAddresses.All).Select(f => f.Name).ToArray();
                Assert.Contains("/KPR/BASE/CFG/melnoro.tar.gz", names);

                var read = NewLinuxController(model, port);
                var reader = new ConfigReaderWriter(read.Agent, ConfigOperationType.ReadConfig, ServiceLocator.Current, null);
                Assert.True(Run(reader), reader.ErrorMessage);
                foreach (var name in names)
                    Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, name.TrimStart('/'))), FileCache.ReadFile(read.Object, name));
                var readLan1 = LogicNetwork.GetInterfaces(read.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
                Assert.False(readLan1.DhcpActive);
                Assert.Contains(readLan1.Settings, ip => ip.Host == "192.0.2.17" && ip.Netmask == "255.255.255.0");
                Assert.Equal("kpr-substation-7", read.Config.DhcpName);
            }
        }
    

        /// <summary>
        /// A Linux configuration written over IEC 60870-5-104 (ConfigReaderWriter WriteConfig): the files the model makes
        /// land on the controller, then the settings are acknowledged by command 1605 sent with state 2, which the
        /// controller takes as ON.
        /// </summary>
        [Fact]
        public void LinuxConfigurationIsWrittenOverIecAndItsSettingsAcknowledged()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            SetParameter(InfoType.TypeDeviceControllerKPR, (ushort)1);
            using (var model = NewModel())
            {
                var kp = NewLinuxController(model, port);
                var writer = new ConfigReaderWriter(kp.Agent, ConfigOperationType.WriteConfig, ServiceLocator.Current, null);
                Assert.True(Run(writer), writer.ErrorMessage);
                Assert.True(File.Exists(Path.Combine(_dir, "KPR", "BASE", "CFG", "melnoro.tar.gz")));
                Assert.True(_controller.State.Get((int)Melnoro.Model.Iec870.KPR.IoaKpr.TuSettingsAck).ToBool());
            }
        }
}
}
