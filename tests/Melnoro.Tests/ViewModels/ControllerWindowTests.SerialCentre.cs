using System.Linq;
using Grid;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.IKPBasis;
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
        /// An МП-04's IEC 101 centre put on RS232-1 as the link.ini reader puts it, with K, W and a user modem set entered on
        /// its page, comes back from the write and the read as the one IEC 101 AgentServer under RS232-1 with them, while a
        /// centre on LAN1 (IEC 104) comes back on LAN1 with its protocol.
        /// </summary>
        [Fact]
        public void AnIec101CentreOnRs232ComesBackFromTheReadOnItsPortWithItsKWAndModemSet()
        {
            Kp.SoftwareType = KP_Software.Version_14xx;
            var lan = Kp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.IEC104);
            var centre = (ChannelPU_101)Kp.Channels.CreateChannelMain(ProtocolChannelCommon.IEC101);
            centre.NameSelectInterface = "/dev/ser1";
            var lanProtocol = lan.NameProtocol;
            OpenControllerWindow();
            CentreNode(centre, "Интерфейс RS232-1").IsChecked = true;
            var page = (AgentServesTemplateConfigViewModel)Config.Tabs.OfType<CommunicationConfigViewModel>().Single().Content;
            page.LinkProperties.Properties.Single(p => p.Property == centre.MaximumTransmitedKProp).Property.Set(10);
            page.LinkProperties.Properties.Single(p => p.Property == centre.MaximumAcceptedWProp).Property.Set(6);
            page.ModemType.Value = ModemType.UserSet;
            Assert.NotNull(page.TuModemPropertiesList);
            page.UserSetText = "ATZ";

            Config.WriteCommand.Execute(null);
            Config.ReadCommandFiles.Execute(null);
            var read = Assert.IsType<ChannelPU_101>(Assert.Single(Kp.Channels.Centers, c => c.SelectInterface == KP_Interface.RS232_1));
            Assert.Equal(new object[] { ProtocolChannelCommon.IEC101, 10, 6, ModemType.UserSet }, new object[] { read.TypeChannel, read.MaximumTransmitedK, read.MaximumAcceptedW, read.ModemType });
            Assert.Equal(new[] { "ATZ" }, read.Modem.GetCommandList(Melnoro.CfgFiles.ModemCommandFile.SelectModem, ModemType.UserSet));
            Assert.Equal(2, Kp.Agents<AgentServer>().Count());
            CentreNode(read, "Интерфейс RS232-1");
            var lanRead = Assert.Single(Kp.Channels.Centers, c => c != read);
            Assert.Equal(lanProtocol, lanRead.NameProtocol);
            CentreNode(lanRead);
        }
    }
}
