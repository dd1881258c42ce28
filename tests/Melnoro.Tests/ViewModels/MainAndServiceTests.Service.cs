using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Dialogs;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The Service tab's reports, disk manager and configuration diagnostics, and the communication test, in the
    /// configurator of MainAndServiceTests.
    /// </summary>
    public partial class MainAndServiceTests
    {
        /// <summary>
        /// The addressing and measures reports (Service tab, Reports): the ribbon's command makes the
        /// selected КПР-01М's addressing (a block a centre), the report window builds its report from it, and its
        /// export writes the workbook to the file picked, xlsx or csv by the filter picked. The addressing report lists
        /// both centres of the controller on its first sheet and gives the second its own sheet; the measures report,
        /// exported as CSV, lists them too. (The shipped dictionary gives the КПР's measurements no address for a
        /// centre, so each centre's block holds only its start row.)
        /// </summary>
        [Fact]
        public void AddressingAndMeasuresReportsOfTheSelectedControllerAreExported()
        {
            var kp = AddIecController(2404).Physical;
            var second = kp.Channels.CreateChannelMain(Workspace, ProtocolChannelQnx.IEC104);
            second.Name = "Резервный ДП";
            var names = kp.Channels.Centers.OrderBy(c => c.NumberSection).Select(c => c.NameView).ToArray();
            Assert.Equal(2, names.Length);
            var reports = new List<ReportLibrary.ViewModel.ReportDialogViewModel>();
            _windows = msg =>
            {
                if (msg.DataContext is ServiceWorkProgressViewModel progress)
                    return WaitCompleted(progress);
                reports.Add((ReportLibrary.ViewModel.ReportDialogViewModel)msg.DataContext);
                return MessageBoxResult.OK;
            };
            var ribbon = new Melnoro.ViewModel.Main.Ribbon.Groups.ReportServiceViewModel();
            Assert.True(ribbon.ReportAddressCommand.CanExecute(null));
            ribbon.ReportAddressCommand.Execute(null);
            _pickedFile = Path.Combine(_shipped.Folder, "addressing.xlsx");
            Assert.Single(reports).ExportReportCommand.Execute(null);

            using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(_pickedFile, false))
            {
                var part = document.WorkbookPart;
                Func<string, Dictionary<string, string>> cells = name =>
                {
                    var sheet = part.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Single(x => x.Name == name);
                    return ((DocumentFormat.OpenXml.Packaging.WorksheetPart)part.GetPartById(sheet.Id)).Worksheet
                        .Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>()
                        .ToDictionary(c => c.CellReference.Value, c => c.InlineString != null ? c.InlineString.InnerText : c.CellValue?.Text);
                };
                var start = cells("Адреса объектов информации");
                Assert.Equal(new[] { "Имена каналов", names[0], names[1] }, new[] { start["A4"], start["A5"], start["A6"] });
                // the first centre takes the passport sheet, the second a sheet of its own (its name made valid)
                Assert.Equal(names[0], cells(names[0])["A9"]);
                Assert.Equal("Адрес МЭК", cells("РезервныйДПК2")["A5"]);
            }

            // the measures report, exported with the CSV filter picked
            reports.Clear();
            Assert.True(ribbon.ReportMeasuresCommand.CanExecute(null));
            ribbon.ReportMeasuresCommand.Execute(null);
            var csv = Path.Combine(_shipped.Folder, "measures.csv");
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                ((Microsoft.Win32.FileDialog)dialog).FileName = csv;
                ((Microsoft.Win32.FileDialog)dialog).FilterIndex = 2;
                return true;
            }));
            Assert.Single(reports).ExportReportCommand.Execute(null);
            var lines = File.ReadAllLines(csv);
            Assert.Contains(lines, l => l.StartsWith("Имена каналов"));
            Assert.Contains(lines, l => l.StartsWith(names[0]));
            Assert.Contains(lines, l => l.StartsWith(names[1]));
        }

        /// <summary>
        /// Configuration diagnostics (Service tab, DiagnosticsButton): with a value out of its range
        /// on the selected controller (its day archive depth), the diagnostics window lists the problem on the
        /// controller's object and property, its object is shown in the controller window's configuration on a
        /// click, and the fix offered puts the default value back, after which the problem is gone.
        /// </summary>
        [Fact]
        public void ConfigurationFaultIsListedShownAndFixed()
        {
            var controller = TheController;
            Select(controller);
            var kp = controller.ControllerAgent.Physical;
            var deep = kp.Object[PropertyType.DayStorageDeep];
            deep.Set(100000);
            Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel diagnostics = null;
            _windows = msg =>
            {
                diagnostics = (Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel)msg.DataContext;
                return MessageBoxResult.OK;
            };
            Assert.True(ServiceVM.ConfigurationDiagnosticsCommand.CanExecute(null));
            ServiceVM.ConfigurationDiagnosticsCommand.Execute(null);
            Assert.NotNull(diagnostics);
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.Any(p => p.AffectedProperty == PropertyType.DayStorageDeep), 30000), "no problem listed: " + diagnostics.MessageView);
            var problem = diagnostics.CurrentProblems.Single(p => p.AffectedProperty == PropertyType.DayStorageDeep);
            Assert.Equal(Melnoro.Model.Services.Diagnostics.ProblemType.OutOfRange, problem.Type);
            Assert.Same(kp.Object, problem.AffectedObject);

            // a click on the object: the controller window (opened, on its service tab) turns to its configuration, on the
            // problem's controller (the page within it follows the property's tags, which the shipped dictionary has none of)
            typeof(Melnoro.ViewModel.ViewModelState).GetField("ContenControllerOpen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_locator.State, null);
            Main.ViewControllerContentCommand.Execute(null);
            var ribbon = _locator.MainDetail.Ribbon;
            ribbon.SelectedTab = ribbon.Tabs.OfType<Melnoro.ViewModel.Main.Ribbon.Tabs.ServiceTabViewModel>().Single();
            problem.FocusOnObjectCommand.Execute(null);
            Assert.Equal(TagID.ConfigurationTab, ribbon.SelectedTab.Function);
            Assert.Same(kp, SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.ConfigViewModel>().SelectedController);

            Assert.True(problem.FixAvailable);
            problem.DefaultFix.FixCommand.Execute(null);
            Assert.Equal(deep.Definition.DefaultValue, deep.Value);
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.All(p => p.AffectedProperty != PropertyType.DayStorageDeep), 30000), diagnostics.MessageView);
        }

        /// <summary>
        /// The DHCP reachability check (Service tab, network settings): with DHCP on the MP-04's first
        /// LAN under a network name, the dialog's communication test reaches the controller (the stand-in on 127.0.0.1)
        /// and then resolves the name (localhost: no lookup leaves the machine) to the address the dialog shows for LAN1.
        /// </summary>
        [Fact]
        public void DhcpNameOfTheControllersLanIsResolvedAfterTheCommunicationTest()
        {
            StartQnxController(Path.Combine(_shipped.Folder, "kp"), out var restore);
            try
            {
                var kp = TheController.ControllerAgent.Physical;
                var lan = kp.InterfacesLan().Single(i => i.SelectInterface == KP_Interface.LAN1);
                lan.DhcpActive = true;
                lan.DhcpName = "localhost";
                Melnoro.ViewModel.DialogViewModels.NetworkSettings.NetworkSettingsViewModel settings = null;
                _windows = msg =>
                {
                    if (msg.DataContext is ServiceWorkProgressViewModel progress)
                        return WaitCompleted(progress);
                    if (settings == null)
                    {
                        settings = (Melnoro.ViewModel.DialogViewModels.NetworkSettings.NetworkSettingsViewModel)msg.DataContext;
                        settings.CheckConnectionCommand.Execute(null);
                    }
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.NetworkSettingsCommand.CanExecute(null));
                ServiceVM.NetworkSettingsCommand.Execute(null);
                Assert.Equal(ConnectionAvailability.Available, settings.ConnectionStatus);
                Assert.Equal("127.0.0.1", settings.DhcpIPAddressLan1);
                Assert.True(settings.DhcpIPAddressLan1Activity);
                // LAN2 without DHCP gets no address
                Assert.Equal(string.Empty, settings.DhcpIPAddressLan2);
            }
            finally
            {
                restore();
            }
        }

        /// <summary>
        /// The diagnostics (Service tab, CollectDiagnosticsInfoCommand) of the selected MP-04: the dialog runs its command
        /// lines on the controller one after the other, its progress a step further with each, whole once all have run.
        /// </summary>
        [Fact]
        public void DiagnosticsProgressIsWholeOnceEveryCommandHasRun()
        {
            var controller = StartQnxController(Path.Combine(_shipped.Folder, "kp"), out var restore);
            try
            {
                CollectDiagnosticsInfoViewModel diagnostics = null;
                _windows = msg =>
                {
                    if (msg.DataContext is Valnevia.Controls.ViewModel.CommandsViewModel commands)
                        WaitClosed(commands);
                    diagnostics = diagnostics ?? msg.DataContext as CollectDiagnosticsInfoViewModel;
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.CollectDiagnosticsInfoCommand.CanExecute(null));
                ServiceVM.CollectDiagnosticsInfoCommand.Execute(null);

                // the current data collector of the selected controller (on, as the program ships) polls it meanwhile
                Assert.Equal(new[] { "df -h", "sin info", "sin version", "sin", "/test/detect", "sin rt", "/TM/melnoro -dud/", "netstat -a" }, controller.TelnetReceived.Where(l => l != "/TM/melnoro -all_data"));
                Assert.Equal(1.0, diagnostics.Progress, 6);
            }
            finally
            {
                restore();
            }
        }

        /// <summary>
        /// The disk manager (Service tab, OpenDiskManagerCommand): the replacement wizard of the
        /// selected MP-04 asks the controller (the stand-in) for its hardware: the detector, not on the controller, is
        /// sent to /tmp (FileWriter), made executable and run (ControllerCommandLineService), and its answer is shown;
        /// the wizard's first step then reads the controller's configuration and turns to the disk's replacement.
        /// </summary>
        [Fact]
        public void DiskManagerShowsTheControllersHardwareAndReadsItsConfiguration()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            Directory.CreateDirectory(Path.Combine(dir, "TM"));
            File.WriteAllText(Path.Combine(dir, "TM", "melnoro"), "#!/bin/sh\n# Version: 4.8.2\n");
            File.WriteAllText(Path.Combine(dir, "detect.txt"), "DETECT\n\"MP-04.02\"\nBoard:\nCPU=2|RAM=256\n");
            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = Path.Combine(dir, "TM", "melnoro");
            var detectPath = Melnoro.Model.Properties.Settings.Default.DetectServiceFilePath;
            var detect = Path.Combine(_shipped.Folder, "detect");
            File.WriteAllText(detect, "#!/bin/sh\n");
            Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detect;
            var controller = StartQnxController(dir, out var restore);
            try
            {
                Melnoro.ViewModel.DialogViewModels.DiskManager.DiskReplacementWizardViewModel wizard = null;
                string hardware = null;
                _windows = msg =>
                {
                    if (msg.DataContext is ServiceWorkProgressViewModel progress)
                        return WaitCompleted(progress);
                    wizard = (Melnoro.ViewModel.DialogViewModels.DiskManager.DiskReplacementWizardViewModel)msg.DataContext;
                    wizard.RequestExtendedInfoOnProduct.Execute(null);
                    hardware = wizard.ExtendedInfoOnCommand;
                    wizard.SelectedPageIndex = 1;
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.OpenDiskManagerCommand.CanExecute(null));
                ServiceVM.OpenDiskManagerCommand.Execute(null);

                Assert.Contains("CPU=2|RAM=256", hardware);
                Assert.True(File.Exists(Path.Combine(dir, "tmp", "detect")));
                Assert.Equal(new[] { "ls /test/detect", "chmod -v 777 '/tmp/detect'", "/tmp/detect" }, controller.TelnetReceived.Where(l => l != "/TM/melnoro -all_data").Take(3));
                Assert.Equal(1, wizard.SelectedPageIndex);
                Assert.Equal(Melnoro.Strings.Properties.Resources.StepReplacingFlash, wizard.Title);
                Assert.True(wizard.CanMoveNext);
                Assert.Contains(Melnoro.Strings.Properties.Resources.PhysicalReplacingFlashDisk, SimpleIoc.Default.GetInstance<Melnoro.Model.Services.Audit.IAudit>().ToString());
            }
            finally
            {
                restore();
                Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detectPath;
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
            }
        }

        /// <summary>
        /// The disk replacement wizard opened with a system archive remembered (the registry) that is still there but
        /// does not read: on the partitions' step Next stays off, as it does for an archive picked that does not read,
        /// since no controller variant is selected for the partitions to be made with.
        /// </summary>
        [Fact]
        public void DiskReplacementWizardKeepsNextOffForARememberedArchiveThatDoesNotRead()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            Directory.CreateDirectory(Path.Combine(dir, "TM"));
            File.WriteAllText(Path.Combine(dir, "TM", "melnoro"), "#!/bin/sh\n# Version: 4.8.2\n");
            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = Path.Combine(dir, "TM", "melnoro");
            var archive = Path.Combine(_shipped.Folder, "system.tar.gz");
            File.WriteAllText(archive, "not an archive");
            var settings = Melnoro.ViewModel.Properties.Settings.Default;
            Microsoft.Win32.Registry.SetValue(settings.RegistryDiskPartParamsPath, settings.RegistrySystemArchFileName, archive);
            StartQnxController(dir, out var restore);
            try
            {
                int page = -1;
                bool? canMoveNext = null;
                _windows = msg =>
                {
                    switch (msg.DataContext)
                    {
                        case SlowOperationIndicatorViewModel load:
                            Assert.True(SpinWait.SpinUntil(() => load.NeedClose || load.Failed, 60000));
                            break;
                        case ServiceWorkProgressViewModel progress:
                            return WaitCompleted(progress);
                        case Melnoro.ViewModel.DialogViewModels.DiskManager.DiskReplacementWizardViewModel wizard:
                            wizard.IsPhysicalReplacingFlashDiskModeMode = false;
                            wizard.IsCreatePartitionsOnControllerMode = true;
                            wizard.SelectedPageIndex = 1;
                            page = wizard.SelectedPageIndex;
                            canMoveNext = wizard.CanMoveNext;
                            break;
                    }
                    return MessageBoxResult.OK;
                };
                ServiceVM.OpenDiskManagerCommand.Execute(null);

                Assert.Equal(1, page);
                Assert.False(canMoveNext);
            }
            finally
            {
                restore();
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settings.RegistryDiskPartParamsPath.Substring(settings.RegistryDiskPartParamsPath.IndexOf('\\') + 1), true))
                    key?.DeleteValue(settings.RegistrySystemArchFileName, false);
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
            }
        }

        /// <summary>
        /// The disk replacement wizard's firmware step run again after its IP change failed (the user cancels it), then
        /// through (the address set over the UDP service, the QNX package installed), and the configuration written:
        /// the controller gets back the password the configurator held before the step (the stand-in plays the new disk,
        /// with the default password, from the start), not the default the first run left in its place.
        /// </summary>
        [Fact]
        public void DiskReplacementWizardRestoresTheUsersPasswordAfterARepeatedFirmwareStep()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            foreach (var file in new[] { "TM/auth", "bin/vdir", "etc/config/sysinit" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
                File.WriteAllText(Path.Combine(dir, file), file);
            }
            File.WriteAllText(Path.Combine(dir, "TM", "melnoro"), "#!/bin/sh\n# Version: 4.8.2\n");
            File.WriteAllText(Path.Combine(dir, "melnoro.ini"), "[Main]\nTHard=MP-04\nModif=2\nTotalDisk=8000\nFreeDisk=5000\nFID=14.2\n[en0]\nMAC=020000004801\n");
            var package = Path.Combine(_shipped.Folder, "mp04_3.5.0.tar.gz");
            using (var stream = File.Create(package))
            using (var writer = SharpCompress.Writers.WriterFactory.Open(stream, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.GZip)))
            {
                writer.Write("ver", new MemoryStream(System.Text.Encoding.ASCII.GetBytes("3.5.0\n")), DateTime.Now);
                writer.Write("NS/TM/msgdt", new MemoryStream(System.Text.Encoding.ASCII.GetBytes("msgdt")), DateTime.Now);
            }
            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = Path.Combine(dir, "TM", "melnoro");
            var controller = StartQnxController(dir, out var restore);
            Melnoro.Model.Properties.Settings.Default.UdpPort = controller.StartUdp(0);
            Melnoro.Model.Properties.Settings.Default.UdpBroadcastAddress = "127.0.0.1";
            try
            {
                var agent = TheController.ControllerAgent;
                agent.MACAddress = "020000004801";
                var ipChanges = 0;
                _windows = msg =>
                {
                    switch (msg.DataContext)
                    {
                        case Melnoro.ViewModel.DialogViewModels.DiskManager.DiskReplacementWizardViewModel wizard:
                            wizard.SelectedPageIndex = 1;
                            wizard.SelectedPageIndex = 2;
                            _pickedFile = package;
                            wizard.SelectFirmwareArchivePath.Execute(null);
                            // the operator's password the configurator holds for the controller
                            agent.PasswordProp.Set("Us3rpw");
                            // the IP change cancelled: the step fails and the wizard stays; then run again
                            wizard.SelectedPageIndex = 3;
                            Assert.Equal(2, wizard.SelectedPageIndex);
                            wizard.SelectedPageIndex = 3;
                            Assert.Equal(3, wizard.SelectedPageIndex);
                            wizard.SelectedPageIndex = 4;
                            break;
                        case SlowOperationIndicatorViewModel _ when ipChanges++ == 0:
                            return MessageBoxResult.Cancel;
                        case SlowOperationIndicatorViewModel change:
                            Assert.True(SpinWait.SpinUntil(() => change.NeedClose || change.Failed, 60000));
                            break;
                        case UpgradeFirmwareViewModel upgrade:
                            Assert.True(SpinWait.SpinUntil(() => upgrade.NeedClose || upgrade.Failed, 180000));
                            break;
                        case ServiceWorkProgressViewModel progress:
                            return WaitCompleted(progress);
                        case Valnevia.Controls.ViewModel.CommandsViewModel commands:
                            WaitClosed(commands);
                            break;
                    }
                    return MessageBoxResult.OK;
                };
                ServiceVM.OpenDiskManagerCommand.Execute(null);

                Assert.Equal("Us3rpw", agent.Password);
                Assert.Equal("Us3rpw", controller.State.SystemPassword("root", null));
            }
            finally
            {
                restore();
                Melnoro.Model.Properties.Settings.Default.UdpBroadcastAddress = "255.255.255.255";
                Melnoro.Model.Properties.Settings.Default.UdpPort = 4800;
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
            }
        }

        /// <summary>
        /// Setting the clock of a KPR-01M (Service tab, SetTimeCommand) whose agent's ASDU address the controller refuses:
        /// its command line does not complete, and closing its window cancels it at once, the running exchange
        /// interrupted and the command ended cancelled.
        /// </summary>
        [Fact]
        public void ASetTimeCommandToARefusedAddressIsCancelledWhenItsWindowCloses()
        {
            var controller = new Controller.StandIn(new Controller.ControllerState(Path.Combine(_shipped.Folder, "kp")));
            try
            {
                // the controller's common address is 2, the agent's 1
                AddIecController(controller.StartIec104(0, 2, null)).ConnectionType = KP_EthernetConnectionType.IEC101_104;
                Grid.Commands.IObjectCommand command = null;
                _windows = msg =>
                {
                    command = ((Valnevia.Controls.ViewModel.CommandsViewModel)msg.DataContext).Commands.Single().Command;
                    // the user closes the window while the command line runs
                    Assert.True(SpinWait.SpinUntil(() => command.Result == Grid.Commands.CommandResult.Processing, 10000), command.Result.ToString());
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.SetTimeCommand.CanExecute(null));
                var setTime = System.Threading.Tasks.Task.Run(() => ServiceVM.SetTimeCommand.Execute(null));
                Assert.True(setTime.Wait(20000), "closing the window waited for the exchange");
                Assert.Equal(Grid.Commands.CommandResult.Canceled, command.Result);
            }
            finally
            {
                controller.Stop();
            }
        }
    }
}
