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
    /// <summary> The controllers' built-in inputs and outputs and their configuration objects. </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// A controller of the given type on an IEC channel (a Linux one; an МП-04 on its Linux software line), at the
        /// stand-in's IEC-104 port as AddIecController puts it, its window opened.
        /// </summary>
        private Melnoro.Model.KP.Controller AddIecControllerOf(ObjectConsts type, int port = 2404)
        {
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var channel = SimpleIoc.Default.GetInstance<IAddressSpace>().AddObject(workspace.Object, 239850);
            SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, SimpleIoc.Default.GetInstance<Grid.IDictionary>().GetObjectByID((int)type), 1);
            workspace.Refresh(false);
            var kp = workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel);
            kp.SoftwareType = Melnoro.IKPBasis.KP.KP_Software.Version_2xx_3xx_15xx;
            workspace.RefreshController(kp);
            var agent = (Melnoro.Model.KP.Objects.AgentControllerIEC)kp.Agent;
            agent.HostParam.SetValue("127.0.0.1");
            agent.ConnectionType = Melnoro.IKPBasis.KP.KP_EthernetConnectionType.IEC101_104;
            agent.TCPIPPortParam.SetValue((ushort)port);
            _locator.Main.UncheckAll();
            _locator.Main.ReloadChannels();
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

        /// <summary>
        /// A КПР-01М's accounting settings, IEC 60870 settings and DLMS channel (its configuration objects) are the objects its
        /// storage, IEC 60870 and DLMS pages show.
        /// </summary>
        [Fact]
        public void KprConfigurationObjectsAreShownOnTheirPages()
        {
            var kpr = (ControllerKPR01M)AddIecControllerOf(ObjectConsts.MelnoroControllerKPR01M);
            var storage = (Melnoro.ViewModel.PageViewModels.Storage.ControllerStorageConfigViewModel)ShowTab<Melnoro.ViewModel.PageViewModels.Storage.StorageConfigViewModel>().Content;
            var accounting = kpr.AccountingKP.Properties;
            Assert.Equal(new[] { accounting.PeriodIntegrationCommercialAccounting, accounting.PeriodIntegrationTechnicalAccounting, accounting.DayDataStorageDeep, accounting.YearDataStorageDeep },
                storage.AccountingKPProperties.Properties.Select(p => p.Property).Where(p => p?.Owner == accounting.ConfigObject));
            var iec = ShowTab<Melnoro.ViewModel.PageViewModels.Addressing.Protocols.IEC60870ProtocolConfigViewModel>();
            Assert.Equal(new[] { kpr.IEC60870.Object, kpr.IEC60870.Object }, new[] { iec.IECObjAddrSize.Owner, iec.UseRAMQueue.Owner });
            Assert.Same(kpr.DLMS.Object, ShowTab<Melnoro.ViewModel.PageViewModels.Communication.CommunicationChannelDLMSConfigViewModel>().DLMSAddress.Owner);
        }

        /// <summary>
        /// The hot standby dialog of a V14 МП-04 with hot standby on lists its two kits' own settings (by their identifiers);
        /// the address given to the second kit there is kept in the address space loaded again from its store.
        /// </summary>
        [Fact]
        public void HotStandbyDialogsKitSettingsAreKept()
        {
            Kp.SoftwareType = Melnoro.IKPBasis.KP.KP_Software.Version_14xx;
            Kp.HotReserveActive = true;
            SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Service.ServiceViewModel>().HotStandbySettingsCommand.Execute(null);
            var kits = _shown.OfType<Melnoro.ViewModel.DialogViewModels.HotStandby.HotStandbySettingsViewModel>().Single().HotReserveMainConfig.ToArray();
            Assert.Equal(new[] { 1, 2 }, kits.Select(k => k.Identifier));
            kits[1].IpAddressWithMask = "192.0.2.9/24";

            var kit = Reloaded().Controllers().Single(c => c.Name == Kp.Name).HotReserve().ChildrenOfType<Melnoro.Model.KP.Controllers.HotReserveMainConfig>().Single(c => c.Identifier == 2);
            Assert.Equal(new[] { "192.0.2.9", "24" }, new[] { kit.Host, kit.Mask });
        }
    }
}
