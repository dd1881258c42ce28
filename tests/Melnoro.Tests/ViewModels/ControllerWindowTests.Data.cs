using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.Identification;
using Melnoro.Model.Services.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Data;
using Melnoro.ViewModel.DialogViewModels.HotStandby;
using Melnoro.ViewModel.Main.Ribbon.Tabs;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.PageViewModels.Diagnostics;
using Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring;
using Melnoro.ViewModel.PageViewModels.Service;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's monitoring and current data jobs on the shipped dictionary's rows: the data-exchange
    /// monitor of an МП-04's centre, its TM modules' values in the current data, a meter's phasor diagram, and a
    /// КПР-01М reached at a common address other than 1.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The data-exchange monitor (Monitoring tab): the МП-04 offers the monitoring tab; its page lists the
        /// controller's IEC 104 centre, whose exchange log is off, and the page's prompt switches it on (the
        /// configuration is written to the controller) and shows the monitor. (The monitor's rows are added through
        /// Dispatcher.Invoke(Action), which Mono's WindowsBase lacks: not run here.)
        /// </summary>
        [Fact]
        public void DataExchangeMonitorOfAnMp04CentreSwitchesItsLogOn()
        {
            var centre = Kp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.IEC104);
            Assert.False(centre.LogServerData);

            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<DiagnosticsTabViewModel>().Single();
            var page = SimpleIoc.Default.GetInstance<DiagnosticsPageViewModel>();
            Assert.True(page.IsSelected);
            var list = Assert.IsType<CentersDataMonitorListViewModel>(page.SelectedType.Content);
            Assert.Same(centre, Assert.Single(Kp.Channels.Centers));
            var prompt = Assert.IsType<CentersDataExchangeLogDisabledViewModel>(list.SelectedCenter.Content);

            prompt.SwitchOnCommand.Execute(null);

            Assert.True(centre.LogServerData);
            Assert.True(centre.LogServerDataProp.Get(false));
            Assert.IsType<DataMonitorViewModel>(list.SelectedCenter.Content);
            Assert.True(_dialogs.All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
        }

        /// <summary>
        /// The data-exchange monitor of a КПР-01М's IEC 104 centre, its exchange log on: the monitor reads the centre's log
        /// (/ram/rdu0.log.txt, a name with no number) from the controller over IEC by name (the command pipeline's
        /// DirectChannelIEC) and keeps it as the log it shows. (Its rows are added through Dispatcher.Invoke(Action), which Mono's WindowsBase lacks: not run here.)
        /// </summary>
        [Fact]
        public void DataExchangeMonitorOfAKprReadsItsCentresLog()
        {
            var kprItem = AddIecController(_controller.StartIec104(0, 1, null));
            var kpr = kprItem.ControllerAgent.Physical;
            // its IEC 104 centre, made with it
            var centre = Assert.Single(kpr.Channels.Centers);
            centre.LogServerData = true;
            Assert.True(centre.LogServerData);
            var log = System.Text.Encoding.GetEncoding(1251).GetBytes("01.12.2026 10:00:00.000 TX 68 04 07 00 00 00\n");
            Directory.CreateDirectory(Path.Combine(_dir, "ram"));
            File.WriteAllBytes(Path.Combine(_dir, "ram", "rdu" + centre.NumberSection + ".log.txt"), log);

            // the monitoring page's type, as DiagnosticsPageViewModel makes it for the controller
            var monitors = new CentersDataMonitorViewModel(GalaSoft.MvvmLight.Messaging.Messenger.Default, kpr,
                SimpleIoc.Default.GetInstance<Grid.Commands.ICommandManager>(), SimpleIoc.Default.GetInstance<IAddressSpace>(), SimpleIoc.Default.GetInstance<Workspace>());
            monitors.Show();
            try
            {
                var list = Assert.IsType<CentersDataMonitorListViewModel>(monitors.Content);
                var monitor = Assert.IsType<DataMonitorViewModel>(list.SelectedCenter.Content);
                var logName = "/ram/rdu" + centre.NumberSection + ".log.txt";
                Assert.True(SpinWait.SpinUntil(() => Melnoro.Model.Services.FileCache.FileExists(kpr, logName, out _), 30000), "the monitor read no log");
                Assert.Equal(log, Melnoro.Model.Services.FileCache.ReadFile(kpr, logName));
                Assert.False(monitor.Error);
            }
            finally
            {
                monitors.Hide();
            }
        }

        /// <summary>
        /// Configuration diagnostics (Service tab) of the МП-04, which has no centre: the problem "no channels" is listed
        /// and its fix, confirmed, gives the controller a centre over TCP; the centre's data-exchange monitor, its log
        /// switched on, reads the centre's log from the controller (/ram/rduN.log.txt, kept in the controller's file cache).
        /// </summary>
        [Fact]
        public void DiagnosticsFixGivesAnMp04ACentreWhoseMonitorReadsItsLog()
        {
            SimpleIoc.Default.GetInstance<ServiceViewModel>().ConfigurationDiagnosticsCommand.Execute(null);
            var diagnostics = _shown.OfType<Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel>().Single();
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.Any(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels), 30000), diagnostics.MessageView);
            diagnostics.CurrentProblems.Single(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels).DefaultFix.FixCommand.Execute(null);
            var centre = Assert.Single(Kp.Channels.Centers);
            _dialogs.Clear();

            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<DiagnosticsTabViewModel>().Single();
            var list = Assert.IsType<CentersDataMonitorListViewModel>(SimpleIoc.Default.GetInstance<DiagnosticsPageViewModel>().SelectedType.Content);
            var log = "/ram/rdu" + centre.NumberSection + ".log.txt";
            Directory.CreateDirectory(Path.Combine(_dir, "ram"));
            File.WriteAllText(Path.Combine(_dir, log.TrimStart('/')), "log of the centre\n");
            Assert.IsType<CentersDataExchangeLogDisabledViewModel>(list.SelectedCenter.Content).SwitchOnCommand.Execute(null);
            var monitor = Assert.IsType<DataMonitorViewModel>(list.SelectedCenter.Content);
            try
            {
                monitor.Show();
                Assert.True(SpinWait.SpinUntil(() => Melnoro.Model.Services.FileCache.ReadFile(Kp, log) != null, 30000), string.Join("\n", _dialogs));
                Assert.Equal("log of the centre\n", Encoding.ASCII.GetString(Melnoro.Model.Services.FileCache.ReadFile(Kp, log)));
                Assert.True(_dialogs.All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
            }
            finally
            {
                monitor.Hide();
            }
        }

        /// <summary>
        /// The centre that the configuration diagnostics' fix gives the МП-04 (IEC 104 on LAN1) is written to the
        /// controller: link.ini (and hilink.ini) reach it, the centre's section naming its port's device, /dev/eth1;
        /// the configuration read back keeps the centre on LAN1.
        /// </summary>
        [Fact]
        public void DiagnosticsFixCentreIsWrittenToLinkIniWithItsDevNameAndReadBack()
        {
            SimpleIoc.Default.GetInstance<ServiceViewModel>().ConfigurationDiagnosticsCommand.Execute(null);
            var diagnostics = _shown.OfType<Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel>().Single();
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.Any(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels), 30000), diagnostics.MessageView);
            diagnostics.CurrentProblems.Single(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels).DefaultFix.FixCommand.Execute(null);
            var centre = Assert.Single(Kp.Channels.Centers);
            Assert.Equal(KP_Interface.LAN1, centre.SelectInterface);
            _dialogs.Clear();

            Config.WriteCommand.Execute(null);
            var link = ControllerFile("TM/link.ini");
            Assert.True(File.Exists(link), string.Join("\n", _dialogs));
            Assert.True(File.Exists(ControllerFile("TM/hilink.ini")));
            var section = File.ReadAllText(link, Encoding.GetEncoding(1251)).Split('[').Single(s => s.StartsWith(centre.NumberSection + "]"));
            Assert.Contains("\nDevName=/dev/eth1", section.Replace("\r", ""));

            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            Assert.Equal(KP_Interface.LAN1, Assert.Single(Kp.Channels.Centers).SelectInterface);
            Assert.True(_dialogs.All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
        }

        /// <summary>
        /// Configuration diagnostics list no device on a wrong interface for a meter added from the add dialog of the
        /// МП-04's RS-485 port (the scan that lists the МП-04's "no channels") nor for a КПР-01М's default centre (the
        /// scan that lists its two IEC 104 centres, the default one and one added, on one port with no client address).
        /// </summary>
        [Fact]
        public void DiagnosticsListNoWrongInterfaceForAMeterOnAnRs485PortNorAKprsDefaultCentre()
        {
            AddFromPort("Интерфейс RS485-2", "Устройство ИУ");
            SimpleIoc.Default.GetInstance<ServiceViewModel>().ConfigurationDiagnosticsCommand.Execute(null);
            var diagnostics = _shown.OfType<Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel>().Last();
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.Any(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels), 30000), diagnostics.MessageView);
            Assert.DoesNotContain(diagnostics.CurrentProblems, p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.WrongTypeInterface);

            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            Assert.Single(kpr.Channels.CentersIEC104);
            kpr.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.IEC104);
            SimpleIoc.Default.GetInstance<ServiceViewModel>().ConfigurationDiagnosticsCommand.Execute(null);
            diagnostics = _shown.OfType<Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel>().Last();
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.Any(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.ValueMustBeSet), 30000), diagnostics.MessageView);
            Assert.DoesNotContain(diagnostics.CurrentProblems, p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.WrongTypeInterface);
        }

        /// <summary> A current data record as the controller's helper writes it: its object id, no time, the value. </summary>
        private static IEnumerable<byte> CurrentDataRecord(TOI toi, byte value)
        {
            var record = new List<byte> { (byte)TObjId.GetTask(toi.Module), (byte)TObjId.GetOType(toi.Module) };
            record.AddRange(BitConverter.GetBytes((short)toi.Devnum));
            record.AddRange(BitConverter.GetBytes((ushort)toi.Pinnum));
            record.Add((byte)(((int)TObjId.GetDType(toi.TypePin) << 2) | (int)TObjId.GetDGroup(toi.TypePin)));
            record.Add(20);                                                     // interrogated by station
            record.AddRange(new byte[8]);                                       // no time: its tag and seven bytes
            record.Add(value);
            return record;
        }

        /// <summary> The current data page of the МП-04 with its original data collected (the snapshot of generation 42). </summary>
        private CurrentMeteringsExViewModel CollectCurrentData()
        {
            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            var meterings = Assert.IsType<CurrentMeteringsMainViewModel>(SimpleIoc.Default.GetInstance<CurrentDataMainViewModel>().SelectedData);
            var origin = meterings.Centers.OfType<CurrentMeteringsExViewModel>().Single(c => c.CenterNumber == -1);
            meterings.SelectedCenter = origin;
            if (meterings.StartCollectingCommand.CanExecute(null))
                meterings.StartCollectingCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => origin.State != null && origin.State.Contains("42"), 30000), origin.State + "\n" + string.Join("\n", _dialogs));
            return origin;
        }

        /// <summary>
        /// Current data of an МП-04 with a TS module added from CAN1's add dialog: the inputs the module
        /// comes with are the page's rows, and the values of the controller's snapshot (/ram/current.data) are shown in them.
        /// </summary>
        [Fact]
        public void CurrentDataOfTheTsModuleInputsIsShownInTheirRows()
        {
            var inputs = AddTsModule().ToArray();
            Services.ServicesJobsTests.PutCurrentDataSnapshot(_dir);
            var file = Path.Combine(_dir, "ram", "current.data");
            var snapshot = File.ReadAllBytes(file).Take(12).ToList();            // the head up to its record count
            snapshot.AddRange(BitConverter.GetBytes(2u));
            snapshot.AddRange(CurrentDataRecord(inputs[0].GetToi(), 1));
            snapshot.AddRange(CurrentDataRecord(inputs[1].GetToi(), 0));
            File.WriteAllBytes(file, snapshot.ToArray());

            var origin = CollectCurrentData();
            try
            {
                var rows = inputs.Select(i => origin.Meterings.SingleOrDefault(m => m.Id.Equals(i.GetToi()))).ToArray();
                Assert.All(rows, Assert.NotNull);
                Assert.True(SpinWait.SpinUntil(() => rows[0].Value == "1" && rows[1].Value == "0", 10000), string.Join(", ", rows.Select(r => r.Value)));
                Assert.False(origin.HaveError);
            }
            finally
            {
                SimpleIoc.Default.GetInstance<CurrentMeteringsMainViewModel>().StopCollectingCommand.Execute(null);
            }
        }

        /// <summary>
        /// Current data of a meter on an МП-04's port: the value the controller's snapshot (/ram/current.data) records for
        /// the meter's measurement (the IU task's module, IED, the meter's IU number and the measurement's pin, a float) is
        /// shown in the measurement's row of the page.
        /// </summary>
        [Fact]
        public void CurrentDataOfAMetersMeasurementIsShownInItsRow()
        {
            var space = SimpleIoc.Default.GetInstance<IAddressSpace>();
            space.TemplatesMeters(true).ToArray();
            var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
            template.Set(PropertyType.TemplateCsv, "SET4TM03");
            space.AddObject(template, space.Dictionary.GetObjectByID(21001));   // Ua
            var port = Kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().ElementAt(1);
            SimpleIoc.Default.GetInstance<Workspace>().AddObjectAsTemplate(Kp.Object, template, template, port);
            var meter = Kp.Agents<AgentMeter>().Single().Device;
            meter.UseTelemechanics = true;
            var toi = meter.InputOutputs().First().GetToi();
            Services.ServicesJobsTests.PutCurrentDataSnapshot(_dir);
            var file = Path.Combine(_dir, "ram", "current.data");
            var snapshot = File.ReadAllBytes(file).Take(12).ToList();            // the head up to its record count
            snapshot.AddRange(BitConverter.GetBytes(1u));
            snapshot.AddRange(new byte[] { (byte)TObjId.GetTask(toi.Module), (byte)TObjId.GetOType(toi.Module) });
            snapshot.AddRange(BitConverter.GetBytes((short)toi.Devnum));
            snapshot.AddRange(BitConverter.GetBytes((ushort)toi.Pinnum));
            snapshot.Add((byte)(((int)EDType.Float << 2) | (int)EDGroup.Mesuare));
            snapshot.Add(20);                                                   // interrogated by station
            snapshot.AddRange(new byte[8]);                                     // no time: its tag and seven bytes
            snapshot.AddRange(BitConverter.GetBytes(231f));
            File.WriteAllBytes(file, snapshot.ToArray());

            var origin = CollectCurrentData();
            try
            {
                var row = origin.Meterings.SingleOrDefault(m => m.Id.Equals(toi));
                Assert.NotNull(row);
                Assert.True(SpinWait.SpinUntil(() => row.Value == "231", 10000), row.Value);
            }
            finally
            {
                SimpleIoc.Default.GetInstance<CurrentMeteringsMainViewModel>().StopCollectingCommand.Execute(null);
            }
        }

        /// <summary>
        /// The current data tab of a QNX controller window opened with collecting on, as the program ships, over the
        /// controller stand-in's current data snapshot: its current meterings page.
        /// </summary>
        private CurrentMeteringsMainViewModel OpenCurrentDataCollecting()
        {
            Services.ServicesJobsTests.PutCurrentDataSnapshot(_dir);
            Melnoro.ViewModel.Properties.Settings.Default.RunDataCollectors = true;
            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            return Assert.IsType<CurrentMeteringsMainViewModel>(SimpleIoc.Default.GetInstance<CurrentDataMainViewModel>().SelectedData);
        }

        /// <summary>
        /// Two pages on one controller's centre share its collector: with collecting on, as the program ships, the meters
        /// page collects as the current data opens; the original data page, chosen once that collector holds the data
        /// (for which it raises no StateChanged any more), shows the data's state, not "waiting for data".
        /// </summary>
        [Fact]
        public void CurrentDataOriginalPageChosenAfterTheMetersPageCollectedShowsItsState()
        {
            var meterings = OpenCurrentDataCollecting();
            try
            {
                var meters = Assert.IsType<MetersViewModel>(meterings.SelectedCenter);
                Assert.True(SpinWait.SpinUntil(() => meters.State != null && meters.State.Contains("42"), 30000), meters.State);
                var origin = meterings.Centers.OfType<CurrentMeteringsExViewModel>().Single(c => c.CenterNumber == -1);
                meterings.SelectedCenter = origin;
                Assert.Contains("42", origin.State);
            }
            finally
            {
                meterings.StopCollectingCommand.Execute(null);
            }
        }

        /// <summary>
        /// Collecting stopped from the tab while the meters page collects: the current data service keeps no collector
        /// of the controller's, so nothing surveys it any more.
        /// </summary>
        [Fact]
        public void CollectingStoppedOnTheMetersPageLeavesNoCollector()
        {
            var meterings = OpenCurrentDataCollecting();
            var meters = Assert.IsType<MetersViewModel>(meterings.SelectedCenter);
            Assert.True(SpinWait.SpinUntil(() => meters.State != null && meters.State.Contains("42"), 30000), meters.State);

            meterings.StopCollectingCommand.Execute(null);

            var collectors = (System.Collections.IDictionary[])typeof(CurrentDataService)
                .GetField("_dataCollectors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(SimpleIoc.Default.GetInstance<CurrentDataService>());
            Assert.All(collectors, c => Assert.Empty(c));
        }

        /// <summary>
        /// The phasor diagram of a meter (the current data page's ShowPhasorCommand): a meter added from the add dialog
        /// of an МП-04's RS-485 port comes with the phase voltages and currents as its measurements; with its
        /// telemechanics on they are the page's rows, the diagram is offered for a row of the meter and shows the
        /// meter's voltages and currents as the collector puts them in the page's data, through Diagrams's phasor calculator.
        /// </summary>
        [Fact]
        public void PhasorDiagramOfAMeterShowsItsVoltagesAndCurrents()
        {
            var meter = AddFromPort("Интерфейс RS485-2", "Устройство ИУ");
            meter.UseTelemechanics = true;
            Assert.Equal(6, meter.InputOutputs().Count());
            Services.ServicesJobsTests.PutCurrentDataSnapshot(_dir);

            var origin = CollectCurrentData();
            try
            {
                origin.SelectedMetering = origin.Meterings.First(m => m.Device == meter);
                Assert.True(origin.ShowPhasorCommand.CanExecute(null));
                origin.ShowPhasorCommand.Execute(null);
                var diagram = _shown.OfType<VectorDiagramViewModel>().Single();
                Assert.Equal(new[] { "Ua", "Ub", "Uc", "Ia", "Ib", "Ic" }, diagram.Measures.Select(m => m.Type.ToString()));

                using (var phasor = new global::Diagrams.Phasor.Calculator(diagram.Measures))
                {
                    var cache = SimpleIoc.Default.GetInstance<CurrentDataService>().GetCache(Kp, -1);
                    // the meter's measurements by name
                    var values = new Dictionary<string, double> { { "Ua", 230.5 }, { "Ub", 229 }, { "Uc", 231 }, { "Ia", 5 }, { "Ib", 2.5 }, { "Ic", 4 } };
                    foreach (var measurement in meter.InputOutputs())
                        cache.Set(measurement.GetToi(), values[measurement.Object.Definition.Name], DateTime.Now, false, true, Melnoro.IKPBasis.IEC60870.Qualities.None, Melnoro.IKPBasis.IEC60870.TransferReason.InterrogatedByStation);

                    Assert.Equal(230.5, phasor.Ua);
                    Assert.Equal(231, phasor.Uc);
                    Assert.Equal(1, phasor.IaFactor);
                    Assert.Equal(0.5, phasor.IbFactor);
                    Assert.Equal(0.8, phasor.IcFactor);
                }
            }
            finally
            {
                SimpleIoc.Default.GetInstance<CurrentMeteringsMainViewModel>().StopCollectingCommand.Execute(null);
            }
        }

        /// <summary>
        /// A КПР-01М at common address 7 (its IEC agent's ASDU property set to it): the communication test reaches it
        /// over IEC 60870-5-104 and records it as available, and the hot-standby dialog reads its status (hot standby
        /// off, main role).
        /// </summary>
        [Fact]
        public void KprAtCommonAddress7IsTestedAndItsHotStandbyStatusRead()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 7, null));
            var agent = (Melnoro.Model.KP.Objects.AgentControllerIEC)kpr.Agent;
            Assert.Equal(1, agent.AddressIEC);
            agent.AddressIECParam.SetValue(7);
            Assert.Equal(7, agent.AddressIEC);

            Config.TestConnectionCommand.Execute(null);
            Assert.True(_dialogs.SequenceEqual(new[] { Melnoro.Strings.Properties.Resources.CommunicationTest }), string.Join("\n", _dialogs));
            Assert.Equal(ConnectionAvailability.Available, kpr.TMPData.ConnectionAvailabilityFor(KitNumber.FirstDevice));

            var functions = new lib60870.ParamVariant();
            functions.SetValue((uint)ESWFunctions.HOT_STANDBY);
            _controller.State.Set((int)Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfoIECAddresses[Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR], functions);
            var activity = new lib60870.ParamVariant();
            activity.SetValue((ushort)0);
            _controller.State.Set(3961, activity);
            var common = new lib60870.ParamVariant();
            common.SetValue(0u);
            _controller.State.Set(8744, common);
            var status = new lib60870.ParamVariant();
            status.SetValue(3u);
            _controller.State.Set(8746, status);
            var serviceMode = new lib60870.ParamVariant();
            serviceMode.SetValue(false);
            _controller.State.Set(8749, serviceMode);
            SimpleIoc.Default.GetInstance<ServiceViewModel>().HotStandbySettingsCommand.Execute(null);
            var dialog = _shown.OfType<HotStandbySettingsViewModel>().Single();
            dialog.FirstControllerHotStandbyStatusQueryCommand.Execute(null);
            Assert.True(HotReserveState.Disabled == dialog.FirstControllerHotReserveState, string.Join("\n", _dialogs));
            Assert.True(dialog.FirstControllerIsMainRole);
        }

        /// <summary>
        /// The power profiles' read of a КПР-01М (Linux, its IEC agent on IEC 60870-5-104) first reads the controller's
        /// time and accounting parameters over IEC into the model: its clock and the accounting depths the controller
        /// holds. (The day's profile files themselves are moved by name, which the IEC file service does not do yet.)
        /// </summary>
        [Fact]
        public void PowerProfilesReadOfAKprReadsItsTimeAndAccountingParametersOverIec()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            _controller.State.SetClock(new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc).ToLocalTime());
            var depth = new lib60870.ParamVariant();
            depth.SetValue(45u);
            _controller.State.Set((int)Melnoro.Model.Iec870.KPR.IoaKpr.Uchet_LenProf, depth);
            var readings = new lib60870.ParamVariant();
            readings.SetValue(90u);
            _controller.State.Set((int)Melnoro.Model.Iec870.KPR.IoaKpr.Uchet_LenPokaz, readings);

            Melnoro.ViewModel.Utils.FileService.ReadPowerProfilesByRange(kpr.Agent, DateTime.Today, DateTime.Today.AddDays(1));
            // the time and the accounting reads ended without a failure
            Assert.True(_dialogs.Count >= 2 && _dialogs.Take(2).All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
            var clock = kpr.Object.Get(PropertyType.RTU_TIME, 0u);
            Assert.InRange(clock, 1709632800u, 1709632800u + 60);
            Assert.Equal(45u, kpr.Object.Get(PropertyType.RTU_Volume_Accounted, 0u));
            Assert.Equal(90u, kpr.Object.Get(PropertyType.RTU_Volume_Counted, 0u));
        }

        /// <summary>
        /// Power profiles of a day read from a КПР-01М by the current data group's "Профили мощности" button (its
        /// split button's click, the power profiles page's read by day; the group is built for the controller window's
        /// selection, its tab not being offered on Linux): the controller's time and accounting parameters are read over
        /// IEC, then the day's file /KPR/BASE/ARCHyyyyMMdd.tbl by name, and the page's two profiles show its minutes'
        /// energies at the controller's local time (the file's minutes are UTC, its time zone the model's).
        /// </summary>
        [Fact]
        public void PowerProfilesOfADayAreReadFromAKprByItsButton()
        {
            var kprItem = AddIecController(_controller.StartIec104(0, 1, "000000"));
            var kpr = kprItem.ControllerAgent.Physical;
            foreach (var ioa in new[] { Melnoro.Model.Iec870.KPR.IoaKpr.Uchet_LenProf, Melnoro.Model.Iec870.KPR.IoaKpr.Uchet_LenPokaz })
            {
                var depth = new lib60870.ParamVariant();
                depth.SetValue(45u);
                _controller.State.Set((int)ioa, depth);
            }
            // today's file: the header (the day: year from 2000, month 0-11, day), three tables of a byte a minute, the
            // day's totals, then 24 bytes a minute from 00:01: A+ of 5000 impulses (1 kWh) times the minute of the day
            var day = DateTime.Today;
            var file = new byte[4 + 3 * 1440 + 20 + 1440 * 24];
            file[1] = (byte)(day.Year - 2000); file[2] = (byte)(day.Month - 1); file[3] = (byte)day.Day;
            for (int minute = 1; minute < 1440; minute++)
                BitConverter.GetBytes(5000u * (uint)minute).CopyTo(file, 4 + 3 * 1440 + 20 + (minute - 1) * 24 + 4);
            Directory.CreateDirectory(Path.Combine(_dir, "KPR", "BASE"));
            File.WriteAllBytes(Path.Combine(_dir, "KPR", "BASE", "ARCH" + day.ToString("yyyyMMdd") + ".tbl"), file);

            OpenControllerWindow(kprItem);
            var button = Assert.IsType<Melnoro.ViewModel.Main.Ribbon.SplitButtonViewModel>(Assert.Single(new Melnoro.ViewModel.Main.Ribbon.Groups.CurrentDataGroupViewModel().Items));
            button.Command.Execute(null);

            var profiles = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles.PowerProfilesMainViewModel>().Profiles
                .Cast<Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles.PowerProfileViewModel>().ToArray();
            Assert.Equal(new[] { "Профиль 1", "Профиль 2" }, profiles.Select(p => p.Title));
            // 01:00 UTC, the file's minute 60
            var oneAm = day.AddHours(1 + kpr.SOEV.NTPTimezone);
            foreach (var profile in profiles)
                Assert.True(60.0 == profile.Powers.SingleOrDefault(p => p.Time == oneAm)?.PowerActiveDirect, string.Join("\n", _dialogs));
        }
    }
}
