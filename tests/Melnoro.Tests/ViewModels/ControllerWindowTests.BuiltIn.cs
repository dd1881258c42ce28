using System.IO;
using System.Linq;
using AddressSpaceStorage.Xml;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers;
using Xunit;
using ViewModelSettings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    /// <summary> The controllers' built-in inputs and outputs and their configuration objects (issue 46). </summary>
    public partial class ControllerWindowTests
    {
        /// <summary> A controller of the given type on an IEC channel (a Linux one), its window opened. </summary>
        private Melnoro.Model.KP.Controller AddIecControllerOf(ObjectConsts type)
        {
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var channel = SimpleIoc.Default.GetInstance<IAddressSpace>().AddObject(workspace.Object, 239850);
            SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, SimpleIoc.Default.GetInstance<Grid.IDictionary>().GetObjectByID((int)type), 1);
            workspace.Refresh(false);
            _locator.Main.UncheckAll();
            _locator.Main.ReloadChannels();
            var kp = workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel);
            OpenControllerWindow(_locator.Main.Channels.SelectMany(c => c.Controllers).Single(c => c.ControllerAgent == kp.Agent));
            return kp;
        }

        /// <summary> The МП-04's own TS inputs and TU outputs, then the given inputs (a module's). </summary>
        private System.Collections.Generic.IEnumerable<InputOutput> OwnInputsAnd(System.Collections.Generic.IEnumerable<InputOutput> inputs)
        {
            var mp = (ControllerMP04)Kp;
            return mp.InputsTS_KP().Concat<InputOutput>(mp.InputsTU()).Concat(inputs);
        }

        /// <summary> The address space as the next start loads it from its store (ViewModelLocator): its workspace. </summary>
        private static Workspace Reloaded()
        {
            SimpleIoc.Default.GetInstance<IAddressSpaceStorage>().Close();
            var dictionary = SimpleIoc.Default.GetInstance<Grid.IDictionary>();
            var folder = ViewModelSettings.Default["MelnoroPath"] as string;
            var storage = StorageFactory.GetStorageInstance(Path.Combine(folder, ViewModelSettings.Default.AddressSpaceStoreXML));
            var space = new Grid.AddressSpace(dictionary, new MelnoroObjectFactory(), new MelnoroPropertyFactory(), storage, new InstantStoreStrategy(storage));
            var logic = new RightLogic.RightLogic();
            logic.Init(space);
            var workspace = new Workspace(space, space.Root(ObjectConsts.MelnoroRoot).ServerObject(), logic, folder);
            workspace.Refresh(false);
            return workspace;
        }

        /// <summary>
        /// A Linux МП-04's own TS inputs and TU outputs and a КПР-01М's own TS, TU and DTS are listed on their pages of the
        /// window's telemechanics tab, two, two, eight, two and four (the controllers' MAX_INT_TS, MAX_INT_TU, MAX_TSx2); one
        /// of each switched off on its page stays off in the address space loaded again from its store.
        /// </summary>
        [Fact]
        public void BuiltInInputsAndOutputsAreListedSwitchedAndKept()
        {
            var counts = new System.Collections.Generic.List<int>();
            foreach (var type in new[] { ObjectConsts.MelnoroControllerMP04, ObjectConsts.MelnoroControllerKPR01M })
            {
                var kp = AddIecControllerOf(type);
                kp.Name = type.ToString();
                // the МП-04 on its Linux software line (the TU tab is a Linux controller's)
                kp.SoftwareType = Melnoro.IKPBasis.KP.KP_Software.Version_2xx_3xx_15xx;
                var tabs = ShowTab<InOutPutViewModel>().Tabs.ToList();
                var rows = tabs.OfType<InputsTsKPViewModel>().Single().Input.Cast<BaseInputViewModel>()
                    .Concat(tabs.OfType<InputsTuKPViewModel>().Single().Input)
                    .Concat(tabs.OfType<InputsDTSKPViewModel>().SelectMany(t => t.Input)).ToList();
                counts.AddRange(rows.GroupBy(r => r.Input.GetType()).Select(g => g.Count()));
                foreach (var first in rows.GroupBy(r => r.Input.GetType()).Select(g => g.First()))
                    first.Activity = false;
            }
            Assert.Equal(new[] { 2, 2, 8, 2, 4 }, counts);

            var reloaded = Reloaded();
            foreach (var name in new[] { "MelnoroControllerMP04", "MelnoroControllerKPR01M" })
                Assert.Equal(new[] { 1 }, reloaded.Controllers().Single(c => c.Name == name).Children.OfType<InputOutput>().Where(i => !i.Activity).GroupBy(i => i.GetType()).Select(g => g.Count()).Distinct());
        }
    }
}
