using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Communication;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// A V14 МП-04's IEC 104 centre made, on its page (Main or reserve), the reserve of its TCP centre (both on LAN1) is
        /// written as that centre's reserve (the new-structure hilink.ini's BaseChannel; its link.ini has no ChannelSubst)
        /// and, made main again after the write, is read back (LinkIni: CreateChannelReserve) still the reserve of
        /// section 0's centre, which its page shows selected.
        /// </summary>
        [Fact]
        public void AnIec104CentreMadeOnItsPageTheReserveOfATcpCentreIsWrittenAndReadBackAsItsReserve()
        {
            Kp.SoftwareType = KP_Software.Version_14xx;
            var workspace = SimpleIoc.Default.GetInstance<Workspace>();
            var tcp = Kp.Channels.CreateChannelMain(workspace, ProtocolChannelQnx.TCP118);
            var iec104 = Kp.Channels.CreateChannelMain(workspace, ProtocolChannelQnx.IEC104);
            OpenControllerWindow();
            PortNodes("Интерфейс LAN1").Single(n => (n.BaseObject as AgentServer)?.Channel == iec104).IsChecked = true;
            var page = (AgentServesTemplateConfigViewModel)Config.Tabs.OfType<CommunicationConfigViewModel>().Single().Content;
            page.TypeChannelSelectValue = page.TypeChannelList.Single(c => c.Channel == tcp);

            Config.WriteCommand.Execute(null);
            Assert.Contains("\nBaseChannel=0\n", File.ReadAllText(ControllerFile("TM/hilink.ini")));
            page.TypeChannelSelectValue = page.TypeChannelList.First();
            TakeOffTreeHandlers(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single());
            Config.ReadCommandFiles.Execute(null);
            var reserve = Kp.Channels.Centers.Single(c => c.NumberSection == 1);
            Assert.True(reserve.IsReserve, string.Join("\n", _dialogs.Concat(Kp.CfgLoadProblems)));
            Assert.Same(Kp.Channels.Centers.Single(c => c.NumberSection == 0),
                Kp.Agents<AgentServer>().Single(a => a.Channel == reserve).TypeChannelSelectValue.Channel);
        }
    }
}
