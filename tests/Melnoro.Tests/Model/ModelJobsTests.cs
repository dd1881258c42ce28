using System.Linq;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class ModelJobsTests
    {
        /// <summary>
        /// A controller found by the search (Workspace.AddDetectedController, as CommandViewModel adds the checked ones):
        /// the type it reports gives the model's controller, on the direct channel, named after its MAC, with the MAC and
        /// the addresses of its LAN1 as it reported them; found again, by its MAC, it is the same controller, not a second one.
        /// </summary>
        [Fact]
        public void DetectedControllerIsAddedOnceByItsMac()
        {
            using (var model = new KpModel())
            {
                var info = new InfoKP { TypeController = "MP-04.02" };
                info.ParamIP[0].MAC = "00:1a:2b:3c:4d:5e ";
                info.ParamIP[0].NetIPs.Add("192.0.2.40");
                var kp = model.Workspace.AddDetectedController(null, info, new SectParamIP());

                Assert.IsType<ControllerMP04>(kp);
                Assert.True(kp.Agent.Channel.IsDirect());
                Assert.Equal(new[] { "МП-04 (00:1A:2B:3C:4D:5E)", "00:1A:2B:3C:4D:5E" }, new[] { kp.Name, kp.Config.MACAddress });
                var lan1 = LogicNetwork.GetInterfaces(kp.InterfacesLan().First(), KitNumber.FirstDevice);
                Assert.Contains(lan1.Settings, ip => ip.Host == "192.0.2.40" && ip.Netmask == "255.255.255.0");

                Assert.Same(kp, model.Workspace.AddDetectedController(null, info, new SectParamIP()));
                Assert.Single(model.Workspace.Controllers().OfType<ControllerMP04>());
            }
        }
    }
}
