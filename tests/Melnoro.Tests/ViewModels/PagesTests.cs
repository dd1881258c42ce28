using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using AddressSpaceStorage.Xml;
using Dialogs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Commands;
using Melnoro.Tests.Dictionaries;
using Melnoro.Tests.Start;
using Melnoro.ViewModel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Main.Ribbon;
using Melnoro.ViewModel.Main.Ribbon.Tabs;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.ViewModel.PageViewModels.Oscillograms;
using Newtonsoft.Json;
using Xunit;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;
using ViewModelSettings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's pages behind the ribbon's tabs (current data, event logs, oscillograms) and the
    /// addressing comparison, as the configurator runs them: the program started, the administrator logged on, the
    /// controller selected in the list and its window opened; a tab picked in the window's ribbon shows its page
    /// (VisibilityViewModel by the tab's function), whose commands then talk to the controller stand-in on the
    /// loopback. Dialogs are answered through the messenger as the views answer them.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The controller picked in the list and its window opened (the window's view model: the WPF window the start
        /// shows is left out); the ribbon of the window then offers the tabs of the controller.
        /// </summary>
        private ConfigRibbonViewModel OpenControllerWindow(ControllerMainViewModel kp)
        {
            _locator.Main.UncheckAll();
            kp.IsChecked = true;
            typeof(ViewModelState).GetField("ContenControllerOpen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_locator.State, null);
            _locator.Main.ViewControllerContentCommand.Execute(null);
            return _locator.MainDetail.Ribbon;
        }

        private ControllerMainViewModel Qnx => _locator.Main.Channels.SelectMany(c => c.Controllers).Single(c => c.ControllerAgent.Physical.Name == "КП Южная");

        /// <summary>
        /// Current data: the current data tab shows its page for an МП-04; the page lists the
        /// controller's current meterings, and the original data, once picked, is collected from the controller (its
        /// helper's snapshot /ram/current.data): the page's state names the snapshot's generation. Stopped from the tab, it says so.
        /// </summary>
        [Fact]
        public void CurrentDataOfAQnxControllerIsShownOnItsPage()
        {
            Services.ServicesJobsTests.PutCurrentDataSnapshot(_dir);

            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            var page = SimpleIoc.Default.GetInstance<CurrentDataMainViewModel>();
            Assert.True(page.IsSelected);
            var meterings = Assert.IsType<CurrentMeteringsMainViewModel>(page.SelectedData);
            var origin = meterings.Centers.OfType<CurrentMeteringsExViewModel>().Single(c => c.CenterNumber == -1);
            meterings.SelectedCenter = origin;
            try
            {
                // collecting is started from the tab (the choice is kept in the user's settings: the program's close stops it)
                if (meterings.StartCollectingCommand.CanExecute(null))
                    meterings.StartCollectingCommand.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => origin.State != null && origin.State.Contains("42"), 30000), origin.State + "\n" + string.Join("\n", _dialogs));
                Assert.False(origin.HaveError);
            }
            finally
            {
                meterings.StopCollectingCommand.Execute(null);
            }
            Assert.Equal(global::Common.Strings.Properties.Resources.DataCollectionIsStoped, origin.State);
        }

        /// <summary>
        /// Collecting left on at the program's close: the close stops it, and the choice kept in the user's settings
        /// stays on, so the next start collects again.
        /// </summary>
        [Fact]
        public void CollectingLeftOnStaysChosenAfterTheProgramsClose()
        {
            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            var meterings = SimpleIoc.Default.GetInstance<CurrentMeteringsMainViewModel>();
            if (meterings.StartCollectingCommand.CanExecute(null))
                meterings.StartCollectingCommand.Execute(null);

            Messenger.Default.Send(new Melnoro.ViewModel.Messages.ShutdownNotifyMessage());

            Assert.False(meterings.NeedData);
            Assert.True(ViewModelSettings.Default.RunDataCollectors);
        }

        /// <summary>
        /// The current data tab's "Запрос данных" group: for the МП-04 its Start, Stop, Charts and Phasors, on the current
        /// meterings' commands (no page binds them: the ribbon is the way in); the power profiles button, whose read takes
        /// an IEC controller, is the КПР-01М's (the group the tab builds for its selection).
        /// </summary>
        [Fact]
        public void CurrentDataGroupOffersTheMp04sCollectingAndTheKprsProfiles()
        {
            var ribbon = OpenControllerWindow(Qnx);
            var tab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            ribbon.SelectedTab = tab;
            var meterings = SimpleIoc.Default.GetInstance<CurrentMeteringsMainViewModel>();
            var buttons = ((Melnoro.ViewModel.Main.Ribbon.Groups.GroupViewModelBase)tab.Groups.Single()).Items.Cast<ButtonViewModel>().ToArray();
            var strings = typeof(global::Common.Strings.Properties.Resources);
            Assert.Equal(new[] { "Start", "Stop", "Charts", "Phasors" }.Select(n => (string)strings.GetProperty(n).GetValue(null)), buttons.Select(b => b.Text));
            Assert.Equal(new[] { meterings.StartCollectingCommand, meterings.StopCollectingCommand, meterings.ShowChartCommand, meterings.ShowPhasorCommand }, buttons.Select(b => b.Command));

            OpenControllerWindow(AddIecController(2404));
            var profiles = Assert.IsType<SplitButtonViewModel>(Assert.Single(new Melnoro.ViewModel.Main.Ribbon.Groups.CurrentDataGroupViewModel().Items));
            Assert.Equal("Профили мощности", profiles.Text);
            Assert.Same(SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles.PowerProfilesMainViewModel>().QueryPowerProfilesByDay, profiles.Command);
        }

        /// <summary>
        /// Event logs: the event logs tab shows its page; with only the self-diagnostics journal
        /// ticked in the filter, reading fetches that journal (current and archived) from the QNX controller and the
        /// page shows its records, the current file's above the archive's; the time-sync journal that the
        /// controller also keeps is neither fetched nor shown.
        /// </summary>
        [Fact]
        public void FilteredEventLogsOfAQnxControllerAreReadAndShown()
        {
            var journals = Path.Combine(_dir, "TM", "JRN");
            Directory.CreateDirectory(journals);
            File.WriteAllText(Path.Combine(journals, "diag.csv"), "Time;Code;Object;Vel1;Vel2\n01/03/2026 10:00:00;18;tmsrv;0;0\n01/03/2026 10:05:00;1;accsrv;0;0\n");
            File.WriteAllText(Path.Combine(journals, "diag.csv.bak"), "Time;Code;Object;Vel1;Vel2\n28/02/2026 09:00:00;17;tmsrv;0;0\n");
            File.WriteAllText(Path.Combine(journals, "time.csv"), "Time;Code\n01/03/2026 10:00:00;1\n");

            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<EventLogsTabViewModel>().Single();
            var logs = SimpleIoc.Default.GetInstance<EventLogsViewModel>();
            Assert.True(logs.IsSelected);
            Assert.True(logs.FilterJournalsOnQNXIsVisible);
            logs.AllQNXLogsActive = false;
            logs.KPSelfDiagLogQNXActive = true;

            logs.RecieveCommand.Execute(null);

            var records = logs.SelfDiagLog.Records.ToArray();
            Assert.True(logs.SelfDiagLogIsVisible, string.Join("\n", _dialogs));
            Assert.Equal(new[] { 1, 18, 17 }, records.Select(r => r.EventCode));
            Assert.Equal(new DateTime(2026, 3, 1, 10, 5, 0), records[0].Timestamp);
            Assert.Contains("accsrv", records[0].EventType);
            // the current file's records are numbered above the archive's
            Assert.True(records[1].Index > records[2].Index);
            Assert.Empty(logs.SyncKPLog.Records);
            Assert.False(logs.SyncKPLogIsVisible);
            Assert.Null(Melnoro.Model.Services.FileCache.ReadFile(Qnx.ControllerAgent.Physical, "/TM/JRN/time.csv"));
        }

        /// <summary> A КПР-01М (Linux) on a new IEC channel, at the stand-in's IEC 60870-5-104 port, shown in the list. </summary>
        private ControllerMainViewModel AddIecController(int port)
        {
            var space = SimpleIoc.Default.GetInstance<IAddressSpace>();
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var channel = space.AddObject(workspace.Object, 239850);
            SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, space.Dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerKPR01M), 1);
            workspace.Refresh(false);
            var agent = (Melnoro.Model.KP.Objects.AgentControllerIEC)workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel).Agent;
            agent.HostParam.SetValue("127.0.0.1");
            agent.ConnectionType = KP_EthernetConnectionType.IEC101_104;
            agent.TCPIPPortParam.SetValue((ushort)port);
            _locator.Main.UncheckAll();
            _locator.Main.ReloadChannels();
            return _locator.Main.Channels.SelectMany(c => c.Controllers).Single(c => c.ControllerAgent == agent);
        }

        /// <summary> A КПР-01М with the oscillography option, on the stand-in's IEC 60870-5-104 port. </summary>
        private ControllerMainViewModel AddOscillographKpr()
        {
            var kpr = AddIecController(_controller.StartIec104(0, 1, "000000"));
            // what the controller tells identification: a КПР-01М v5, its factory number (a 3R2E modification) and the
            // oscillography option (subtype K)
            foreach (var p in new Dictionary<InfoType, object> { { InfoType.TypeDeviceControllerKPR, (ushort)1 },
                { InfoType.FactoryNumHiKPR, 45413u }, { InfoType.FactoryNumLoKPR, 700000001u }, { InfoType.SubTypeDeviceKPR, (ushort)'K' } })
            {
                var v = new lib60870.ParamVariant();
                v.SetValue((dynamic)p.Value);
                _controller.State.Set((int)Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfoIECAddresses[p.Key], v);
            }
            return kpr;
        }

        /// <summary>
        /// Oscillograms: the oscillograms tab's function shows its page (the tab itself is offered
        /// only where the registry's OscillogramInComtradeEnabled switch is on); for a КПР-01М with the oscillography
        /// option (K in the modification code identification gives it) the page lists the recordings the controller keeps (its list file,
        /// number 100), and the one picked is read (its window names its size) and saved as COMTRADE (.cfg and .dat) beside its raw file.
        /// </summary>
        [Fact]
        public void OscillogramListedByThePageIsReadToComtrade()
        {
            var folder = Path.Combine(_shipped.Folder, "osc");
            // the options' oscillograms folder (this run's project)
            SimpleIoc.Default.GetInstance<ConfigurationProject>().AppConfig_OscillogramPath = folder;
            var kpr = AddOscillographKpr();
            // the list (version 1): the sampled recording 5, taken an hour ago
            var start = DateTime.Now.AddHours(-1);
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            var list = new List<byte>(BitConverter.GetBytes(1u));
            list.AddRange(BitConverter.GetBytes((ushort)5));
            list.AddRange(new byte[] { 0, 0 });                             // SMP, reserve
            list.AddRange(BitConverter.GetBytes((uint)(start - new DateTime(1970, 1, 1)).TotalSeconds));
            list.AddRange(BitConverter.GetBytes(1024u));                    // size
            list.AddRange(new byte[4]);                                     // ms, CRC
            _controller.State.PutFile(100, list.ToArray());
            Directory.CreateDirectory(Path.Combine(_dir, "osc"));
            File.WriteAllBytes(Path.Combine(_dir, "osc", "smp_5.bin"),
                Services.ServicesJobsTests.SampledOscillogram("Bay 1", start, 1000, new[] { new[] { 1f, 10f }, new[] { 2f, 20f } }));

            OpenControllerWindow(kpr);
            _locator.State.Function = new OscillogramsTabViewModel().Function;
            var page = SimpleIoc.Default.GetInstance<OscillogramsViewModel>();
            Assert.True(page.IsSelected);
            Assert.Same(kpr.ControllerAgent.Physical, page.SelectedController);

            page.RecieveOscListCommand.Execute(null);
            Assert.True(page.OscillogramRecords.Count == 1, string.Join("\n", _dialogs));
            var osc = page.OscillogramRecords.Single();
            Assert.Equal(1005u, osc.OscID);
            Assert.Equal(start, osc.Time);
            osc.IsSelected = true;
            // the controller was identified first (its capabilities were unknown): its modification code is the
            // factory number's, with the option
            Assert.EndsWith("-3R2E-8ТС24-2ТУ-ИП230-K", kpr.ControllerAgent.Physical.Type);
            Assert.True(page.RecieveSelectedOscCommand.CanExecute(null));
            page.RecieveSelectedOscCommand.Execute(null);

            // the read's window names the size of what it reads
            Assert.Contains("Чтение осциллограмм выбранных в списке (1024 байт)", _dialogs);
            Assert.True(File.Exists(osc.CfgComtradeFilePath), string.Join("\n", _dialogs));
            Assert.StartsWith(folder, osc.CfgComtradeFilePath);
            Assert.StartsWith("Bay 1,", File.ReadAllLines(osc.CfgComtradeFilePath)[0]);
            Assert.NotEmpty(File.ReadAllBytes(osc.DatComtradeFilePath));
        }

        /// <summary>
        /// Manual start of a recording: the oscillograms tab's manual-start buttons send the
        /// controller's TU 1520 (waveform) and 1521 (envelope) over IEC 60870-5-104.
        /// </summary>
        [Fact]
        public void ManualStartButtonsOfTheOscillogramsTabSendTheirTu()
        {
            var kpr = AddOscillographKpr();
            OpenControllerWindow(kpr);
            var tab = new OscillogramsTabViewModel();
            _locator.State.Function = tab.Function;
            var buttons = ((Melnoro.ViewModel.Main.Ribbon.Groups.GroupViewModelBase)tab.Groups.Last()).Items.OfType<ButtonGroupViewModel>().Single().Buttons;

            // the buttons are offered once the page's list request has identified the controller's oscillography
            Assert.False(buttons[0].Command.CanExecute(null));
            SimpleIoc.Default.GetInstance<OscillogramsViewModel>().RecieveOscListCommand.Execute(null);
            Assert.True(buttons[0].Command.CanExecute(null), string.Join("\n", _dialogs));
            buttons[0].Command.Execute(null);
            Assert.True(_controller.State.Get(1520)?.ToBool() == true, string.Join("\n", _dialogs));
            Assert.Null(_controller.State.Get(1521));
            buttons[1].Command.Execute(null);
            Assert.True(_controller.State.Get(1521)?.ToBool() == true, string.Join("\n", _dialogs));
        }

        /// <summary>
        /// Addressing comparison (Service tab): the addressing file picked (as AddressingComparisonService
        /// saves a controller's) is compared with the addressing of the selected КПР-01М made from its configuration
        /// (its default IEC 104 centre, whose map runs through IoaStorage.AccountWriteIni); comparing the blocks shows the
        /// file's address as one the controller lacks.
        /// </summary>
        [Fact]
        public void AddressingOfTheControllerIsComparedWithAFile()
        {
            var kpr = AddIecController(2404);
            OpenControllerWindow(kpr);
            var saved = new AddressingComparisonData { Name = "КПР-01М (другой)", DateTime = new DateTime(2026, 3, 1) };
            var block = new AddressingBlockData { IdBlock = 1, Center = 0, Name = "Центр", Protocol = "104" };
            block.AddressingDatas.Add(new MeasurementAddressingData { Name = "нет в контроллере", Address = 60001 });
            saved.AddBlockData(block);
            var file = Path.Combine(_shipped.Folder, "addressing.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(saved));
            // the operator picks the file
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                ((Microsoft.Win32.FileDialog)dialog).FileName = file;
                return true;
            }));
            try
            {
                var service = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Service.ServiceViewModel>();
                Assert.True(service.AddressingComparisonCommand.CanExecute(null));
                service.AddressingComparisonCommand.Execute(null);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
            }
            var comparison = _shown.OfType<Melnoro.ViewModel.DialogViewModels.Addressing.AddressingComparisonViewModel>().SingleOrDefault();
            Assert.True(comparison != null, string.Join("\n", _dialogs));
            Assert.Equal(file, comparison.ToCompareFilePath);
            Assert.NotNull(comparison.SelectedKPBlock);
            Assert.True(comparison.CompareBlockOfAddressingUnits.CanExecute(null));

            comparison.CompareBlockOfAddressingUnits.Execute(null);

            Assert.True(comparison.SelectedKPBlockCompared, string.Join("\n", _dialogs));
            Assert.Contains("Центр", comparison.ComparedToCompareBlockName);
            // the file's address is one the controller's block lacks: a difference, and a gap on the controller's side
            var unit = Assert.Single(comparison.ToComparisonAddressingUnits);
            Assert.Equal(60001u, unit.Address);
            Assert.True(unit.IsUniq());
            Assert.Equal(1, comparison.KPCountMissingAddresses);
        }
    }
}
