using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.Model.KP;
using Melnoro.Tests.Import;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    public partial class ControllerWindowTests
    {
        /// <summary> The archive imported by the import tool's plan into the OPC DA stand-in server under a new configuration. </summary>
        private static NewConfigDescriptor ImportIntoOpc(MergePlanTests.Server server, string archive)
        {
            File.Copy(archive, server.Archive, true);
            var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", server.Archive, 1);
            var plan = MergePlanTests.Build(config, server.Dictionary, server.Space);
            var listener = new MergePlanTests.Listener();
            Assert.True(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(plan, config.ChannelItemId), string.Join("\n", listener.Errors));
            return config;
        }

        /// <summary> A second plan of the same archive finds no changes on the server. </summary>
        private static void AssertSecondImportFindsNoChanges(MergePlanTests.Server server, NewConfigDescriptor config)
        {
            var plan = new MergePlan(config, server.Dictionary, server.Space);
            Assert.True(plan.BuildMergePlan());
            Assert.Equal(ChangesLevel.NoChanges, plan.Level);
        }

        /// <summary>
        /// The OPC import of the configurator's own archive: an МП-04 given its centre by the configuration diagnostics'
        /// fix, with a meter on RS-485 (telemechanics and metering on, its KI/KU), exported as the controller window
        /// exports it, is imported by the import tool's plan into the OPC DA stand-in: its KPZT (the centre's common
        /// address), its two own TS inputs, the meter with its energy channels and coefficients, the IU port and device with the measurements'
        /// IEC addresses for the centre; a second import finds no changes.
        /// </summary>
        [Fact]
        public void ExportedArchiveOfAnMp04WithItsCentreAndMeterIsImportedIntoTheOpcServer()
        {
            SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Service.ServiceViewModel>().ConfigurationDiagnosticsCommand.Execute(null);
            var diagnostics = _shown.OfType<Melnoro.ViewModel.Diagnostics.DiagnosticsViewModel>().Single();
            Assert.True(SpinWait.SpinUntil(() => diagnostics.CurrentProblems.Any(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels), 30000), diagnostics.MessageView);
            diagnostics.CurrentProblems.Single(p => p.Type == Melnoro.Model.Services.Diagnostics.ProblemType.NoChannels).DefaultFix.FixCommand.Execute(null);
            Assert.Single(Kp.Channels.Centers).ASDU = 5;
            var meter = (Melnoro.Model.KP.Task.Meter)AddFromPort("Интерфейс RS485-2", "Устройство ИУ");
            meter.UseTelemechanics = true;
            meter.UseAccounting = true;
            meter.KI_CFG = 120;
            meter.KU_CFG = 60;
            var ua = Convert.ToInt32(meter.InputOutputs().Single(io => io.Object.Definition.Name == "Ua").AddressByNumber(0)?.Value);
            var archive = ExportArchive();

            using (var server = new MergePlanTests.Server())
            {
                var config = ImportIntoOpc(server, archive);

                var kp = server.Kp;
                Assert.Equal(5, Convert.ToInt32(kp.Properties[(int)OPCBase.PropertyType.TD_KPZT]));
                Assert.Equal(new[] { 1, 2 }, kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.REFERENCE).Children.Select(c => c.Number));
                var opcMeter = kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.IU);
                Assert.Equal(new[] { 1, 2, 3, 4 }, opcMeter.Children.Select(c => c.Number));
                Assert.Equal(120.0, Convert.ToDouble(opcMeter.Properties[(int)OPCBase.PropertyType.UO_UCHET_MI_COEF_TT]));
                Assert.Equal(60.0, Convert.ToDouble(opcMeter.Properties[(int)OPCBase.PropertyType.UO_UCHET_MI_COEF_TN]));
                var port = kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.Stuff && c.Name.StartsWith("Порт_ИУ"));
                Assert.Equal(9600, Convert.ToInt32(port.Properties[(int)OPCBase.PropertyType.FieldBaudIVK]));
                var iu = kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.Stuff && c != port);
                Assert.NotEqual(0, ua);
                Assert.Equal(ua, Convert.ToInt32(iu.Children.Single(c => c.Name == "Ua").Children.Single().Properties[(int)OPCBase.PropertyType.IecAddressMain]));

                AssertSecondImportFindsNoChanges(server, config);
            }
        }
    }
}
