using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.ViewModel.PageViewModels.Traffic;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// An МП-04 centre's Traffic tab opens on ServerTrafficConfigViewModel with its rows read; a queue choice made there
        /// (the commercial profile off) goes to the controller (accsrv.ini's Prof) and comes back with the full read, over a
        /// change made after the write.
        /// </summary>
        [Fact]
        public void ACentresTrafficTabOpensAndItsQueueChoiceGoesThroughTheWriteAndRead()
        {
            var centre = Kp.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), ProtocolChannelQnx.IEC104);
            OpenControllerWindow();
            CentreNode(centre).IsChecked = true;
            var traffic = Config.Tabs.OfType<TrafficConfigViewModel>().Single();
            Config.SelectedTab = traffic;
            var page = Assert.IsType<ServerTrafficConfigViewModel>(traffic.Content);
            Assert.Equal(new object[] { true, true, true, true, true, true, true, true }, page.UchetProperties.Properties.Select(p => p.Value));
            Assert.Equal(new object[] { true, true, false, false }, page.OtherProperties.Properties.Select(p => p.Value));
            page.UchetProperties.Properties.First().Value = false;
            Assert.False(centre.Queue.CommProfile);

            Config.WriteCommand.Execute(null);
            Assert.Contains("Prof=0", File.ReadAllText(ControllerFile("TM/accsrv.ini")));
            page.UchetProperties.Properties.First().Value = true;
            Config.ReadCommandFiles.Execute(null);
            Assert.True(_dialogs.All(d => !d.Contains(": ")), string.Join("\n", _dialogs));
            var read = (ChannelPU)Assert.Single(Kp.Agents<AgentServer>()).Channel;
            Assert.False(read.Queue.CommProfile);
            Assert.True(read.Queue.TechProfile);
        }
    }
}
