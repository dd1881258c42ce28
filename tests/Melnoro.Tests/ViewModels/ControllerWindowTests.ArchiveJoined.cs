using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary> The objects a new controller object already holds (its Joint relations) go with its archive; a КПР-01М's door inversion with its configuration. </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The window's controller exported (ExportArchive) and imported into a new controller of its type on a new IEC channel,
        /// one no window shows, as ExportedConfigArchiveImportsBackWithItsName imports it (the Import command's steps): the
        /// controller made.
        /// </summary>
        private Melnoro.Model.KP.Controller ExportIntoAnother()
        {
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var channel = SimpleIoc.Default.GetInstance<IAddressSpace>().AddObject(workspace.Object, 239850);
            SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, Config.SelectedController.Object.Definition, 1);
            workspace.Refresh(false);
            var other = workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel);
            var imported = Melnoro.ImportExport.TreeConverter.LoadFromArchiveFile(ExportArchive(), out _, false);
            Assert.True(new Melnoro.CfgFiles.ConfigDat.ConfigDat().ToModel(other, Config.DeleteController, imported));
            return workspace.Controllers().Single(c => c.Agent == other.Agent);
        }

        /// <summary>
        /// A КПР-01М's DLMS address, first profile's integration period and IEC 60870 address size, and a V14 МП-04's hot
        /// standby kit's host and mask, exported by the controller window and imported into another controller of its type.
        /// </summary>
        [Fact]
        public void ConfigurationObjectsAndHotStandbyKitsGoWithTheArchive()
        {
            var kpr = (ControllerKPR01M)AddIecControllerOf(ObjectConsts.MelnoroControllerKPR01M);
            kpr.DLMS.DeviceAddress = 58;
            kpr.AccountingKP.PeriodIntegrationCommercial = 60;
            kpr.IEC60870.Properties.IECObjAddrSize.Set(3);
            var made = (ControllerKPR01M)ExportIntoAnother();
            Assert.Equal(new[] { 58, 60, 3 }, new[] { made.DLMS.DeviceAddress, made.AccountingKP.PeriodIntegrationCommercial, made.IEC60870.Properties.IECObjAddrSize.Get(0) });

            var mp = (ControllerMP04)AddIecControllerOf(ObjectConsts.MelnoroControllerMP04);
            mp.SoftwareType = Melnoro.IKPBasis.KP.KP_Software.Version_14xx;
            mp.HotReserveActive = true;
            mp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), Melnoro.IKPBasis.KP.ProtocolChannelQnx.TCP118);
            var kit = mp.HotReserve.ChildrenOfType<HotReserveMainConfig>().Single(c => c.Identifier == 2);
            kit.Host = "10.61.4.12";
            kit.Mask = "27";
            kit = ((ControllerMP04)ExportIntoAnother()).HotReserve.ChildrenOfType<HotReserveMainConfig>().Single(c => c.Identifier == 2);
            Assert.Equal(new[] { "10.61.4.12", "27" }, new[] { kit.Host, kit.Mask });
        }

        /// <summary>
        /// A КПР-01М's door input, the third TS input inverted on its telemechanics page, is written with its configuration
        /// (iecsets.bin: TmOpenDoorInput, TmOpenDoorInverse) to the controller and read back from it by the configuration's read.
        /// </summary>
        [Fact]
        public void KprsInvertedDoorInputGoesThroughTheConfigurationsWriteAndRead()
        {
            AddIecControllerOf(ObjectConsts.MelnoroControllerKPR01M, _controller.StartIec104(0, 1, null)).SetStoredCapabilities(true, Melnoro.IKPBasis.KP.KP_Capabilities.CAP_SUPPORT_NEW_EVENT_GENERATOR);
            var tab = ShowTab<Melnoro.ViewModel.PageViewModels.InOutPutViewModel>().Tabs.OfType<Melnoro.ViewModel.PageViewModels.Telemechanics.TelemechanicsConfigViewModel>().Single();
            var page = (Melnoro.ViewModel.PageViewModels.Telemechanics.KPR01TelemechanicsConfigViewModel)((Melnoro.ViewModel.PageViewModels.Telemechanics.ControllerTelemechanicsConfigViewModel)tab.Content).Content;
            page.CabinetDoorInput = page.InputsTS.ElementAt(2);
            page.CabinetDoorInputInverse = true;
            Config.WriteCommand.Execute(null);
            page.CabinetDoorInputInverse = false;
            page.CabinetDoorInput = null;

            Config.ReadCommandFiles.Execute(null);
            Assert.True(page.CabinetDoorInputInverse, string.Join("\n", _dialogs));
            Assert.Same(page.InputsTS.ElementAt(2), page.CabinetDoorInput);
        }
    }
}
