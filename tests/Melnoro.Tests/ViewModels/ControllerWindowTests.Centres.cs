using System.IO;
using Grid;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Addressing;
using Melnoro.ViewModel.PageViewModels.Communication;
using Melnoro.ViewModel.PageViewModels.Debug;
using Melnoro.ViewModel.PageViewModels.Traffic;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// A controller's centres in its window: each an AgentServer model (its centre port, Channels.Logic.CreateAgentServerByType),
    /// a node of the component tree under its port with its protocol and connection state, and its pages.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary> The component tree's node of the controller's centre on its LAN port: its AgentServer model, its protocol. </summary>
        private ComponentConfigViewModel CentreNode(ChannelPU centre, string port = "Интерфейс LAN1")
        {
            var node = PortNodes(port).Single(n => n.BaseObject is AgentServer);
            Assert.Same(centre, ((AgentServer)node.BaseObject).Channel);
            Assert.Contains(centre.NameProtocol, node.ExtendedInfo);
            return node;
        }

        /// <summary>
        /// An МП-04's TCP centre and a КПР-01М's default centre are AgentServer nodes under their LAN port showing their protocol; the
        /// МП-04's offers the centre's communication page and its Traffic tab, and its state follows the controller's STARTDT.
        /// </summary>
        [Fact]
        public void CentresOfAnMp04AndAKprAreServerNodesWithTheirProtocolPagesAndState()
        {
            var centre = Kp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.TCP118);
            OpenControllerWindow();
            var node = CentreNode(centre);
            node.IsChecked = true;
            Assert.IsType<AgentServesTemplateConfigViewModel>(Config.Tabs.OfType<CommunicationConfigViewModel>().Single().Content);
            Assert.Single(Config.Tabs.OfType<TrafficConfigViewModel>());
            Assert.True(node.StateImageVisible);
            Kp.SetQualityLink(0, true);
            var down = node.StateImage;
            Kp.SetQualityLink(1 << centre.NumberSection, true);
            Assert.Equal(new[] { 0, 1 }, new[] { down & 1, node.StateImage & 1 });

            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            OpenControllerWindow();
            CentreNode(Assert.Single(kpr.Channels.Centers), "LAN");
        }

        /// <summary>
        /// A user modem set entered on an МП-04 IEC 101 centre's page goes to the controller (link.ini's CurrentModem_N.mdm)
        /// and comes back with the configuration's read, the centre still an AgentServer.
        /// </summary>
        [Fact]
        public void AUserModemSetEnteredOnACentresPageGoesThroughTheWriteAndRead()
        {
            Kp.SoftwareType = KP_Software.Version_14xx;
            var centre = Kp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.IEC101);
            OpenControllerWindow();
            CentreNode(centre).IsChecked = true;
            var page = (AgentServesTemplateConfigViewModel)Config.Tabs.OfType<CommunicationConfigViewModel>().Single().Content;
            page.ModemType.Value = ModemType.UserSet;
            Assert.NotNull(page.TuModemPropertiesList);
            page.UserSetText = "ATZ\nAT&F0";

            Config.WriteCommand.Execute(null);
            Assert.Contains("ModemCommandFile=CurrentModem_", File.ReadAllText(ControllerFile("TM/link.ini")));
            Config.ReadCommandFiles.Execute(null);
            var read = Assert.IsType<ChannelPU_101>(Assert.Single(Kp.Agents<AgentServer>()).Channel);
            Assert.Equal(ModemType.UserSet, read.ModemType);
            Assert.Equal(new[] { "ATZ", "AT&F0" }, read.Modem.GetCommandList(Melnoro.CfgFiles.ModemCommandFile.SelectModem, ModemType.UserSet));
        }

        /// <summary>
        /// A КПР-01М's (Linux) default centre opens its page, which offers the centre's addressing table; the table set there
        /// goes through the configuration's write and read with the centre, still the IEC 104 AgentServer on its LAN port.
        /// </summary>
        [Fact]
        public void AKprsCentrePageOpensAndItsAddressingTableGoesThroughTheWriteAndRead()
        {
            var kpr = AddLinuxController(_controller.StartIec104(0, 1, null));
            OpenControllerWindow();
            var centre = Assert.Single(kpr.Channels.Centers);
            CentreNode(centre, "LAN").IsChecked = true;
            var page = Assert.IsType<AgentServesTemplateConfigViewModel>(Config.Tabs.OfType<CommunicationConfigViewModel>().Single().Content);
            page.LinkProperties.Properties.Single(p => p.Property == centre.AddressingType).Property.Set((int)KP_AddresingTable.Pyramid);

            Config.WriteCommand.Execute(null);
            Config.ReadCommandFiles.Execute(null);
            Assert.True(_dialogs.All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
            Assert.Same(centre, Assert.Single(kpr.Agents<AgentServer>()).Channel);
            CentreNode(centre, "LAN");
            Assert.Equal((int)KP_AddresingTable.Pyramid, centre.AddressingTypeValue);
        }

        /// <summary>
        /// An МП-04's TCP centre offers its Debug tab (ServerDebugConfigViewModel) and its row in the addressing by centre
        /// (ChannelAddressingViewModel), whose protocol list is read and whose table choice goes to the centre.
        /// </summary>
        [Fact]
        public void ACentresDebugPageAndAddressingByCentreOpen()
        {
            var centre = Kp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.TCP118);
            OpenControllerWindow();
            CentreNode(centre).IsChecked = true;
            var debug = Config.Tabs.OfType<DebugConfigViewModel>().Single();
            Config.SelectedTab = debug;
            Assert.IsType<ServerDebugConfigViewModel>(debug.Content);

            var byCentre = Assert.Single(new ControllerAddressingTablesConfigViewModel(Kp).CommunicationChannels);
            Assert.NotEmpty(byCentre.NameProtocolList);
            byCentre.AddressingType = (int)KP_AddresingTable.Pyramid;
            Assert.Equal((int)KP_AddresingTable.Pyramid, centre.AddressingTypeValue);
        }
    }
}
