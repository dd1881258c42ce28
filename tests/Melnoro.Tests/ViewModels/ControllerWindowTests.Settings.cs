using System.IO;
using System.Linq;
using System.Text;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's settings jobs (survey A §2 rows 15, 16, 18, 25, 26) on the МП-04 of the started program,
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
        /// Rows 18/19: the accounting settings are written to the controller (link.ini carries the controller's log size; the accounting write sends only the accounting files, no accsrv.ini) and read back (the size the
        /// controller's file now holds comes into the model); the selected controller's write then sends the whole
        /// configuration with the size read.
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
        /// Row 25: the main kit's network settings are written (the LAN1 address in /etc/netstart, the controller's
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
        /// Row 26: the system settings update is offered only for a QNX controller that is not initialised; under remote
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
    }
}
