using System;
using System.Linq;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Tests.Import;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary> The OPC import of a КПР-01М's config archive. </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The config archive of a КПР-01М with its IEC 104 centre (ASDU 12) and a meter on its RS-485 port, imported by the
        /// import tool's plan into a server whose КП is of the КПР-01М's type (TMIU_KPMR01): the КП gets the centre's ASDU
        /// (KPZT), the meter and the КПР-01М's own TS inputs (Melnoro.Import.OPC.Model AddBuiltInKprTS: the signals group, GO 6, with an output
        /// group, GO 7, for each of its eight inputs by its number); a second import finds no changes.
        /// </summary>
        [Fact]
        public void ArchiveOfAKprWithItsCentreAndMeterIsImportedIntoTheOpcServersKpr()
        {
            var kpr = AddIecControllerOf(Grid.ObjectConsts.MelnoroControllerKPR01M);
            var meter = (Melnoro.Model.KP.Task.Meter)AddFromPort("Интерфейс RS485-2", "Устройство ИУ", kpr);
            meter.UseTelemechanics = true;
            meter.UseAccounting = true;
            Assert.Single(kpr.Channels.Centers).ASDU = 12;
            var archive = ExportArchive();

            using (var server = new MergePlanTests.Server())
            {
                server.Kp.UserId = (int)Grid.ObjectConsts.TMIU_KPMR01;
                var config = ImportIntoOpc(server, archive);

                Assert.Equal(12, Convert.ToInt32(server.Kp.Properties[(int)OPCBase.PropertyType.TD_KPZT]));
                Assert.Single(server.Kp.Children, c => c.Type == (int)OPCBase.ObjectType.IU);
                var signals = server.Kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.GO && c.UserId == 6);
                Assert.Equal(Enumerable.Range(1, 8), signals.Children.Select(c => c.Number));

                AssertSecondImportFindsNoChanges(server, config);
            }
        }
    }
}
