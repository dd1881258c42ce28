using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.ImportExport;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Tests.Import;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary> A КП400 CP2's meter (AddCp2) and the OPC import of its config archive. </summary>
    public partial class ControllerWindowTests
    {
        /// <summary> The IU device the add dialog of the CP2's second RS-485 port offers, added there (AddFromPort), with the ratios KI 60, KU 110. </summary>
        private Meter AddMeterToCp2()
        {
            var meter = Assert.IsType<Meter>(AddFromPort("Интерфейс RS485-2", "Устройство ИУ", AddCp2().ControllerAgent.Physical));
            meter.KI_CFG = 60;
            meter.KU_CFG = 110;
            return meter;
        }

        /// <summary> The window's controller exported to a config archive (.pcca) as ConfigArchiveIsExportedAsTheImportReadsIt exports it: the archive's path. </summary>
        private string ExportArchive()
        {
            var archive = Path.Combine(_dir, "kp");
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                ((Microsoft.Win32.FileDialog)dialog).FilterIndex = 1;
                ((Microsoft.Win32.FileDialog)dialog).FileName = archive;
                return true;
            }));
            try
            {
                Config.ExportCommand.Execute(null);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
            }
            return archive + ".pcca";
        }

        /// <summary>
        /// A meter put on the CP2's RS-485 port from its add dialog is a meter (its IU agent, AgentMeter) with its ratios
        /// and its phase measurements, and the CP2's config archive holds it with them.
        /// </summary>
        [Fact]
        public void MeterPutOnACp2sRs485PortIsAMeterInItsArchive()
        {
            var meter = AddMeterToCp2();
            Assert.IsType<AgentMeter>(meter.Agent);
            Assert.Equal(new[] { "Ua", "Ub", "Uc", "Ia", "Ib", "Ic" }, meter.InputOutputs().Select(io => io.Object.Definition.Name));

            var read = TreeConverter.LoadFromArchiveFile(ExportArchive(), out _, false);
            Assert.Equal((int)Grid.ObjectConsts.MelnoroControllerCP201, read.DefinitionId);
            Func<SmallObject, IEnumerable<SmallObject>> tree = null;
            tree = o => new[] { o }.Concat((o.Links ?? new List<SmallLink>()).SelectMany(l => tree(l.To)));
            var device = tree(read).Single(o => o.DefinitionId == (int)Grid.ObjectConsts.DeviceIU);
            Assert.Equal(60, device.Get(Grid.PropertyType.KI_Numerator, 0));
            Assert.Equal(110, device.Get(Grid.PropertyType.KU_Numerator, 0));
            Assert.Equal(6, device.Links.Count(l => l.To.DefinitionId >= 21001 && l.To.DefinitionId <= 21006));
            Assert.Contains(tree(read), o => o.Links != null && o.Links.Any(l => l.To == device) && o.DefinitionId == 210021);
        }

        /// <summary>
        /// The config archive of a named CP2 with a TCP centre (ASDU 12) and a meter with telemechanics and metering on,
        /// and a TS2, a TU, a TIT, a TS3, a TII2 and a TI subblock (the TIT2 subblock's software version set to 72), imported by the import tool's
        /// plan into a server whose КП is of the CP2's type (TMIU_CP2): the КП gets the centre's ASDU (KPZT), the meter with its
        /// ratios, the CP2's own TS inputs and the subblocks with their inputs and outputs (Melnoro.Import.OPC.Model's CP2 converters); a second
        /// import finds no changes.
        /// </summary>
        [Fact]
        public void ArchiveOfACp2WithItsCentreAndMeterIsImportedIntoTheOpcServersCp2()
        {
            var meter = AddMeterToCp2();
            meter.UseTelemechanics = true;
            meter.UseAccounting = true;
            var cp2 = Config.SelectedController;
            cp2.Name = "КП400 Сосновка";
            cp2.Channels.CreateChannelMain(SimpleIoc.Default.GetInstance<Workspace>(), Melnoro.IKPBasis.KP.ProtocolChannelQnx.TCP118);
            Assert.Single(cp2.Channels.Centers).ASDU = 12;
            var added = AddSubblocks((ControllerCP2)cp2, "Субблок ТС2", "Субблок ТУ", "Субблок ТИТ", "Субблок ТС3", "Субблок ТИИ2", "Субблок ТИ");
            ((SubblocTIT)added[2]).Version = 72;
            var archive = ExportArchive();

            using (var server = new MergePlanTests.Server())
            {
                server.Kp.UserId = (int)Grid.ObjectConsts.TMIU_CP2;
                var config = ImportIntoOpc(server, archive);

                Assert.Equal(12, Convert.ToInt32(server.Kp.Properties[(int)OPCBase.PropertyType.TD_KPZT]));
                var opcMeter = server.Kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.IU);
                Assert.Equal(60.0, Convert.ToDouble(opcMeter.Properties[(int)OPCBase.PropertyType.UO_UCHET_MI_COEF_TT]));
                Assert.Equal(110.0, Convert.ToDouble(opcMeter.Properties[(int)OPCBase.PropertyType.UO_UCHET_MI_COEF_TN]));
                // the CP2's own three TS inputs, each its reserve signal (GO 12) by its number
                Assert.Equal(new[] { 1, 2, 3 }, server.Kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.GO && c.UserId == 11).Children.Select(c => c.Number));
                var subblocks = server.Kp.Children.Where(c => c.Type == (int)OPCBase.ObjectType.TASK_CP2_SUBBLOCK).ToDictionary(c => c.UserId);
                // their user ids (Melnoro.Import.OPC.Model GblclsNode): TU 1, TS2 2, TS3 3, TIT2 5, TII 6; version 72 turns the TIT2's form N on, BOARD_U not
                Assert.Equal(new[] { 1, 2, 3, 5, 6 }, subblocks.Keys.OrderBy(k => k));
                Assert.Equal(new[] { 64, 6, 64, 48, 31 }, new[] { 2, 1, 3, 5, 6 }.Select(k => subblocks[k].Children.Count));
                // the TI subblock, a module (user id 1) numbered as the subblock, with its 64 inputs
                var ti = server.Kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.Module && c.UserId == 1);
                Assert.Equal(new[] { 1, 64 }, new[] { ti.Number, ti.Children.Count });
                Assert.Equal(1, Convert.ToInt32(subblocks[5].Properties[(int)OPCBase.PropertyType.SUBBLOCK_CONVERTION_FORM_N]));
                Assert.Equal(0, Convert.ToInt32(subblocks[5].Properties[(int)OPCBase.PropertyType.SUBBLOCK_CONVERTION_FORM_BOARD_U]));

                AssertSecondImportFindsNoChanges(server, config);
            }
        }
    }
}
