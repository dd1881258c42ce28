using System;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class UserModemFileTests
    {
        /// <summary>
        /// A QNX controller (MP-04 on V14) whose IEC 101 centre's link.ini section names a user modem command file
        /// (CurrentModem_1.mdm, as Modem.Update names a user set), the file beside it in /TM: read back
        /// (ModelConverterQnx.ToModel), the centre has the user modem with the file's commands.
        /// </summary>
        [Fact]
        public void LinkIniNamingAUserModemFileReadsItBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-usermodem-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.SoftwareType = KP_Software.Version_14xx;
                    kp.Channels.CreateChannelMain(model.Workspace, ProtocolChannelQnx.IEC101);
                    CfgRoundTripTests.PutOnController(dir, new ModelConverterQnx().FromModel(dir + "-cache", kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All));
                    var link = Path.Combine(dir, "TM", "link.ini");
                    var text = File.ReadAllText(link);
                    File.WriteAllText(link, text.Insert(text.IndexOf('\n', text.IndexOf("LogicalType=4", StringComparison.Ordinal)) + 1, "ModemCommandFile=CurrentModem_1.mdm\n"));
                    File.WriteAllText(Path.Combine(dir, "TM", "CurrentModem_1.mdm"), "[Main]\nL0=ATZ\nL1=AT&F0\n");

                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    new ModelConverterQnx().ToModel(read, dir);

                    Assert.Empty(read.CfgLoadProblems);
                    var centre = Assert.Single(read.Channels.Centers.OfType<Melnoro.Model.KP.Channels.ChannelPU_101>());
                    Assert.Equal(ModemType.UserSet, centre.ModemType);
                    Assert.Equal(new[] { "L0=ATZ", "L1=AT&F0" }, centre.Modem.GetCommandList(ModemCommandFile.SelectModem, ModemType.UserSet));
                }
            }
            finally
            {
                foreach (var d in new[] { dir, dir + "-cache" })
                    if (Directory.Exists(d)) Directory.Delete(d, true);
            }
        }
    }
}
