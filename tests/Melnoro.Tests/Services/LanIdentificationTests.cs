using CommonServiceLocator;
using Grid;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services.ConfigurationController;
using Xunit;
using InfoType = Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType;

namespace Melnoro.Tests.Services
{
    public partial class ServicesJobsTests
    {
        /// <summary>
        /// An MP-04 on the IEC channel identified over IEC 60870-5-104 (ConfigReaderWriter IdentificateCP) as an MP-04.01,
        /// which has three LANs, with the MACs of the three: on its Linux software line its LAN2 and LAN3 are offered
        /// (ControllerConfig.IsLAN2Available, IsLAN3Available) with the MACs read for them.
        /// </summary>
        [Fact]
        public void LinuxMp04IdentifiedWithThreeLansOffersLan2AndLan3WithTheirMacs()
        {
            int port = _controller.StartIec104(0, 1, "000000");
            SetParameter(InfoType.TypeDeviceControllerKPR, (ushort)ETypeDevice.MP_04_01_x86);
            for (uint i = 0; i < 3; i++)
            {
                SetParameter(i == 0 ? InfoType.MacAddrHiKPR : InfoType.MacAddr2HiKPR + 2 * (int)(i - 1), 0x0200u);
                SetParameter(i == 0 ? InfoType.MacAddrLoKPR : InfoType.MacAddr2LoKPR + 2 * (int)(i - 1), 0x480001u + i);
            }
            using (var model = NewModel())
            {
                var kp = model.AddController(ObjectConsts.MelnoroControllerMP04, ServiceLocator.Current.GetInstance<IAddressSpace>().AddObject(model.Root, 239850));
                kp.SoftwareType = KP_Software.Version_2xx_3xx_15xx;
                var identify = new ConfigReaderWriter(kp.Agent, KP_HotReserveType.MainController, 1, "127.0.0.1", port, _dir,
                    ServiceLocator.Current, ConfigOperationType.IdentificateCP);
                Assert.True(Run(identify), identify.ErrorMessage);
                Assert.Equal(KP_Modif.MP_04_01, kp.ModificationType);
                // the IEC answers give the modification alone, which ServiceDeviceInfo takes for QNX: the Linux line set back
                kp.SoftwareType = KP_Software.Version_2xx_3xx_15xx;

                Assert.True(kp.Config.IsLAN2Available);
                Assert.True(kp.Config.IsLAN3Available);
                Assert.Equal(new[] { "0200480001", "0200480002", "0200480003" }, new[] { kp.Config.MACAddress, kp.Config.MACAddress2, kp.Config.MACAddress3 });
            }
        }
    }
}
