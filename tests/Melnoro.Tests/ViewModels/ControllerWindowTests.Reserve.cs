using System.IO;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.ViewModel.DialogViewModels.HotStandby;
using Melnoro.ViewModel.PageViewModels.Service;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The МП-04's second kit: the hot reserve group the workspace gives an МП-04 that supports hot reserve (its
    /// HotReserveConfig, the reserve commands' agent object) and the agent's HOST_MP2, pointed at a second QNX
    /// controller stand-in on 127.0.0.2 that listens on the same FTP and Telnet ports as the first.
    /// </summary>
    public partial class ControllerWindowTests
    {
        private string ReserveFile(Controller.StandIn reserve, string path) => Path.Combine(reserve.State.Directory, path);

        /// <summary> The reserve kit's stand-in on 127.0.0.2 (its files in a folder of its own, a QNX sysinit in place). </summary>
        private Controller.StandIn StartReserveKit()
        {
            var project = SimpleIoc.Default.GetInstance<ConfigurationProject>();
            var reserve = new Controller.StandIn(new Controller.ControllerState(_dir + "-reserve"), IPAddress.Parse("127.0.0.2"));
            reserve.StartFtp(project.AppConfig_Protocol_FTP_PortNumber, "root", "1");
            reserve.StartTelnet(project.AppConfig_Protocol_Telnet_PortNumber, "root", "1", false);
            Directory.CreateDirectory(ReserveFile(reserve, "etc/config"));
            File.WriteAllText(ReserveFile(reserve, "etc/config/sysinit"), Sysinit);
            Assert.NotNull(Kp.HotReserve());
            Kp.Agent.HostMP2 = "127.0.0.2";
            return reserve;
        }

        private static void StopReserveKit(Controller.StandIn reserve)
        {
            reserve.Stop();
            if (Directory.Exists(reserve.State.Directory)) Directory.Delete(reserve.State.Directory, true);
        }

        /// <summary>
        /// The reserve kit: its network settings (the second kit's LAN1 address) are written to the reserve
        /// controller's /etc/netstart, which is then restarted, and read back from it into the second kit's address;
        /// the main controller is not touched.
        /// </summary>
        [Fact]
        public void NetworkSettingsOfTheReserveKitAreWrittenToItsNetstartAndReadBack()
        {
            var reserve = StartReserveKit();
            try
            {
                OpenControllerWindow();
                PutSysinit();
                var lan = Kp.InterfacesLan().First();
                lan.AddIP(KitNumber.SecondDevice, "192.168.77.6/24");

                Config.WriteNetworkConfigForReserveControllerCommand.Execute(null);
                var netstart = ReserveFile(reserve, "etc/netstart");
                Assert.True(File.Exists(netstart), string.Join("\n", _dialogs));
                Assert.Contains("\nLAN1_IP=192.168.77.6\nLAN1_Netmask=255.255.255.0\n", File.ReadAllText(netstart));
                Assert.Equal(1, reserve.State.Restarts);
                Assert.False(File.Exists(ControllerFile("etc/netstart")));
                Assert.Equal(0, _controller.State.Restarts);

                File.WriteAllText(netstart, File.ReadAllText(netstart).Replace("LAN1_IP=192.168.77.6", "LAN1_IP=192.168.77.8"));
                _dialogs.Clear();
                Config.ReadNetworkConfigForReserveControllerCommand.Execute(null);
                Assert.Equal("192.168.77.8/24", lan.GetMainIpConfig(KitNumber.SecondDevice).IPAddress);
                Assert.Null(lan.GetMainIpConfig(KitNumber.FirstDevice)?.IPAddress);
            }
            finally
            {
                StopReserveKit(reserve);
            }
        }

        /// <summary>
        /// The hot-standby write of an МП-04 (QNX): both kits get the hot-standby configuration, each after its
        /// kit number is read; the main kit's netstart carries the second kit's address (MP2_), and the reserve kit,
        /// whose number was not yet the reserve's, gets its network settings updated and is restarted.
        /// </summary>
        [Fact]
        public void HotStandbyConfigurationIsWrittenToBothKits()
        {
            var reserve = StartReserveKit();
            try
            {
                PutSysinit();
                var lan = Kp.InterfacesLan().First();
                lan.AddIP(KitNumber.FirstDevice, "192.168.77.5/24");
                lan.AddIP(KitNumber.SecondDevice, "192.168.77.6/24");

                Config.WriteHotStandbyCommand.Execute(null);
                Assert.True(File.Exists(ReserveFile(reserve, "TM/hilink.ini")), string.Join("\n", _dialogs));
                Assert.True(File.Exists(ControllerFile("TM/hilink.ini")));
                Assert.Contains("cat /etc/mp", _controller.TelnetReceived);
                Assert.Contains("cat /etc/mp", reserve.TelnetReceived);

                var main = File.ReadAllText(ControllerFile("etc/netstart"));
                Assert.Contains("\nLAN1_IP=192.168.77.5\n", main);
                Assert.Contains("\nMP2_LAN1_IP=192.168.77.6\n", main);
                Assert.Contains("\nLAN1_IP=192.168.77.6\n", File.ReadAllText(ReserveFile(reserve, "etc/netstart")));
                Assert.Equal(1, reserve.State.Restarts);
                Assert.Equal(0, _controller.State.Restarts);
            }
            finally
            {
                StopReserveKit(reserve);
            }
        }

        /// <summary>
        /// The hot-standby dialog of a V14 МП-04 (its hot reserve group): the RS-232 port, the first kit's address
        /// and the centre control set there are written in hotserver.ini (to both kits) and read back from the main
        /// kit's file.
        /// </summary>
        [Fact]
        public void HotStandbyDialogsSettingsAreWrittenToHotserverIniAndReadBack()
        {
            var reserve = StartReserveKit();
            try
            {
                PutSysinit();
                // a V14 МП-04 (its hot standby settings are in hotserver.ini) with hot standby on
                Kp.SoftwareType = KP_Software.Version_14xx;
                Kp.HotReserveActive = true;
                SimpleIoc.Default.GetInstance<ServiceViewModel>().HotStandbySettingsCommand.Execute(null);
                var dialog = _shown.OfType<HotStandbySettingsViewModel>().Single();
                dialog.InterfacesRs.Set(KP_Interface.RS232_2);
                dialog.FirstControllerIpAddressInHotStandby.Set("192.168.77.5");
                dialog.HotReserveControl.Set(false);

                dialog.WriteHotStandbySettingsCommand.Execute(null);
                var hotserver = ControllerFile("TM/hotserver.ini");
                Assert.True(File.Exists(hotserver), string.Join("\n", _dialogs));
                var ini = File.ReadAllText(hotserver);
                Assert.Contains("LAN_IP_MP1=192.168.77.5", ini);
                Assert.Contains("RS232_PORT=2", ini);
                Assert.True(File.Exists(ReserveFile(reserve, "TM/hotserver.ini")));

                File.WriteAllText(hotserver, ini.Replace("RS232_PORT=2", "RS232_PORT=3"));
                _dialogs.Clear();
                dialog.ReadHotStandbySettingsCommand.Execute(null);
                Assert.True(KP_Interface.RS232_3 == Kp.HotReserve().RS232, string.Join("\n", _dialogs));
                Assert.Equal("192.168.77.5", Kp.HotReserve().IP_MP1);
                Assert.False(Kp.HotReserve().ControlPU);
            }
            finally
            {
                StopReserveKit(reserve);
            }
        }
    }
}
