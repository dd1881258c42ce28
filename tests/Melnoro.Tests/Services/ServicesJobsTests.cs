using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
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
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.Update;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The services of 032 that run their jobs through the command pipeline (QNX: FTP and Telnet) or over
    /// IEC 60870-5-104 (Linux), created as the configurator's windows create them, against the controller stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class ServicesJobsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "melnoro-jobs-" + Guid.NewGuid().ToString("N"));
        private readonly Controller.StandIn _controller;

        public ServicesJobsTests()
        {
            ThreadPool.SetMinThreads(32, 32);
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
        }

        public void Dispose()
        {
            _controller.Stop();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary> The model with the command manager the services take and the executors, registered as ViewModelLocator registers them. </summary>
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

        private KpModel NewQnxModel(out Melnoro.Model.KP.Controller kp)
        {
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);
            var model = NewModel(ftp, telnet);
            kp = model.AddMp04();
            kp.Agent.Host = "127.0.0.1";
            return model;
        }

        private static bool Run(ServiceBase service)
        {
            var done = new ManualResetEventSlim();
            service.Completed += (s, e) => done.Set();
            service.Run();
            Assert.True(done.Wait(60000), service.GetType().Name + " did not complete");
            return service.Succeded;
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
            const string Hardware = "DETECT\n\"MP-04.02\"\nBoard:\nCPU=2|RAM=256\n";
            File.WriteAllText(Path.Combine(_dir, "detect.txt"), Hardware);
            var local = Path.Combine(_dir, "backups");
            Directory.CreateDirectory(local);
            // the detect program the backup sends first (not in the tree)
            var detectPath = Melnoro.Model.Properties.Settings.Default.DetectServiceFilePath;
            var detect = Path.Combine(local, "detect");
            File.WriteAllText(detect, "#!/bin/sh\n");
            Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detect;
            try
            {
                using (NewQnxModel(out var kp))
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
                }
            }
            finally
            {
                Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detectPath;
            }
        }

        /// <summary>
        /// Identification of a Linux controller over IEC 60870-5-104 (ConfigReaderWriter IdentificateCP): the device
        /// type it reports (1, KPR-01M v5) becomes the model's modification, with the software of its Linux system.
        /// </summary>
        [Fact]
        public void LinuxControllerIsIdentifiedFromItsDeviceType()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            SetParameter(InfoType.TypeDeviceControllerKPR, (ushort)1);
            using (var model = NewModel())
            {
                var space = ServiceLocator.Current.GetInstance<IAddressSpace>();
                var kp = model.AddController(ObjectConsts.MelnoroControllerKPR01M, space.AddObject(model.Root, 239850));
                var agent = (AgentControllerIEC)kp.Agent;

                // on the direct address the hot-standby dialog gives (the agent's own port is the standard 2404)
                var identify = new ConfigReaderWriter(agent, KP_HotReserveType.MainController, 1, "127.0.0.1", port, _dir,
                    ServiceLocator.Current, ConfigOperationType.IdentificateCP);
                Assert.True(Run(identify), identify.ErrorMessage);
                Assert.Equal(KP_Modif.KPR_01M_v5, kp.ModificationType);
                Assert.Equal(KP_Software.Version_2xx_3xx_15xx, kp.SoftwareType);
            }
        }
    }
}
