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
using Xunit;
using PropId = Melnoro.IKPBasis.ObjId.PropId;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's configuration pages and their commands (survey A §2 rows 27, 35, 38-41) in the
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
        /// Row 27: a meter picked in the component tree is duplicated (a second meter of the same template on its
        /// port) and re-given its IU template (a value changed in the template since comes to the picked meter only);
        /// removal is offered for a meter, not for the controller. (The module add stops before its work: the shipped
        /// dictionary offers no module for the port, and the add runs through CommandViewModel.RunSlowOperation's
        /// DispatcherHelper.UIDispatcher.Invoke(Action), which Mono's WindowsBase lacks.)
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
        /// Row 38: a meter's commands in the component tree. Without accounting only the time sync is offered; with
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
        /// Row 39: the archive tab's storage calculation runs the metrics script in the controller's shell (its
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
    }
}
