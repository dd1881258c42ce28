using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.Communication;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary> A КПР-01М's DLMS channel, accounting and IEC 60870 settings go with its configuration. </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The DLMS address given on a КПР-01М's DLMS page, its first profile's integration period (the storage page's) and
        /// its IEC 60870 object address size (the IEC 60870 page's) are written with its configuration (iecsets.bin) to the
        /// controller and read back from it by the configuration's read.
        /// </summary>
        [Fact]
        public void KprDlmsAccountingAndIecSettingsGoThroughTheConfigurationsWriteAndRead()
        {
            var kpr = AddIecControllerOf(ObjectConsts.MelnoroControllerKPR01M, _controller.StartIec104(0, 1, null));
            ShowTab<CommunicationChannelDLMSConfigViewModel>().DLMSAddress.Set(42);
            ((ControllerKPR01M)kpr).AccountingKP.PeriodIntegrationCommercial = 30;
            ShowTab<Melnoro.ViewModel.PageViewModels.Addressing.Protocols.IEC60870ProtocolConfigViewModel>().IECObjAddrSize.Set(1);
            Config.WriteCommand.Execute(null);
            kpr.DLMS.DeviceAddress = 16;
            ((ControllerKPR01M)kpr).AccountingKP.PeriodIntegrationCommercial = 15;
            kpr.IEC60870.Properties.IECObjAddrSize.Set(2);

            Config.ReadCommandFiles.Execute(null);
            Assert.True(42 == kpr.DLMS.DeviceAddress, string.Join("\n", _dialogs));
            Assert.Equal(30, ((ControllerKPR01M)kpr).AccountingKP.PeriodIntegrationCommercial);
            Assert.Equal(1, kpr.IEC60870.Properties.IECObjAddrSize.Get(0));
        }
    }
}
