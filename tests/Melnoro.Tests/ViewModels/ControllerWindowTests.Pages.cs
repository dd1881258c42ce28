using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Addressing;
using Melnoro.ViewModel.PageViewModels.Time;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's addressing tables, communication test and status poll in the same started
    /// program: a КПР-01М (Linux) on an IEC channel is reached over the stand-in's
    /// IEC 60870-5-104 server on the loopback.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// A КПР-01М (Linux) added on a new IEC channel, as the tree's "add" adds it (the right logic gives it its IEC
        /// agent), at the stand-in's IEC-104 port (a КПР takes its agent's port with the IEC 101/104 connection type,
        /// else the standard 2404); selected in the controller list.
        /// </summary>
        private Melnoro.Model.KP.Controller AddLinuxController(int port)
        {
            var kpr = AddIecController(port);
            kpr.IsChecked = true;
            Assert.Same(kpr.ControllerAgent.Physical, _locator.State.SelectedController);
            return kpr.ControllerAgent.Physical;
        }

        /// <summary>
        /// A Linux controller: the configuration of a КПР-01М just added (its IEC-104 centre made with it)
        /// is written from the window: the write is not refused for want of a centre, the centre's channel access is set
        /// (PrepareToSave) without a fault, and the files land in the controller's file system.
        /// </summary>
        [Fact]
        public void ConfigurationOfAJustAddedKprIsWrittenWithItsCentre()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            OpenControllerWindow();

            Config.WriteCommand.Execute(null);
            Assert.Equal(new[] { global::Common.Strings.Properties.Resources.SendingFilesTitle + " 127.0.0.1" }, _dialogs);
            Assert.True(File.Exists(Path.Combine(_dir, "KPR", "BASE", "CFG", "iecsets.bin")));
            Assert.IsType<Melnoro.Model.KP.Channels.ChannelPU_104>(Assert.Single(kpr.Centers));
        }

        /// <summary>
        /// A Linux controller: the network settings of a КПР-01М (LAN1 static, its DHCP name) are written
        /// from the window, then its configuration (the common settings, without the network ones); the full read brings
        /// back what the controller holds, the network settings written first among them.
        /// </summary>
        [Fact]
        public void KprNetworkSettingsWrittenBeforeTheConfigurationAreReadBack()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            var lan1 = LogicNetwork.GetInterfaces(kpr.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
            lan1.DhcpActive = false;
            lan1.RemoveAllHosts(KitNumber.FirstDevice);
            lan1.AddHost(KitNumber.FirstDevice, "192.0.2.17", "255.255.255.0");
            kpr.Config.DhcpName = "kpr-substation-7";
            OpenControllerWindow();
            Config.WriteNetworkConfigCommand.Execute(null);
            Config.WriteCommand.Execute(null);

            kpr.Config.DhcpName = "другое";
            lan1.RemoveAllHosts(KitNumber.FirstDevice);
            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            Assert.Empty(kpr.CfgLoadProblems);
            Assert.Equal("kpr-substation-7", kpr.Config.DhcpName);
            lan1 = LogicNetwork.GetInterfaces(kpr.InterfacesLan().Single(l => l.SelectInterface == KP_Interface.LAN1), KitNumber.FirstDevice);
            Assert.False(lan1.DhcpActive);
            Assert.Equal(new[] { "192.0.2.17|255.255.255.0" }, lan1.Settings.Where(ip => !Melnoro.Function.KP.FunctionNetwork.IsSkipIp(ip.Host)).Select(ip => ip.Host + "|" + ip.Netmask));
        }

        /// <summary>
        /// The configuration and the time page of a КПР-01М (Linux; offered by its Time tag): its priorities are set back to their
        /// defaults, and the synchronisation zone edited on the page is written with the configuration (uchet.xml) and
        /// read back.
        /// </summary>
        [Fact]
        public void KprTimePageEditsAreWrittenAndReadBack()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            OpenControllerWindow();
            var time = Config.Tabs.OfType<TimeConfigViewModel>().Single();
            Config.SelectedTab = time;
            var page = Assert.IsType<ControllerTimeConfigViewModel>(time.Content);
            Assert.Contains(kpr.SOEV.TimeSyncZoneBeginProperty, page.CEEProperties.Properties.Select(p => p.Property));
            // the time sources' priorities back to their defaults
            kpr.SOEV.CANPriority = 3;
            page.SetDefaultPrioritiesCommand.Execute(null);
            Assert.Equal(0, kpr.SOEV.CANPriority);
            kpr.SOEV.TimeSyncZoneBegin = DateTime.MinValue.AddHours(1);
            kpr.SOEV.TimeSyncZoneEnd = DateTime.MinValue.AddHours(23);
            Config.WriteCommand.Execute(null);

            kpr.SOEV.TimeSyncZoneBegin = DateTime.MinValue;
            kpr.SOEV.TimeSyncZoneEnd = DateTime.MinValue;
            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            Assert.True(TimeSpan.FromHours(1) == kpr.SOEV.TimeSyncZoneBegin.TimeOfDay, string.Join("\n", _dialogs));
            Assert.Equal(TimeSpan.FromHours(23), kpr.SOEV.TimeSyncZoneEnd.TimeOfDay);
        }

        /// <summary>
        /// A КПР-01М with a GSM module (its modification code names one, its capability stored as the
        /// identification stores it): the workspace gives it the module, whose settings are written with the network
        /// settings in gsm.conf and read back from it with the configuration.
        /// </summary>
        [Fact]
        public void KprGsmModuleSettingsAreWrittenToGsmConfAndReadBack()
        {
            var kpr = (ControllerKPR01M)AddLinuxController(_controller.StartIec104(0, 1, null));
            kpr.SetStoredCapabilities(true, KP_Capabilities.ModuleGSM);
            kpr.Type = "КПР-01М-5(10)-230-3R2EG-ИП220";
            var gsm = kpr.GSMModule;
            Assert.NotNull(gsm);
            gsm.Active = true;
            gsm.SIM1.APN = "internet.kp";
            OpenControllerWindow();
            Config.WriteNetworkConfigCommand.Execute(null);
            var conf = Path.Combine(_dir, "KPR", "BASE", "CFG", "gsm.conf");
            Assert.True(File.Exists(conf), string.Join("\n", _dialogs));
            Assert.Contains("internet.kp", File.ReadAllText(conf));

            File.WriteAllText(conf, File.ReadAllText(conf).Replace("internet.kp", "m2m.kp"));
            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            Assert.True("m2m.kp" == kpr.GSMModule.SIM1.APN, string.Join("\n", _dialogs));
            Assert.True(kpr.GSMModule.Active);
        }

        /// <summary>
        /// A КПР-01М whose settings (iecsets.bin) name a second centre, of IEC 60870-5-101 on the first
        /// RS-485 port: the configuration read makes that centre (TaskChannels.CreateChannelMain by its protocol) beside
        /// the IEC 104 one.
        /// </summary>
        [Fact]
        public void KprCentreOfIec101IsReadFromTheControllersSettings()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            OpenControllerWindow();
            Config.WriteCommand.Execute(null);
            var held = File.ReadAllBytes(Path.Combine(_dir, "KPR", "BASE", "CFG", "iecsets.bin"));
            // records as the file holds them (IOA shifted, type, value), the type of the first centre's protocol record
            var protocol1 = (ushort)IoaCommonLinux.ToShifted((int)IoaKpr.Channel1_TypeProtocol);
            var at = Enumerable.Range(0, (held.Length - 18) / 8).Select(i => 16 + i * 8).First(i => BitConverter.ToUInt16(held, i) == protocol1);
            Func<IoaKpr, int, IEnumerable<byte>> record = (ioa, value) => BitConverter.GetBytes((ushort)IoaCommonLinux.ToShifted((int)ioa))
                .Concat(held.Skip(at + 2).Take(2)).Concat(BitConverter.GetBytes(value));
            _controller.State.PutFile(Controller.ControllerState.SettingsFile, held.Take(16).Concat(record(IoaKpr.Channel2_Active, 1))
                .Concat(record(IoaKpr.Channel2_TypeProtocol, (int)IEC_ChannelProtocol.IEC101)).Concat(record(IoaKpr.Channel2_InterfaceRS, 0)).Concat(new byte[2]).ToArray());

            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            Assert.True(2 == kpr.Centers.Count(), string.Join("\n", _dialogs.Concat(kpr.CfgLoadProblems)));
            Assert.IsType<Melnoro.Model.KP.Channels.ChannelPU_101>(kpr.Centers.Single(c => c.NumberSection == 1));
        }

        /// <summary>
        /// Adding a module: a port of the МП-04 picked in the component tree and the type its add dialog offers
        /// added there as AddSelectedModule adds it (the dialog's OK runs the add through RunSlowOperation's
        /// DispatcherHelper.UIDispatcher.Invoke(Action), which Mono's WindowsBase lacks: the dialog is closed and the
        /// add made here); the device added. On another controller than the МП-04 (its window opened): that controller's port.
        /// </summary>
        private Melnoro.Model.KP.Device AddFromPort(string port, string type, Melnoro.Model.KP.Controller controller = null)
        {
            OpenControllerWindow();
            var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
            root.IsChecked = false;
            var node = root.Childs.Single(c => c.Name == port);
            node.IsChecked = true;
            node.AddCommand.Execute(null);
            var offered = _shown.OfType<Melnoro.ViewModel.DialogViewModels.AddObjectViewModel>().Last().AllTypes.Single(t => t.TemplateObject.Name == type);
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var added = workspace.ModelByObject(workspace.AddObjectAsTemplate((controller ?? Kp).Object, offered.TemplateGroupObject, offered.TemplateObject, node.BaseObject));
            node.IsChecked = false;
            root.IsChecked = true;
            return (added as AgentDevice)?.Device ?? (Melnoro.Model.KP.Device)added;
        }

        /// <summary> A TS module on the МП-04's CAN1 from the module add: the inputs it comes with. </summary>
        private IEnumerable<InputOutput> AddTsModule()
        {
            return ((Melnoro.Model.KP.Task.TM.Modules.ModuleTS)AddFromPort("Интерфейс CAN1", "Модуль ТС")).InputsTS();
        }

        /// <summary>
        /// The МП-04 picked, its setpoints-by-centres page's state tab lists the controller's TI meter input after the
        /// states; that row, not a state, shows no main or extended address.
        /// </summary>
        [Fact]
        public void Mp04CentresStateTabShowsItsMeterInputRowWithoutAddresses()
        {
            OpenControllerWindow();
            var states = ShowTab<InOutPutCentersViewModel>().Tabs.OfType<Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuStatesViewModel>().Single();
            var meterRow = states.Input.Single(row => row.Input is Input_MeterTI);
            Assert.Null(meterRow.AddressMain);
            Assert.Null(meterRow.AddressExtended);
        }

        /// <summary>
        /// A user addressing table of the controller, with a row for an input of its TS module, is
        /// exported by the "Data broadcast" page's addressing tab to a .taddr file and imported back from it: the import
        /// clears the tables and the file's table comes back with its identifier, name and row (address, data type).
        /// (ConfigViewModel offers that page for Linux MP controllers, which the shipped dictionary does not place on
        /// a channel yet; the page is made here as ConfigViewModel makes it, on the window's components.)
        /// </summary>
        [Fact]
        public void AddressingTableIsExportedToATaddrFileAndImportedBack()
        {
            var input = AddTsModule().First();
            var table = Kp.Addressing.AddTable();
            Assert.Equal(100, table.Identifier);
            table.Name = "Диспетчерский пункт";
            var row = table.AddInputOutput(input.GetToi());
            row.AddressObjInf = 4242;
            row.DataType = 30;

            OpenControllerWindow();
            var broadcast = new DataBroadcastMainViewModel(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>());
            var page = broadcast.Tabs.OfType<AddressingTablesConfigViewModel>().Single();
            Assert.Contains(page.DataTypeIEC60870, t => t.Key == 30);

            var file = Path.Combine(_dir, "table_addr.taddr");
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                ((Microsoft.Win32.FileDialog)dialog).FileName = file;
                return true;
            }));
            try
            {
                page.SaveAddressingToCommand.Execute(null);
                Assert.True(File.Exists(file), string.Join("\n", _dialogs));
                table.Name = "другое имя";
                row.AddressObjInf = 1;

                page.LoadAddressingFromCommand.Execute(null);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
            }
            Assert.Empty(_dialogs);
            var back = Assert.Single(Kp.Addressing.Tables);
            Assert.NotSame(table, back);
            Assert.Equal(100, back.Identifier);
            Assert.Equal("Диспетчерский пункт", back.Name);
            var backRow = Assert.Single(back.Inputs);
            Assert.Equal(input.GetToi(), backRow.UniqueTOI);
            Assert.Equal(4242u, backRow.AddressObjInf);
            Assert.Equal(30, backRow.DataType);

            // the controller's addressing made again over its objects, as a reopened address space makes it: its
            // default tables are found, none is added
            var tables = Kp.Object.ChildrenOfType(ObjectConsts.MelnoroAddressingTable).Count();
            Assert.Equal(4, tables);
            Assert.Equal(3, Kp.Addressing.DefaultTables.Count);
            var again = new Melnoro.Model.KP.Controllers.Addressing.AddressingTablesConfig(Kp);
            Assert.Equal(Kp.Addressing.DefaultTables.Select(t => t.Identifier), again.DefaultTables.Select(t => t.Identifier));
            Assert.Equal(100, Assert.Single(again.Tables).Identifier);
            Assert.Equal(tables, Kp.Object.ChildrenOfType(ObjectConsts.MelnoroAddressingTable).Count());
        }

        /// <summary>
        /// A .taddr file whose content is not XML is refused by the import with its message, and the
        /// controller's addressing tables stay as they were (the file is parsed before the tables are cleared).
        /// </summary>
        [Fact]
        public void AddressingImportOfAFileThatDoesNotParseKeepsTheTables()
        {
            var input = AddTsModule().First();
            var table = Kp.Addressing.AddTable();
            table.Name = "Диспетчерский пункт";
            table.AddInputOutput(input.GetToi()).AddressObjInf = 4242;

            OpenControllerWindow();
            var broadcast = new DataBroadcastMainViewModel(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>());
            var page = broadcast.Tabs.OfType<AddressingTablesConfigViewModel>().Single();
            var file = Path.Combine(_dir, "broken.taddr");
            File.WriteAllText(file, "not an addressing file");
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                ((Microsoft.Win32.FileDialog)dialog).FileName = file;
                return true;
            }));
            try
            {
                page.LoadAddressingFromCommand.Execute(null);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
            }
            Assert.Contains(_dialogs, d => d.Contains("Файл адресации не был загружен"));
            Assert.Same(table, Assert.Single(Kp.Addressing.Tables));
            Assert.Equal(4242u, Assert.Single(table.Inputs).AddressObjInf);
        }

        /// <summary>
        /// The controller's table list (ControllerAddressingTablesConfigViewModel, the page's content for a
        /// controller) adds a table (the first free user identifier, a row for each measurement), duplicates it (the
        /// next number in its name and identifier, its rows copied) and removes the selected one.
        /// </summary>
        [Fact]
        public void AddressingTablesAreAddedDuplicatedAndRemoved()
        {
            // the controller's own TI meter address (Input_MeterTI) is addressed too, before the module's inputs
            var inputs = Kp.InputOutputs<Input_MeterTI>().Concat(OwnInputsAnd(AddTsModule())).ToArray();
            var list = new ControllerAddressingTablesConfigViewModel(Kp);
            Assert.True(list.AddNewTableCommand.CanExecute(null));
            list.AddNewTableCommand.Execute(null);
            var added = Assert.Single(list.Tables);
            Assert.Same(added, list.SelectedTable);
            Assert.Equal(100, added.Identifier);
            Assert.Equal(inputs.Select(i => i.GetToi()), added.Inputs.Select(r => r.UniqueTOI));
            added.Name = "Пункт 1";

            list.DuplicateTableCommand.Execute(null);
            Assert.Equal(new[] { 100, 101 }, list.Tables.Select(t => t.Identifier));
            Assert.Equal("Пункт 2", list.SelectedTable.Name);
            Assert.Equal(inputs.Select(i => i.GetToi()), list.SelectedTable.Inputs.Select(r => r.UniqueTOI));

            list.RemoveSelectedTableCommand.Execute(null);
            Assert.Same(added, Assert.Single(list.Tables));
            Assert.Same(added, Assert.Single(Kp.Addressing.Tables));
            Assert.Equal(4, Kp.Object.ChildrenOfType(ObjectConsts.MelnoroAddressingTable).Count());
        }

        /// <summary>
        /// The МП-04 of the direct channel switched to TCP (the protocol an agent has by default):
        /// CheckConnectionFor tries the controller's sockets (its Telnet port first: the stand-in's listener on the
        /// loopback) and finds an Ethernet connection through the Telnet port, so the controller runs QNX; it is
        /// recorded as available. (A failed check reports through Dialogs.Service.ShowError, whose
        /// Dispatcher.Invoke(Action) Mono's WindowsBase lacks: not run here.)
        /// </summary>
        [Fact]
        public void CommunicationTestOfAnMp04OverTcpTriesItsSockets()
        {
            Kp.Agent.TypeProtocol = KP_Connect.TcpConnect;
            Config.TestConnectionCommand.Execute(null);

            Assert.Equal(Melnoro.Strings.Properties.Resources.CommunicationTest, _dialogs.First());
            Assert.Contains(_dialogs, d => d.Contains(Melnoro.Strings.Properties.Resources.PingSuccess + ": Ethernet: "));
            Assert.Equal(KP_EthernetConnectionType.Ethernet, Kp.Agent.ConnectionType);
            Assert.Equal(KP_Software.MPC_QNX, Kp.SoftwareType);
            Assert.Equal(ConnectionAvailability.Available, Kp.TMPData.ConnectionAvailabilityFor(KitNumber.FirstDevice));
            Assert.Empty(_controller.TelnetReceived);
        }

        /// <summary>
        /// The МП-04 of the direct channel as stored, over Ethernet with the Telnet connection type (CheckConnectionFor takes
        /// the controller check, CheckControllerConnectionService): a test command runs in the controller's shell over
        /// Telnet and a file goes over FTP; the controller is recorded as available. With the stand-in stopped the
        /// progress dialog shows the failure, the controller is recorded as not available and its connection is lost.
        /// </summary>
        [Fact]
        public void CommunicationTestOfAnMp04RunsATelnetCommandAndShowsTheResult()
        {
            Config.TestConnectionCommand.Execute(null);

            Assert.True(_dialogs.SequenceEqual(new[] { Melnoro.Strings.Properties.Resources.CommunicationTest }), string.Join("\n", _dialogs));
            Assert.Contains(_controller.TelnetReceived, line => line.Contains("CheckConnection"));
            Assert.Equal(ConnectionAvailability.Available, Kp.TMPData.ConnectionAvailabilityFor(KitNumber.FirstDevice));

            _controller.Stop();
            _dialogs.Clear();
            Config.TestConnectionCommand.Execute(null);
            var shown = Assert.Single(_dialogs);
            Assert.StartsWith(Melnoro.Strings.Properties.Resources.CommunicationTest + ": " + "Нет связи: Ethernet(Telnet):", shown);
            Assert.Equal(ConnectionAvailability.Unavailable, Kp.TMPData.ConnectionAvailabilityFor(KitNumber.FirstDevice));
            Assert.Equal(KP_EthernetConnectionType.None, Kp.Agent.ConnectionType);
        }

        /// <summary>
        /// A Linux controller: the communication test connects over IEC 60870-5-104 (CheckControllerConnectionService)
        /// and records the controller as available; with its IEC server stopped the test fails, the progress dialog
        /// shows why and the controller is recorded as not available.
        /// </summary>
        [Fact]
        public void CommunicationTestOfALinuxControllerConnectsOverIec104()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            Config.TestConnectionCommand.Execute(null);

            Assert.True(_dialogs.SequenceEqual(new[] { Melnoro.Strings.Properties.Resources.CommunicationTest }), string.Join("\n", _dialogs));
            Assert.Equal(ConnectionAvailability.Available, kpr.TMPData.ConnectionAvailabilityFor(KitNumber.FirstDevice));

            _controller.Stop();
            _dialogs.Clear();
            Config.TestConnectionCommand.Execute(null);
            var shown = Assert.Single(_dialogs);
            Assert.StartsWith(Melnoro.Strings.Properties.Resources.CommunicationTest + ": " + "Нет связи: IEC104:", shown);
            Assert.Equal(ConnectionAvailability.Unavailable, kpr.TMPData.ConnectionAvailabilityFor(KitNumber.FirstDevice));
        }

        /// <summary>
        /// The status poll is offered for Linux controllers only (not for the QNX МП-04); for the КПР it connects
        /// over IEC 60870-5-104 with a general interrogation and ends successfully; with the stand-in's IEC server
        /// stopped the progress dialog says the controller could not be reached.
        /// </summary>
        [Fact]
        public void StatusPollOfALinuxControllerInterrogatesItOverIec104()
        {
            Assert.False(Config.StatusPollCommand.CanExecute(null));
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            Assert.True(Config.StatusPollCommand.CanExecute(null));

            Config.StatusPollCommand.Execute(null);
            Assert.True(_dialogs.SequenceEqual(new[] { Melnoro.Strings.Properties.Resources.StatusPoll }), string.Join("\n", _dialogs));

            _controller.Stop();
            _dialogs.Clear();
            Config.StatusPollCommand.Execute(null);
            var shown = Assert.Single(_dialogs);
            Assert.StartsWith(Melnoro.Strings.Properties.Resources.StatusPoll + ": Не удалось подключиться к " + kpr.Agent.GetConnectionString(false), shown);
        }
    }
}
