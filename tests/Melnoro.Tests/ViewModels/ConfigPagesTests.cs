using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Dialogs;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Task;
using Melnoro.ViewModel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Addressing;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.TM;
using Melnoro.IKPBasis.ObjId;
using Xunit;
using PropId = Melnoro.IKPBasis.ObjId.PropId;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's configuration pages and their commands in the
    /// started program of ControllerWindowTests: the МП-04 of the direct channel, its window opened, its component
    /// tree (ComponentsConfigViewModel) as the window's left pane shows it.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// A meter on the МП-04's second RS-485 port, made from an IU template of the template library's IU group (as
        /// the module add makes it); the controller window opened.
        /// </summary>
        private IObjectBase AddMeterFromTemplate()
        {
            var space = SimpleIoc.Default.GetInstance<IAddressSpace>();
            var template = space.AddObject(space.AddObject(space.MelnoroTemplates(), 200172), ObjectConsts.DeviceIU);
            template.Set(PropertyType.TemplateCsv, "SET4TM03");
            var port = Kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().ElementAt(1);
            SimpleIoc.Default.GetInstance<Workspace>().AddObjectAsTemplate(Kp.Object, template, template, port);
            OpenControllerWindow();
            return template;
        }

        /// <summary> The component tree's nodes on a port of the controller, the controller's own node unchecked. </summary>
        private IList<ComponentConfigViewModel> PortNodes(string port)
        {
            var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
            root.IsChecked = false;
            return root.Childs.Single(c => c.Name == port).Childs;
        }

        /// <summary>
        /// A meter picked in the component tree is duplicated (a second meter of the same template on its
        /// port) and re-given its IU template (a value changed in the template since comes to the picked meter only);
        /// removal is offered for a meter, not for the controller.
        /// </summary>
        [Fact]
        public void ModulesAreDuplicatedAndReloadedFromTheirTemplate()
        {
            var template = AddMeterFromTemplate();
            var meter = PortNodes("Интерфейс RS485-2").Single();
            meter.IsChecked = true;
            Assert.True(meter.DuplicateCommand.CanExecute(null));
            meter.DuplicateCommand.Execute(null);
            var meters = Kp.Agents<AgentMeter>().Select(a => (Meter)a.Device).ToArray();
            Assert.Equal(2, meters.Length);
            Assert.All(meters, m => Assert.Equal("SET4TM03", m.TemplateCsv));

            template.Set(PropId.KU_IED, 40.0);
            var nodes = PortNodes("Интерфейс RS485-2");
            var first = nodes.Single(n => n.BaseObject == meters[0].Agent);
            first.IsChecked = true;
            Assert.True(first.ReloadTemplateIU.CanExecute(null));
            first.ReloadTemplateIU.Execute(null);
            Assert.Equal(40.0, meters[0].KoefficientU);
            Assert.Equal(1.0, meters[1].KoefficientU);

            // the removal is offered for the meters, not for the controller; it runs up to the tree's
            // ComponentConfigViewModel.DeleteChild, whose DispatcherHelper.UIDispatcher.Invoke(Action) Mono lacks
            Assert.True(first.RemoveCommand.CanExecute(null));
            first.IsChecked = false;
            SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single().IsChecked = true;
            Assert.False(first.RemoveCommand.CanExecute(null));
            Assert.Empty(_dialogs);
        }

        /// <summary>
        /// Adding a module: a port picked in the component tree, the add dialog offers what the port holds (the
        /// TM modules on CAN, a meter on RS-232 and RS-485) and the one picked is added with its agent on that port.
        /// (The dialog's OK runs the add through CommandViewModel.RunSlowOperation's DispatcherHelper.UIDispatcher.Invoke(Action),
        /// which Mono's WindowsBase lacks: the dialog is closed and the add made as AddSelectedModule makes it.)
        /// </summary>
        [Fact]
        public void ModuleAddOffersThePortsModulesAndAddsThePickedOneThere()
        {
            OpenControllerWindow();
            foreach (var port in new[] { "Интерфейс CAN1", "Интерфейс CAN2", "Интерфейс RS232-1", "Интерфейс RS232-2", "Интерфейс RS485-1", "Интерфейс RS485-2" })
            {
                var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
                root.IsChecked = false;
                var node = root.Childs.Single(c => c.Name == port);
                node.IsChecked = true;
                node.AddCommand.Execute(null);
                var add = _shown.OfType<AddObjectViewModel>().Last();
                Assert.Equal(port.Contains("CAN") ? new[] { "Модуль ТИТ", "Модуль ТС", "Модуль ТУ" } : new[] { "Устройство ИУ" },
                    add.AllTypes.Select(t => t.TemplateObject.Name));

                SimpleIoc.Default.GetInstance<Workspace>().AddObjectAsTemplate(Kp.Object, add.SelectedObject, add.SelectedSubType, node.BaseObject);
                var agent = Kp.Agents<AgentDevice>().Single(a => a.Interface == node.BaseObject);
                Assert.Equal(add.SelectedSubType.Definition, agent.Device.Object.Definition);
                node.IsChecked = false;
            }
            Assert.Empty(_dialogs);
        }

        /// <summary>
        /// A meter's commands in the component tree. Without accounting only the time sync is offered; with
        /// accounting the profile and event log resets too. The event log reset and the time sync run the
        /// controller's spvis for the meter's accounting id in its shell (Telnet, through CommandLineService's
        /// commands dialog). (The profile reset, ElectricityMetersCommands.ResetProfileQuery, ends with WPF's
        /// System.Windows.MessageBox.Show(string, string), which Mono lacks, so the method does not run here; its
        /// Linux branch, IECConnectionService.WriteParameters, with it.)
        /// </summary>
        [Fact]
        public void MeterCommandsResetItsEventLogAndSyncItsTimeOnTheController()
        {
            AddMeterFromTemplate();
            var meter = (Meter)Kp.Agents<AgentMeter>().Single().Device;
            var node = PortNodes("Интерфейс RS485-2").Single();
            node.IsChecked = true;
            Assert.Equal(new[] { Melnoro.Strings.Properties.Resources.TimeSyncCommand }, node.ModuleCommands.Select(c => c.Title));

            meter.UseAccounting = true;
            ((AgentMeter)meter.Agent).ID_CEE = 7;
            var commands = node.ModuleCommands.ToDictionary(c => c.Title);
            Assert.Equal(3, commands.Count);
            Assert.Contains(Melnoro.Strings.Properties.Resources.ResetProfileQuery, commands.Keys);
            commands[Melnoro.Strings.Properties.Resources.ResetEventLogQuery].Command.Execute(null);
            commands[Melnoro.Strings.Properties.Resources.TimeSyncCommand].Command.Execute(null);
            Assert.Equal(new[] { "(cd /TM;/TM/spvis -i7 -j1)", "(cd /TM;/TM/spvis -s7)" }, _controller.TelnetReceived.Where(l => l.Contains("spvis")));
        }

        /// <summary> The controller window's tab of the given type, picked (shown) as the window's tab strip picks it. </summary>
        private T ShowTab<T>() where T : PageViewModel
        {
            var tab = Config.Tabs.OfType<T>().Single();
            Config.SelectedTab = tab;
            return tab;
        }

        /// <summary>
        /// The МП-04's debug and time tabs: each shows its page for the controller, the debug page over its log settings
        /// (common, telemechanics, accounting), the time page over its QNX time settings (events, clock, NTP).
        /// </summary>
        [Fact]
        public void DebugAndTimePagesOfTheMp04AreShown()
        {
            OpenControllerWindow();
            var debug = Assert.IsType<Melnoro.ViewModel.PageViewModels.Debug.ControllerDebugConfigViewModel>(ShowTab<Melnoro.ViewModel.PageViewModels.Debug.DebugConfigViewModel>().Content);
            Assert.Equal(new[] { 13, 6, 6 }, new[] { debug.CommonProperties, debug.TelemechanicsProperties, debug.AccountingProperties }.Select(l => l.Properties.Count()));
            Assert.Same(Kp.Log.Properties.Path, debug.CommonProperties.Properties.First().Property);

            var time = Assert.IsType<Melnoro.ViewModel.PageViewModels.Time.ControllerTimeConfigViewModel>(ShowTab<Melnoro.ViewModel.PageViewModels.Time.TimeConfigViewModel>().Content);
            Assert.Equal(new[] { 2, 3, 2, 5 }, new[] { time.CommonProperties, time.CEEProperties, time.RTCProperties, time.NTPProperties }.Select(l => l.Properties.Count()));
            Assert.Same(Kp.SOEV.NTPTimezoneProp, time.NTPProperties.Properties.Last().Property);
        }

        /// <summary>
        /// The МП-04's debug tab shown again (the time tab picked between) makes its page anew: the page it gives up
        /// leaves the controller's log settings, so only the page shown listens to them.
        /// </summary>
        [Fact]
        public void DebugPageShownAgainLeavesTheLogToTheNewPage()
        {
            OpenControllerWindow();
            var first = ShowTab<Melnoro.ViewModel.PageViewModels.Debug.DebugConfigViewModel>().Content;
            ShowTab<Melnoro.ViewModel.PageViewModels.Time.TimeConfigViewModel>();
            var second = ShowTab<Melnoro.ViewModel.PageViewModels.Debug.DebugConfigViewModel>().Content;
            Assert.NotSame(first, second);
            var handlers = (EventHandler)typeof(Melnoro.Model.KP.Controllers.LogConfig).GetField("PropertiesChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Kp.Log);
            Assert.Same(second, Assert.Single(handlers.GetInvocationList().Select(h => h.Target).OfType<Melnoro.ViewModel.PageViewModels.Debug.ControllerDebugConfigViewModel>()));
        }

        /// <summary>
        /// The archive tab's storage calculation runs the metrics script in the controller's shell (its
        /// description, then the disk use of its folders) and takes the answer into the model: the disk's size and
        /// free space, the data (/InDev/tmp, /TM/base) and application (the rest of /TM, /InDev, /home, /Rescue)
        /// volumes in KB, the system's the rest of what is used; the stores are recalculated on the disk's size and
        /// the page stamps the time of the answer.
        /// </summary>
        [Fact]
        public void StorageCapacityIsCalculatedFromTheControllersDiskUse()
        {
            File.WriteAllText(Path.Combine(_dir, "melnoro.ini"), "[Main]\nName=КП Южная\nDisk=524288/1048576\n");
            foreach (var file in new[] { "TM/base/queue.dat:102400", "TM/accsrv:51200", "InDev/tmp/data:20480", "InDev/sav/old:10240" })
            {
                var path = Path.Combine(_dir, file.Split(':')[0]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, new byte[int.Parse(file.Split(':')[1])]);
            }
            OpenControllerWindow();
            var page = (Melnoro.ViewModel.PageViewModels.Storage.ControllerStorageConfigViewModel)ShowTab<Melnoro.ViewModel.PageViewModels.Storage.StorageConfigViewModel>().Content;

            page.CalculateCommand.Execute(null);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => page.Timestamp != null, 30000), "no answer");
            Assert.Equal(1048576, Kp.Storage.MemoryTotal);
            Assert.Equal(524288, Kp.Storage.MemoryFree);
            Assert.Equal(120, Kp.Storage.SizeData);
            Assert.Equal(60, Kp.Storage.SizeApplicationPO);
            Assert.Equal(524288 - 180, Kp.Storage.SizeSystemPO);
            // the stores recalculated on the disk's size: 40% of it for the archive, 6.4 records a KB, by 10000; the
            // queues' 3% shared by their weights, by 50, at most 2000 each
            Assert.Equal(2680000, Kp.Storage.MaxArchiveRecordCount);
            Assert.Equal(2000, Kp.Storage.BaseSizeQE0);
        }

        /// <summary>
        /// The "Data broadcast" page's addressing tab (as ConfigViewModel makes it, on the window's
        /// components) for the МП-04 with a TS module and a user table: it lists a row for each input; activated for
        /// the table, the inputs enter it numbered from the table's first default address; "default value" numbers a
        /// changed address again; deactivated, they leave it.
        /// </summary>
        [Fact]
        public void AddressingTabActivatesNumbersAndDeactivatesATablesRows()
        {
            var inputs = AddTsModule().ToArray();
            var table = Kp.Addressing.AddTable();
            OpenControllerWindow();
            var page = new DataBroadcastMainViewModel(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>()).Tabs.OfType<AddressingTablesConfigViewModel>().Single();
            page.Show();
            // the page lists the controller's own inputs and outputs and its TI meter address too; the IEC table takes the module's
            Assert.Equal(OwnInputsAnd(inputs).Count() + 1, page.MeasurementAddressing.Count);

            page.ActivateForTableCommand.Execute(new SelectedSourceForTable(null, 100));
            Assert.Equal(inputs.Select(i => i.GetToi()), table.Inputs.Select(r => r.UniqueTOI));
            var numbered = Enumerable.Range(4096, inputs.Length).Select(a => (uint)a);
            Assert.Equal(numbered, table.Inputs.Select(r => r.AddressObjInf));
            table.Inputs.First().AddressObjInf = 1;
            page.SetDefaultValueForTableCommand.Execute(new SelectedSourceForTable(null, 100));
            Assert.Equal(numbered, table.Inputs.Select(r => r.AddressObjInf));

            page.DeactivateForTableCommand.Execute(new SelectedSourceForTable(null, 100));
            Assert.Empty(table.Inputs);
        }

        /// <summary>
        /// An input activated on the addressing tab for a default table that addresses it natively
        /// enters that table once: the table's objects hold one entry for it, as its list does.
        /// </summary>
        [Fact]
        public void AddressingTabActivatesAnInputInADefaultTableOnce()
        {
            var input = AddTsModule().First();
            OpenControllerWindow();
            var page = new DataBroadcastMainViewModel(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>()).Tabs.OfType<AddressingTablesConfigViewModel>().Single();
            page.Show();
            var row = page.MeasurementAddressing.First(r => Equals(r.CurrentTOI, input.GetToiBy(r.TypeTOI)));
            var table = Kp.Addressing.DefaultTables.First(t => input.SupportTableAddressing(row.TypeTOI, ((KP_AddresingTable)t.Identifier).ToDefaultAddressing()));
            row.ActivityAddressing[table.Identifier] = false;
            row.ActivityAddressing[table.Identifier] = true;

            Assert.Single(table.Inputs, e => Equals(e.UniqueTOI, row.CurrentTOI));
            Assert.Equal(table.Inputs.Count, table.Object.ChildrenOfType(ObjectConsts.MelnoroMeasurementAddressing).Count());
        }

        /// <summary>
        /// The window's IEC 60870 tab: the controller's inputs are listed; one put into group 1 gets that
        /// group's bit in its mask (beside the general interrogation's) and the tab, made again, shows it in the
        /// group; taken out of it, its mask is the general interrogation's alone.
        /// </summary>
        [Fact]
        public void Iec104TabPutsInputsIntoInterrogationGroups()
        {
            var inputs = OwnInputsAnd(AddTsModule()).ToArray();
            OpenControllerWindow();
            var tab = Config.Tabs.OfType<Melnoro.ViewModel.PageViewModels.Addressing.Protocols.IEC60870ProtocolConfigViewModel>().Single();
            Assert.Equal(inputs, tab.Measurements);
            tab.SelectedGroup = GroupsSurvey.GROUP1;
            tab.SelectedMeasurements.Add(inputs[1]);
            tab.AddMeasurementToSelectedGroupCommand.Execute(null);
            Assert.Equal(3u, inputs[1].MaskGroups);
            Assert.Equal(1u, inputs[0].MaskGroups);

            var again = new Melnoro.ViewModel.PageViewModels.Addressing.Protocols.IEC60870ProtocolConfigViewModel(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>()) { SelectedGroup = GroupsSurvey.GROUP1 };
            Assert.Same(inputs[1], Assert.Single(again.Group1Measurements));
            again.SelectedGroupMeasurements.Add(inputs[1]);
            again.RemoveMeasurementFromSelectedGroupCommand.Execute(null);
            Assert.Equal(1u, inputs[1].MaskGroups);
            Assert.Empty(again.Group1Measurements);
        }

        /// <summary>
        /// The "Data broadcast" page's relay tab, offered (with the user's switch for it on) for a КПР-01М
        /// that reports addressing tables: a relay object added enters every table; exported to a .taddr file by the
        /// addressing tab with its address in the user table, removed, and imported from the file's user table, it is
        /// back at that address in the IEC table the controller's channel uses (AddressingTableXml asked for tables of
        /// a protocol no table has, IEC870_104, a second spelling of IEC60870: pointed at IEC60870). (The import from another
        /// controller of the address space takes the same AddressingTableXml.LoadRetransmissionObjects.)
        /// </summary>
        [Fact]
        public void RelayObjectsAreAddedRemovedAndImportedFromATaddrFile()
        {
            const string features = @"SOFTWARE\VALNEVIA\Melnoro\Features";
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(features)) key.SetValue("AddressingTableRetransmissionEnabled", 1);
            var file = Path.Combine(_dir, "relay.taddr");
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog => { ((Microsoft.Win32.FileDialog)dialog).FileName = file; return true; }));
            try
            {
                var kpr = AddLinuxController(2404);
                kpr.SetStoredCapabilities(true, KP_Capabilities.ADDRESSING_TABLE);
                var table = kpr.Addressing.AddTable();
                OpenControllerWindow();
                var broadcast = new DataBroadcastMainViewModel(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>());
                var relay = broadcast.Tabs.OfType<DataRelayConfigViewModel>().Single();
                relay.AddRelayAddressingCommand.Execute(null);
                var oid = Assert.Single(relay.RelayAddressingObjects).Retransmission.UniqueOID;
                Assert.All(kpr.Addressing.Tables.Concat(kpr.Addressing.DefaultTables), t => Assert.Equal(oid, Assert.Single(t.RetransmissionInputs).UniqueOID));
                // its address in the user table, as typed in the grid
                table.RetransmissionInputs.Single().AddressObjInf = 5000;

                broadcast.Tabs.OfType<AddressingTablesConfigViewModel>().Single().SaveAddressingToCommand.Execute(null);
                relay.SelectedRelayAddressingObject = relay.RelayAddressingObjects.Single();
                relay.RemoveRelayAddressingCommand.Execute(null);
                Assert.Empty(relay.RelayAddressingObjects);
                Assert.Empty(table.RetransmissionInputs);

                relay.LoadAddressingFromFileCommand.Execute(null);
                // the file's table picked in the dialog (its first); the relay object comes back at its address, in the
                // IEC table the controller's channel uses
                Assert.IsType<SelectObjectViewModel>(Assert.Single(_shown));
                Assert.Single(relay.RelayAddressingObjects);
                var used = kpr.AddressingTablesByProtocol(KP_AddresingProtocol.IEC60870, true).Single();
                Assert.Equal(5000u, Assert.Single(used.RetransmissionInputs).AddressObjInf);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(features)) key.DeleteValue("AddressingTableRetransmissionEnabled", false);
            }
        }

        /// <summary>
        /// Telecontrol from the I/O page's TU grid. A TU module on the МП-04; the page, sent to the module's
        /// output (its NavigateTo, as a search result is shown), shows the TU grid with the output; its on/off
        /// command, confirmed, prepares the controller, asks on or off (on) and runs the controller's melnoro
        /// utility with the output's object id; the controller's answer is reported done. Picked by hand with the
        /// controller selected, the page opens on the controller's telemechanics settings: the МП-04's TI meter
        /// address row, on the information object address of its Input_MeterTI.
        /// </summary>
        [Fact]
        public void TuGridTurnsAModuleOutputOnOnTheController()
        {
            var outputObject = ((Melnoro.Model.KP.Task.TM.Modules.ModuleTU)AddFromPort("Интерфейс CAN1", "Модуль ТУ")).OutputTUByNumber(1).Object;
            OpenControllerWindow();
            var page = ShowTab<InOutPutViewModel>();
            var settings = (Melnoro.ViewModel.PageViewModels.Telemechanics.ControllerTelemechanicsConfigViewModel)Assert.IsType<Melnoro.ViewModel.PageViewModels.Telemechanics.TelemechanicsConfigViewModel>(page.Tabs.First()).Content;
            var mp04 = Assert.IsType<Melnoro.ViewModel.PageViewModels.Telemechanics.MP04TelemechanicsConfigViewModel>(settings.Content);
            var row = Assert.Single(((PropertyListViewModel)mp04.Content).Properties);
            Assert.Equal(Melnoro.Strings.Properties.Resources.TISecMeterAddress, row.Name);
            Assert.Same(Kp.InputOutputs<Input_MeterTI>().Single().AddressObjectInfo(), row.Property);
            page.NavigateTo(outputObject);
            var grid = Assert.IsType<Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModOutputsTuViewModel>(page.SelectedTab);
            var output = grid.Input.Single(i => i.Toi.Equals(((InputOutput)SimpleIoc.Default.GetInstance<Workspace>().ModelByObject(outputObject)).GetToi()));
            Assert.False(grid.TurnOnOffCommandIsHidden);

            output.TurnOnOffCommand.Execute(null);
            var pin = ((InputOutput)SimpleIoc.Default.GetInstance<Workspace>().ModelByObject(outputObject)).GetToiCommand();
            var id = new TOI(pin.Module, pin.Devnum, ETypePin.OutputTU, pin.Pinnum).ToStringNumericTObjId();
            Assert.True(System.Threading.SpinWait.SpinUntil(() => _controller.State.TuCommands.ContainsKey(id), 30000), string.Join("\n", _dialogs));
            Assert.Equal(1, _controller.State.TuCommands[id]);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => _dialogs.Count == 4, 30000), string.Join("\n", _dialogs));
            Assert.Equal("SimpleDialogViewModel:  " + Melnoro.Strings.Properties.Resources.CommandCompleted, _dialogs[3]);
        }

        /// <summary>
        /// A meter picked in the component tree: the window offers its telemechanics tab, whose settings page is the
        /// meter's, and its debug tab, which shows its log switches (telemechanics log, accounting log level, exchange
        /// log); the exchange log of a meter in the accounting task switched on there is written to the controller
        /// (cnt.cfg) and read back, so is the telemechanics log of a meter in the IU task (its devs.1.csv row's DevOptions
        /// "debug"; the МП-04 on its software line V14, which writes udiu.uf, unpacked on the controller into /TM/*.1.csv
        /// as CfgRoundTripTests unpacks it: the stand-in does not).
        /// </summary>
        [Fact]
        public void MeterOffersItsTelemechanicsAndDebugTabs()
        {
            AddMeterFromTemplate();
            var meter = (Meter)Kp.Agents<AgentMeter>().Single().Device;
            meter.UseAccounting = true;
            meter.UseTelemechanics = true;
            PortNodes("Интерфейс RS485-2").Single().IsChecked = true;
            var page = ShowTab<InOutPutViewModel>();
            var settings = Assert.IsType<Melnoro.ViewModel.PageViewModels.Telemechanics.TelemechanicsConfigViewModel>(page.Tabs.First()).Content;
            Assert.IsType<Melnoro.ViewModel.PageViewModels.Telemechanics.MeterTelemechanicsConfigViewModel>(((Melnoro.ViewModel.PageViewModels.Telemechanics.DeviceTelemechanicsConfigViewModel)settings).Content);
            var debug = Assert.IsType<Melnoro.ViewModel.PageViewModels.Debug.ElectricityMeterDebugConfigViewModel>(ShowTab<Melnoro.ViewModel.PageViewModels.Debug.DebugConfigViewModel>().Content);
            var rows = debug.Properties.Properties.ToArray();
            Assert.Equal(new[] { meter.Properties.LogTelemechanics, meter.Properties.LogLevelAccounting, meter.Properties.LogQuery }, rows.Select(r => r.Property));
            Assert.All(rows, r => Assert.NotEmpty(r.Name));

            rows[0].Value = true;
            rows[2].Value = true;
            Kp.SoftwareType = KP_Software.Version_14xx;
            Config.WriteCommand.Execute(null);
            meter.CEE.LogQuery = false;
            meter.LogTelemechanics = false;
            var udiu = new Melnoro.CfgFiles.Common.AsutpCsv.UfAsutp("/TM/udiu.uf");
            Assert.True(udiu.LoadPackage(Path.Combine(_dir, "TM/udiu.uf")));
            udiu.SaveFilesTo(_dir, "/TM");
            Config.ReadCommandFiles.Execute(null);
            Assert.True(((Meter)Kp.Agents<AgentMeter>().Single().Device).CEE.LogQuery, string.Join("\n", _dialogs));
            Assert.True(((Meter)Kp.Agents<AgentMeter>().Single().Device).LogTelemechanics);
        }

        /// <summary> The КПР-01М's window offers its accounting tab (its common accounting settings). </summary>
        [Fact]
        public void KprOffersItsAccountingTab()
        {
            OpenControllerWindow(AddIecController(2404));
            var accounting = ShowTab<Melnoro.ViewModel.PageViewModels.Accounting.ConfigAccountingViewModel>();
            Assert.IsType<Melnoro.ViewModel.PageViewModels.Accounting.CommonAccountingConfigViewModel>(accounting.Content);
        }

        /// <summary>
        /// A meter's accounting page (MeterAccountingConfigViewModel, as ConfigAccountingViewModel makes it
        /// for a meter): its accounting id changed in the dialog is taken; one another meter has is refused with a
        /// warning; cleared, the id is given anew, a free one. The meter picked in the component tree, the window's
        /// communication tab shows the meter's serial channel page. (The window offers no accounting tab for the
        /// МП-04: the shipped dictionary gives it no accounting support; its DLMS tab finds no DLMS properties or
        /// route interfaces on it, so its passwords and device lists have nothing to work on.)
        /// </summary>
        [Fact]
        public void MeterAccountingIdIsChangedRefusedWhenTakenAndCleared()
        {
            AddMeterFromTemplate();
            var node = PortNodes("Интерфейс RS485-2").Single();
            node.IsChecked = true;
            node.DuplicateCommand.Execute(null);
            var meters = Kp.Agents<AgentMeter>().ToArray();
            foreach (var meter in meters) ((Meter)meter.Device).UseAccounting = true;
            meters[1].ID_CEE = 5;
            var page = new Melnoro.ViewModel.PageViewModels.Accounting.MeterAccountingConfigViewModel(meters[0]);
            var wanted = 12;
            var dialog = new object();
            Messenger.Default.Register<ShowDialogMessage>(dialog, m => { if (m.DataContext is ChangeIntValueViewModel change) change.Value = wanted; });
            try
            {
                page.ChangeCommand.Execute(null);
                Assert.Equal(12, meters[0].ID_CEE);
                wanted = 5;
                page.ChangeCommand.Execute(null);
                Assert.Equal(12, meters[0].ID_CEE);
                Assert.Equal("SimpleDialogViewModel: " + global::Common.Strings.Properties.Resources.Change + " " + string.Format(Melnoro.Strings.Properties.Resources.IdChangingAlreadyUse, 5), _dialogs.Last());
            }
            finally
            {
                Messenger.Default.Unregister<ShowDialogMessage>(dialog);
            }
            page.ClearCommand.Execute(null);
            Assert.NotEqual(12, meters[0].ID_CEE);
            Assert.NotEqual(5, meters[0].ID_CEE);
            Assert.True(meters[0].ID_CEE > 0);

            node = PortNodes("Интерфейс RS485-2").First(n => n.BaseObject == meters[0]);
            node.IsChecked = true;
            var communication = (Melnoro.ViewModel.PageViewModels.Communication.ElectricityMeterCommunicationConfigViewModel)Config.Tabs.OfType<Melnoro.ViewModel.PageViewModels.Communication.CommunicationConfigViewModel>().Single().Content;
            Assert.IsType<Melnoro.ViewModel.PageViewModels.Communication.IU.RSIUCommunicationConfigViewModel>(communication.Channel);
        }
    }
}
