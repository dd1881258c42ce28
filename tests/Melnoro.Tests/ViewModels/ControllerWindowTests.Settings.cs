using System.IO;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using lib60870;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.Identification;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.Services.IEC60870;
using Melnoro.ViewModel.DialogViewModels.HotStandby;
using Melnoro.ViewModel.DialogViewModels.NetworkSettings;
using Melnoro.ViewModel.PageViewModels.Service;
using Xunit;
using ModelSettings = Melnoro.Model.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's settings jobs on the МП-04 of the started program,
    /// against the QNX controller stand-in on the loopback.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary> A QNX controller's /etc/config/sysinit before the configurator first rewrites it (no version or MAC header). </summary>
        private const string Sysinit = "#!/bin/sh\nexport TZ=EST1\nslogger\npipe &\nmount /dev/ram /ram\nchmod 0777 /ram\n"
            + "devc-ser8250 -u1 3f8,4 &\nsleep 1\nio-net -dspeedo -ptcpip &\nsleep 2\n. /etc/netstart\ninetd &\n/TM/melnoro &\n";

        private string ControllerFile(string path) => Path.Combine(_dir, path);

        private void PutSysinit()
        {
            Directory.CreateDirectory(ControllerFile("etc/config"));
            File.WriteAllText(ControllerFile("etc/config/sysinit"), Sysinit);
        }

        /// <summary>
        /// The accounting settings are written to the controller (link.ini carries the controller's log
        /// size; the accounting write sends only the accounting files, no accsrv.ini) and read back (the size the
        /// controller's file now holds comes into the model); the selected controller's write then sends the whole
        /// configuration with the size read. (The hot-standby write, which goes to both kits of an МП-04, is
        /// HotStandbyConfigurationIsWrittenToBothKits.)
        /// </summary>
        [Fact]
        public void AccountingSettingsAreWrittenAndReadBackAndTheSelectedWriteSendsTheWholeConfiguration()
        {
            var win1251 = Encoding.GetEncoding(1251);
            Kp.Log.MaxSize = 500;
            Config.WriteAccountingCommand.Execute(null);
            var link = ControllerFile("TM/link.ini");
            Assert.True(File.Exists(link), string.Join("\n", _dialogs));
            Assert.Contains("CutLength=512000", File.ReadAllText(link, win1251));
            Assert.False(File.Exists(ControllerFile("TM/accsrv.ini")));

            File.WriteAllText(link, File.ReadAllText(link, win1251).Replace("CutLength=512000", "CutLength=256000"), win1251);
            _dialogs.Clear();
            Config.ReadAccountingCommand.Execute(null);
            Assert.Equal(250, Kp.Log.MaxSize);

            File.Delete(link);
            _dialogs.Clear();
            Config.WriteSelectedCommand.Execute(null);
            Assert.True(File.Exists(ControllerFile("TM/accsrv.ini")), string.Join("\n", _dialogs));
            Assert.Contains("CutLength=256000", File.ReadAllText(link, win1251));
        }

        /// <summary>
        /// The main kit's network settings are written (the LAN1 address in /etc/netstart, the controller's
        /// sysinit brought to the current form, the restart after netstart confirmed and run) and read back from
        /// /etc/netstart into the model (ModelConverterQnx.ToModelNetworkFor).
        /// </summary>
        [Fact]
        public void NetworkSettingsOfTheMainKitAreWrittenToNetstartAndReadBack()
        {
            OpenControllerWindow();
            PutSysinit();
            var lan = Kp.InterfacesLan().First();
            lan.AddIP(KitNumber.FirstDevice, "192.168.77.5/24");

            Config.WriteNetworkConfigForMainControllerCommand.Execute(null);
            var netstart = File.ReadAllText(ControllerFile("etc/netstart"));
            Assert.Contains("\nLAN1_IP=192.168.77.5\nLAN1_Netmask=255.255.255.0\n", netstart);
            Assert.NotEqual(Sysinit, File.ReadAllText(ControllerFile("etc/config/sysinit")));
            Assert.Equal(1, _controller.State.Restarts);

            File.WriteAllText(ControllerFile("etc/netstart"), netstart.Replace("LAN1_IP=192.168.77.5", "LAN1_IP=192.168.77.9"));
            _dialogs.Clear();
            Config.ReadNetworkConfigForMainControllerCommand.Execute(null);
            Assert.Equal("192.168.77.9/24", lan.GetMainIpConfig(KitNumber.FirstDevice).IPAddress);
        }

        /// <summary>
        /// The system settings update is offered only for a QNX controller that is not initialised; under remote
        /// control it reads the controller's sysinit, sends it back in the current form (the old one kept as
        /// sysinit.bak) and restarts the controller without asking.
        /// </summary>
        [Fact]
        public void SystemSettingsOfAnUninitialisedQnxControllerAreUpdated()
        {
            OpenControllerWindow();
            Assert.False(Config.UpdateSystemSettingsCommand.CanExecute(null));
            Kp.SetState(true, KP_States.KP_NoInit);
            Assert.True(Config.UpdateSystemSettingsCommand.CanExecute(null));
            PutSysinit();

            // the new sysinit is sent while the controller is under remote control (ModelConverterQnx.FromModelSystemSettings)
            Kp.SetState(true, KP_States.RemoteControl);
            Config.UpdateSystemSettingsCommand.Execute(null);
            var sysinit = File.ReadAllText(ControllerFile("etc/config/sysinit"));
            Assert.True(Sysinit != sysinit, string.Join("\n", _dialogs));
            Assert.Contains("export TZ=EST5\n", sysinit);
            Assert.Contains("#### Version: 2", sysinit);
            Assert.Equal(Sysinit, File.ReadAllText(ControllerFile("etc/config/sysinit.bak")));
            Assert.Equal(1, _controller.State.Restarts);
        }

        /// <summary>
        /// The network settings dialog (ServiceViewModel.NetworkSettingsCommand) checks the connection (read and
        /// write are offered only then), writes DHCP on LAN1 into the controller's netstart, reads the settings back
        /// (DHCP switched off on the controller comes into the dialog) and changes the controller's IP address to the
        /// factory one and back over the UDP service (KPUDPService on the stand-in's port; each address is then pinged).
        /// </summary>
        [Fact]
        public void NetworkSettingsDialogWritesAndReadsDhcpAndChangesTheControllersAddress()
        {
            OpenControllerWindow();
            PutSysinit();
            ModelSettings.Default.UdpPort = _controller.StartUdp(0);
            ModelSettings.Default.UdpBroadcastAddress = "127.0.0.1";
            try
            {
                Kp.Agent.MACAddress = "020000004801";
                SimpleIoc.Default.GetInstance<ServiceViewModel>().NetworkSettingsCommand.Execute(null);
                var dialog = _shown.OfType<NetworkSettingsViewModel>().Single();
                Assert.False(dialog.WriteNetworkSettingsCommand.CanExecute(null));
                dialog.CheckConnectionCommand.Execute(null);
                Assert.True(dialog.ConnectionExists, string.Join("\n", _dialogs));
                // the time of the check, as the log pattern (DateFormat.Type.Log) writes it
                Assert.Equal(dialog.DateTimeConnectionStatus.ToString("dd.MM.yyyy HH:mm:ss"), dialog.TimeDataConnectionStatusName);

                var lan1 = dialog.LanInterfaces.First();
                lan1.DhcpActive = true;
                lan1.DhcpName = "kp-south";
                dialog.WriteNetworkSettingsCommand.Execute(null);
                var netstart = File.ReadAllText(ControllerFile("etc/netstart"));
                Assert.Contains("\nEnable_DHCP=1\n", netstart);
                Assert.Contains("\nLAN1_DHCP=kp-south\n", netstart);

                File.WriteAllText(ControllerFile("etc/netstart"), netstart.Replace("Enable_DHCP=1", "Enable_DHCP=0").Replace("LAN1_DHCP=kp-south", "LAN1_DHCP="));
                dialog.ReadNetworkSettingsCommand.Execute(null);
                Assert.False(lan1.DhcpActive);

                _dialogs.Clear();
                // the factory address (its setting points it at the loopback), then the agent's host, set on every
                // interface of the controller with that MAC
                Melnoro.ViewModel.Properties.Settings.Default.FactoryIPAddress = "127.0.0.7";
                dialog.FactoryIpCommand.Execute(null);
                Assert.Equal(new[] { "127.0.0.7", "127.0.0.7", "127.0.0.7" }, _controller.State.Addresses);
                dialog.ChangeIpCommand.Execute(null);
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.1", "127.0.0.1" }, _controller.State.Addresses);
                Assert.Equal(2, _dialogs.Count(d => d.EndsWith(Melnoro.Strings.Properties.Resources.PingSuccess)));
            }
            finally
            {
                ModelSettings.Default.UdpBroadcastAddress = "255.255.255.255";
                ModelSettings.Default.UdpPort = 4800;
                Melnoro.ViewModel.Properties.Settings.Default.FactoryIPAddress = "10.0.0.10";
            }
        }

        /// <summary>
        /// The network dialog's IP change mode (the agent's MODE_CONNECT) switched on: the identification then
        /// first sets the controller's address to the agent's host over the UDP service (Preparer), every interface
        /// with the agent's MAC.
        /// </summary>
        [Fact]
        public void NetworkDialogsIpChangeModeSetsTheControllersAddressBeforeIdentification()
        {
            OpenControllerWindow();
            ModelSettings.Default.UdpPort = _controller.StartUdp(0);
            ModelSettings.Default.UdpBroadcastAddress = "127.0.0.1";
            try
            {
                Kp.Agent.MACAddress = "020000004801";
                SimpleIoc.Default.GetInstance<ServiceViewModel>().NetworkSettingsCommand.Execute(null);
                _shown.OfType<NetworkSettingsViewModel>().Single().ModeConnect.Set(1);
                for (int i = 0; i < 3; i++) _controller.State.Addresses[i] = "127.0.0.7";

                File.WriteAllText(ControllerFile("melnoro.ini"), "[Main]\nName=КП Южная\nSData=1\nFID=MP04-2.1.7\nMD5=0123456789abcdef0123456789abcdef\nDisk=786432/1048576\n[en0]\nMAC=020000004801\n");
                Config.IdentificationCommand.Execute(null);
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.1", "127.0.0.1" }, _controller.State.Addresses);
                Assert.True("MP04-2.1.7" == Kp.Config.FactoryID, string.Join("\n", _dialogs));
            }
            finally
            {
                ModelSettings.Default.UdpBroadcastAddress = "255.255.255.255";
                ModelSettings.Default.UdpPort = 4800;
            }
        }

        /// <summary>
        /// The extended connection settings of the network dialog: file compression and the CRC check chosen,
        /// the configuration write reads the controller's checksums first (the CRC script's result) and sends the
        /// files in one archive that the controller unpacks.
        /// </summary>
        [Fact]
        public void ZipAndCrcChosenInTheConnectionSettingsAreUsedByTheConfigurationWrite()
        {
            var settings = new ExtendedConnectionSettingsViewModel(Kp, KitNumber.FirstDevice);
            settings.UseCompression.Set(true);
            settings.UseControlCRC.Set(true);
            Kp.Storage.DayStorageDeep = 45;

            Config.WriteCommand.Execute(null);
            Assert.True(File.Exists(ControllerFile("TM/accsrv.ini")), string.Join("\n", _dialogs));
            Assert.Contains("DemandDays=45", File.ReadAllText(ControllerFile("TM/accsrv.ini")));
            Assert.True(File.Exists(ControllerFile("tmp/MelnoroCRC/crc_calc.res")));
            // the archive unpacked: the transfer waited for its .gz and .tar to go
            Assert.Contains(_controller.TelnetReceived, l => l.Contains("ls /ram/cffp.tar.gz /ram/cffp.tar"));
            Assert.False(File.Exists(ControllerFile("ram/cffp.tar.gz")));
        }

        /// <summary>
        /// The hot-standby dialog of a КПР-01М (Linux, over IEC 60870-5-104) queries the first kit's status
        /// (the custom parameters: hot standby off, main role, both links up), switches hot standby on (the model's
        /// hot reserve follows), switches the service mode on and sets the reserve role, each written to the controller.
        /// </summary>
        [Fact]
        public void HotStandbyDialogQueriesTheStatusAndSwitchesHotStandbyServiceModeAndRole()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            var functions = new ParamVariant();
            functions.SetValue((uint)ESWFunctions.HOT_STANDBY);
            _controller.State.Set((int)ServiceDeviceInfo.DeviceInfoIECAddresses[ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR], functions);
            // the controller reports hot standby off (3961), the main role (8744), both links up (8746), no service mode (8749)
            var activity = new ParamVariant();
            activity.SetValue((ushort)0);
            _controller.State.Set(3961, activity);
            var common = new ParamVariant();
            common.SetValue(0u);
            _controller.State.Set(8744, common);
            var status = new ParamVariant();
            status.SetValue(3u);
            _controller.State.Set(8746, status);
            var serviceMode = new ParamVariant();
            serviceMode.SetValue(false);
            _controller.State.Set(8749, serviceMode);

            SimpleIoc.Default.GetInstance<ServiceViewModel>().HotStandbySettingsCommand.Execute(null);
            var dialog = _shown.OfType<HotStandbySettingsViewModel>().Single();
            Assert.True(dialog.FirstControllerHotStandbyStatusQueryCommand.CanExecute(null));
            dialog.FirstControllerHotStandbyStatusQueryCommand.Execute(null);
            Assert.True(HotReserveState.Disabled == dialog.FirstControllerHotReserveState, string.Join("\n", _dialogs));
            Assert.True(dialog.FirstControllerIsMainRole);
            Assert.Equal(ConnectionAvailability.Ok, dialog.FirstControllerStateByLANOfHotStandby);

            Assert.True(dialog.FirstControllerHotStandbyActivityNextActionValue);
            dialog.FirstControllerApplyHotStandbyActivityNextActionCommand.Execute(null);
            Assert.Equal(1, _controller.State.Get(3961).ToInt());
            Assert.Equal(HotReserveState.Enabled, dialog.FirstControllerHotReserveState);
            Assert.True(kpr.HotReserveActive);

            Assert.True(dialog.FirstControllerServiceModeNextActionValue);
            dialog.FirstControllerApplyServiceModeNextActionCommand.Execute(null);
            Assert.True(_controller.State.Get(8749).ToBool());
            Assert.True(dialog.FirstControllerServiceModeEnabled);

            Assert.False(dialog.FirstControllerSetRoleNextActionValue);
            dialog.FirstControllerApplySetRoleNextActionCommand.Execute(null);
            Assert.False(_controller.State.Get(8748).ToBool());
            // the progress dialogs after the hot-standby dialog itself ended without a failure
            Assert.True(_dialogs.Skip(1).All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
        }
    }
}
