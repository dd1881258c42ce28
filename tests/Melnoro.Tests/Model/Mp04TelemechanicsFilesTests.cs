using System;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.TM;
using Melnoro.Logic.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class Mp04TelemechanicsFilesTests
    {
        /// <summary>
        /// An МП-04's telemechanics files (udmp2.uf: m_mp_0.0.csv, the modules' m_ts/m_ti files and devs.0.csv, written by
        /// ModelConverterQnx.FromModel and read back by ToModel into a fresh МП-04): its own TS inputs, one
        /// active with a description and one not, a TS module's input inversion and measuring period and a TIT module
        /// input's sensor type come back.
        /// </summary>
        [Fact]
        public void OwnInputsAndModuleInputSettingsComeBackFromTheFiles()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-mptm-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    // the software line V14, whose file set holds udmp2.uf
                    kp.SoftwareType = KP_Software.Version_14xx;
                    var own = kp.InputsTS_KP().ToArray();
                    own[0].Description = "Дверь шкафа";
                    own[1].Activity = false;
                    var ts = kp.TM.ModuleTSbyDevnum(1, true).InputsTS().First();
                    ts.Inversion = true;
                    ts.PeriodMeasure = 7;
                    kp.TM.ModuleTITbyDevnum(2, true).AnalogInputs().First().OutputRangeOfSensor = ESensor.sen_4_20;
                    CfgRoundTripTests.PutOnController(dir + "-kp", new ModelConverterQnx().FromModel(dir, kp, KP_HotReserveType.MainController, out _, out _, FilterConfigurationAddresses.All));

                    Assert.Empty(kp.CfgSaveProblems);
                    var read = model.AddMp04();
                    read.SoftwareType = KP_Software.Version_14xx;
                    new ModelConverterQnx().ToModel(read, dir + "-kp", _ => { });
                    Assert.Empty(read.CfgLoadProblems);
                    Assert.Equal(new object[] { true, "Дверь шкафа", false }, new object[] { read.InputsTS_KP().First().Activity, read.InputsTS_KP().First().Description, read.InputsTS_KP().Last().Activity });
                    var readTs = read.TM.ModuleTSbyDevnum(1, false).InputsTS().First();
                    Assert.Equal(new object[] { true, 7 }, new object[] { readTs.Inversion, readTs.PeriodMeasure });
                    Assert.Equal(ESensor.sen_4_20, read.TM.ModuleTITbyDevnum(2, false).AnalogInputs().First().OutputRangeOfSensor);
                }
            }
            finally
            {
                foreach (var d in new[] { dir, dir + "-kp" })
                    if (Directory.Exists(d)) Directory.Delete(d, true);
            }
        }
    }
}
