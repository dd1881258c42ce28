using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Telemechanics;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary> The pages, settings and files of the CP2's subblocks and of the МП-04's TS and TU modules. </summary>
    public partial class ControllerWindowTests
    {
        /// <summary> The telemechanics page of each device on the port, picked in turn: it opens on its settings and every column of each row of its grids is read. </summary>
        private void ShowDevicePages(string port)
        {
            var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
            foreach (var node in root.Childs.Single(c => c.Name == port).Childs)
            {
                root.IsChecked = false;
                node.IsChecked = true;
                var page = ShowTab<InOutPutViewModel>();
                var settings = Assert.IsType<DeviceTelemechanicsConfigViewModel>(Assert.IsType<TelemechanicsConfigViewModel>(page.Tabs.First()).Content);
                Assert.NotEmpty(Assert.IsType<PropertyListViewModel>(settings.Content).Properties);
                foreach (var tab in page.Tabs.Skip(1))
                    foreach (var row in (IEnumerable)tab.GetType().GetProperty("Input").GetValue(tab))
                        foreach (var column in row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                            column.GetValue(row);
                node.IsChecked = false;
            }
        }

        /// <summary> Each of the six subblock kinds on a CP2: its page opens on its settings and each row's columns read. </summary>
        [Fact]
        public void Cp2SubblockPagesOpenAndTheirRowsRead()
        {
            AddSubblocks((ControllerCP2)AddCp2().ControllerAgent.Physical, SubblockKinds);
            ShowDevicePages("Интерфейс I41");
            Assert.Empty(_dialogs);
        }

        /// <summary> An МП-04's TS, TIT and TU modules: each module's page opens on its settings and each row's columns read. </summary>
        [Fact]
        public void Mp04ModulePagesOpenAndTheirRowsRead()
        {
            foreach (var kind in new[] { "Модуль ТС", "Модуль ТИТ", "Модуль ТУ" })
                AddFromPort("Интерфейс CAN1", kind);
            ShowDevicePages("Интерфейс CAN1");
            Assert.Empty(_dialogs);
        }

        /// <summary>
        /// A CP2 with a TS3, a TII2 and a TIT subblock whose settings were changed is written with no save problem (link.ini
        /// and hilink.ini reach the controller) and the full read gives the settings back.
        /// </summary>
        [Fact]
        public void Cp2Ts3Tii2AndTitSettingsComeBackByTheFullRead()
        {
            var item = AddCp2();
            var added = AddSubblocks((ControllerCP2)item.ControllerAgent.Physical, "Субблок ТС3", "Субблок ТИИ2", "Субблок ТИТ");
            for (int i = 0; i < 3; i++)
                ((SubblocBase)added[i]).DeviceAddress = i + 2;
            var ts3 = ((SubblocTS3)added[0]).InputOutputs<SubInputTS3>().First();
            ts3.TimeSwitching = 30;
            ts3.TimeRetention = 20;
            ts3.ControlBreakLoop = true;
            ts3.PrioritySignal = DicPriority31.High;
            ts3.Inversion = true;
            ((SubblocTII2)added[1]).PeriodMeasure = 5;
            ((SubblocTIT)added[2]).ModeSend.Set(1);
            Config.WriteCommand.Execute(null);
            Assert.Empty(item.ControllerAgent.Physical.CfgSaveProblems);
            Assert.True(new[] { "link.ini", "hilink.ini" }.All(f => File.Exists(Path.Combine(_dir, "TM", f))), string.Join("\n", _dialogs));

            Config.ReadCommandFiles.Execute(null);
            var cp2 = (ControllerCP2)item.ControllerAgent.Physical;
            Assert.Empty(cp2.CfgLoadProblems);
            var read = cp2.TM.SubblocTS3byAdr(2).InputOutputs<SubInputTS3>().First();
            Assert.Equal(new object[] { 30, 20, true, DicPriority31.High, true, 5, (byte)1 }, new object[] { read.TimeSwitching, read.TimeRetention, read.ControlBreakLoop,
                read.PrioritySignal, read.Inversion, cp2.TM.SubblocTII2byAdr(3).PeriodMeasure, cp2.TM.SubblocTITbyAdr(4).ModeSend.Get<byte>(0) });
        }

        /// <summary>
        /// A CP2's TII2 subblock with every input active and a TS2 subblock with a hold time of 200 are written to
        /// their files (utii2.uf, uts.uf; CP_SetsUf) and read back from them: every TII2 input active, the last one too (its
        /// bit in the task's mask), and the hold time 200 (its top bit kept on read).
        /// </summary>
        [Fact]
        public void Cp2Tii2AndTs2InputsComeBackFromTheirFiles()
        {
            var cp2 = (ControllerCP2)AddCp2().ControllerAgent.Physical;
            var added = AddSubblocks(cp2, "Субблок ТИИ2", "Субблок ТС2");
            var tii2 = (SubblocTII2)added[0];
            var ts2 = ((SubblocTS2)added[1]).InputsTS().First();
            tii2.DeviceAddress = 2;
            ((SubblocTS2)added[1]).DeviceAddress = 3;
            foreach (var input in tii2.DiscreteInputs())
                input.Activity = true;
            ts2.Activity = true;
            ts2.TimeSwitching = 200;
            var dir = Path.Combine(_dir, "uf");
            var sets = new Melnoro.CfgFiles.udcp2uf.CP_SetsUf();
            Assert.Contains("/TM/utii2.uf", sets.FromModel(cp2, dir));
            foreach (var input in tii2.DiscreteInputs())
                input.Activity = false;
            ts2.TimeSwitching = 0;

            sets.ToModel(cp2, dir, null);
            var read = cp2.TM.SubblocTII2byAdr(2).DiscreteInputs().ToArray();
            Assert.NotEmpty(read);
            Assert.All(read, i => Assert.True(i.Activity, "input " + i.Number));
            Assert.Equal(200, cp2.TM.SubblocTS2byAdr(3).InputsTS().First().TimeSwitching);
        }

        /// <summary>
        /// The МП-04's TU module outputs page, with the controller picked, reads each output's command address; a description
        /// set on its TS module input comes back by the full read.
        /// </summary>
        [Fact]
        public void Mp04TuOutputsShowTheirCommandAddressesAndTsInputDescriptionComesBack()
        {
            AddTsModule().First().Description = "Ввод 2";
            AddFromPort("Интерфейс CAN1", "Модуль ТУ");
            var grid = ShowTab<InOutPutViewModel>().Tabs.OfType<Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModOutputsTuViewModel>().Single();
            Assert.All(grid.Input, row => Assert.NotNull(row.IoaCommand));
            Config.WriteCommand.Execute(null);
            Assert.Empty(Kp.CfgSaveProblems);
            Kp.Devices<ModuleTS>().Single().InputsTS().First().Description = "";

            Config.ReadCommandFiles.Execute(null);
            Assert.Equal("Ввод 2", Kp.Devices<ModuleTS>().Single().InputsTS().First().Description);
        }
    }
}
