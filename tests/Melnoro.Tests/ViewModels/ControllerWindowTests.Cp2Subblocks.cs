using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;
using Melnoro.ViewModel.PageViewModels.Telemechanics;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The telemechanics subblocks of a КП400 CP2 (ControllerWindowTests.Cp2.cs): added on its I41 interface from the
    /// port's add dialog, their pages, and their files (udcp2.uf, the setpoint packages) written and read back.
    /// </summary>
    public partial class ControllerWindowTests
    {
        private static readonly string[] SubblockKinds = { "Субблок ТС2", "Субблок ТС3", "Субблок ТИТ", "Субблок ТУ", "Субблок ТИИ2", "Субблок ТИ" };

        /// <summary> The CP2's I41 interface picked in the component tree: the kinds its add dialog offers, each added as AddFromPort adds. </summary>
        private Device[] AddSubblocks(ControllerCP2 cp2, params string[] kinds)
        {
            var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
            root.IsChecked = false;
            var node = root.Childs.Single(c => c.Name == "Интерфейс I41");
            node.IsChecked = true;
            node.AddCommand.Execute(null);
            var offered = _shown.OfType<AddObjectViewModel>().Last().AllTypes;
            Assert.Equal(SubblockKinds.OrderBy(k => k), offered.Select(t => t.TemplateObject.Name).OrderBy(k => k));
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var added = kinds.Select(k => offered.Single(t => t.TemplateObject.Name == k))
                .Select(t => workspace.ModelByObject(workspace.AddObjectAsTemplate(cp2.Object, t.TemplateGroupObject, t.TemplateObject, node.BaseObject)))
                .Select(m => (m as AgentDevice)?.Device ?? (Device)m).ToArray();
            node.IsChecked = false;
            return added;
        }

        /// <summary>
        /// On a CP2 added through the program, its CAN1 port offers nothing to add; each of the six subblock kinds is offered
        /// on the I41 interface and added as its Subbloc* model; a TU subblock picked in the tree shows its page with its
        /// outputs and settings; the CP2's telemechanics tab opens on its TI meter address.
        /// </summary>
        [Fact]
        public void Cp2OffersItsSixSubblocksOnI41AndShowsTheirPages()
        {
            var cp2 = (ControllerCP2)AddCp2().ControllerAgent.Physical;
            // its CAN1 port offers no МП-04 module (a CP2 holds none)
            var can = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single().Childs.Single(c => c.Name == "Интерфейс CAN1");
            can.IsChecked = true;
            can.AddCommand.Execute(null);
            Assert.Single(_shown);
            can.IsChecked = false;
            var added = AddSubblocks(cp2, SubblockKinds);
            Assert.Equal(new[] { typeof(SubblocTS2), typeof(SubblocTS3), typeof(SubblocTIT), typeof(SubblocTU), typeof(SubblocTII2), typeof(SubblocTI) }, added.Select(d => d.GetType()));
            Assert.Equal(added, cp2.TM.GetSubblocs());

            var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
            var tuNode = root.Childs.Single(c => c.Name == "Интерфейс I41").Childs.Single(c => c.BaseObject is AgentDevice a && a.Device is SubblocTU);
            tuNode.IsChecked = true;
            var page = ShowTab<InOutPutViewModel>();
            var settings = Assert.IsType<DeviceTelemechanicsConfigViewModel>(Assert.IsType<TelemechanicsConfigViewModel>(page.Tabs.First()).Content);
            Assert.Contains(Assert.IsType<PropertyListViewModel>(settings.Content).Properties, p => p.Property == ((SubblocTU)added[3]).DeviceAddressProperty);
            Assert.NotEmpty(((SubblocTU)added[3]).OutputsTU());
            Assert.True(page.Tabs.Count() > 1);

            tuNode.IsChecked = false;
            root.IsChecked = true;
            var cp2Page = Assert.IsType<ControllerTelemechanicsConfigViewModel>(Assert.IsType<TelemechanicsConfigViewModel>(ShowTab<InOutPutViewModel>().Tabs.First()).Content);
            var row = Assert.Single(Assert.IsType<PropertyListViewModel>(Assert.IsType<CP2TelemechanicsConfigViewModel>(cp2Page.Content).Content).Properties);
            Assert.Same(cp2.AddressMeterTIProperty, row.Property);
            Assert.NotNull(row.Property);
            Assert.Empty(_dialogs);
        }

        /// <summary>
        /// A CP2 with a TS2, a TU and a TIT subblock (an address and a setting changed on each, a description on one of the
        /// CP2's own TS inputs) and a TU subblock with no active output, written to the controller with no save problem (udcp2.uf of type TM_CP2)
        /// and read back by the full read, gets its subblocks and settings back, with no load problem; so it does after its
        /// first TU subblock was removed here.
        /// </summary>
        [Fact]
        public void Cp2SubblocksWrittenComeBackByTheFullRead()
        {
            var item = AddCp2();
            var cp2 = (ControllerCP2)item.ControllerAgent.Physical;
            var added = AddSubblocks(cp2, "Субблок ТС2", "Субблок ТУ", "Субблок ТИТ", "Субблок ТУ");
            var ts = (SubblocTS2)added[0];
            var tu = (SubblocTU)added[1];
            var tit = (SubblocTIT)added[2];
            for (int i = 0; i < 4; i++)
                ((SubblocBase)added[i]).DeviceAddress = i + 2;
            // the second TU subblock has no active output: its file in udcp2.uf is empty
            foreach (var output in ((SubblocTU)added[3]).OutputsTU())
                output.Activity = false;
            ts.InputsTS().First().TimeSwitching = 7;
            ts.InputsTS().First().PrioritySignal = DicPriority31.High;
            cp2.InputsTS_CP2().First().Description = "Ввод 1";
            tu.OutputsTU().First().HoldTime = 200;
            tit.PeriodMeasure = 5;
            Config.WriteCommand.Execute(null);
            Assert.Empty(cp2.CfgSaveProblems);
            var udcp2 = new Melnoro.CfgFiles.TM_csv_udcp2uf.Ufcp2("/TM/udcp2.uf");
            Assert.True(udcp2.LoadPackage(Path.Combine(_dir, "TM", "udcp2.uf")), string.Join("\n", _dialogs));
            ts.InputsTS().First().TimeSwitching = 0;
            cp2.InputsTS_CP2().First().Description = "";
            tu.OutputsTU().First().HoldTime = 40;
            tit.PeriodMeasure = 0;

            for (int removed = 0; removed < 2; removed++)
            {
                cp2 = (ControllerCP2)item.ControllerAgent.Physical;
                if (removed == 1)
                {
                    var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
                    TakeOffTreeHandlers(root);
                    root.IsChecked = false;
                    var tuNode = root.Childs.Single(c => c.Name == "Интерфейс I41").Childs.Single(c => c.BaseObject is AgentDevice a && a.Device == cp2.TM.SubblocTUbyAdr(3));
                    tuNode.IsChecked = true;
                    tuNode.RemoveCommand.Execute(null);
                    Assert.Equal(3, cp2.TM.GetSubblocs().Count());
                }
                _dialogs.Clear();
                Config.ReadCommandFiles.Execute(null);
                cp2 = (ControllerCP2)item.ControllerAgent.Physical;
                Assert.Empty(cp2.CfgLoadProblems);
                var subblocks = cp2.TM.GetSubblocs().ToArray();
                Assert.Equal(new[] { 2, 3, 4, 5 }, subblocks.Select(d => d.DeviceAddress).OrderBy(a => a));
                var input = subblocks.OfType<SubblocTS2>().Single().InputsTS().First();
                Assert.Equal((byte)7, input.TimeSwitching);
                Assert.Equal(DicPriority31.High, input.PrioritySignal);
                Assert.Equal("Ввод 1", cp2.InputsTS_CP2().First().Description);
                Assert.Equal(200, cp2.TM.SubblocTUbyAdr(3).OutputsTU().First().HoldTime);
                Assert.Equal(5u, subblocks.OfType<SubblocTIT>().Single().PeriodMeasure);
            }
        }
    }
}
