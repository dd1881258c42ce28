using System;
using System.IO;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class CfgRoundTripTests
    {
        /// <summary>
        /// A QNX controller (MP-04) written to its files (ModelConverterQnx.FromModel) and read back from them into
        /// a second MP-04 (ModelConverterQnx.ToModel, the cache as the controller's files): no load problem, and
        /// the values the files carry (accsrv.ini storage depths and sizes, link.ini log size) equal.
        /// </summary>
        [Fact]
        public void QnxControllerReadsBackWhatWasWritten()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnoro-qnxrt-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var model = new KpModel())
                {
                    var kp = model.AddMp04();
                    kp.Storage.DayStorageDeep = 45;
                    kp.Storage.MonthStorageDeep = 7;
                    kp.Storage.YearStorageDeep = 3;
                    kp.Storage.ArchiveStorageSize = 50;
                    kp.Storage.LogStorageSize = 9;
                    kp.Log.MaxSize = 4;
                    new ModelConverterQnx().FromModel(dir, kp, KP_HotReserveType.None, out _, out _, FilterConfigurationAddresses.All);
                    Assert.Empty(kp.CfgSaveProblems);

                    var read = model.AddMp04();
                    new ModelConverterQnx().ToModel(read, dir);

                    Assert.Empty(read.CfgLoadProblems);
                    Assert.Equal(kp.Name, read.Name);
                    Assert.Equal(new[] { 45, 7, 3, 50, 9 }, new[] { read.Storage.DayStorageDeep, read.Storage.MonthStorageDeep, read.Storage.YearStorageDeep, read.Storage.ArchiveStorageSize, read.Storage.LogStorageSize });
                    Assert.Equal(4, read.Log.MaxSize);
                }
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
