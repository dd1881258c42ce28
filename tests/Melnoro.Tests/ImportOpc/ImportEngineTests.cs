using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.ImportExport;
using Melnoro.Tests.Dictionaries;
using Melnoro.Tests.Import;
using OPCBase;
using Xunit;

namespace Melnoro.Tests.ImportOpc
{
    /// <summary>
    /// MergePlan.BuildMergePlan(config controller, server controller): the server controller read
    /// from lib.xml must say which control centre it serves; without it no plan is built and the
    /// reason is in Errors.
    /// </summary>
    [Collection("OPC DA space")]
    public class ImportEngineTests
    {
        [Fact]
        public void NoPlanWithoutCenterIndexOfServerController()
        {
            using (var shipped = new ShippedDictionary())
            {
                var grid = new Grid.DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                grid.Load();
                var dictionary = grid.PluginsDictionary;
                var root = new OPCBase.Object(1, 1, "Адресное пространство", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Root, 0), null);
                var channel = new OPCBase.Object(2, 1, "Канал_1", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.Channel, 1), root);
                var kp = new OPCBase.Object(3, 7, "КП_7", "", null, new List<IProperty>(), dictionary.GetObjectByType(ObjectType.KP, 1), channel);
                var controller = new SmallObject { DefinitionId = 200020, Links = new List<SmallLink>(), Properties = new List<SmallProperty>() };

                var plan = new MergePlan(new NewConfigDescriptor("Канал_1.КП_7", "Канал_1", "КП_7", "kp7.zip", 1), grid, null);
                Assert.False(plan.BuildMergePlan(controller, kp));
                Assert.Null(plan.Plan);
                Assert.Equal(Melnoro.Import.OPC.Model.Properties.Resources.CenterIndexDetectFailed, plan.Errors.Single());
                Assert.StartsWith("Не удается определить номер центра", plan.Errors.Single());
            }
        }

        /// <summary>
        /// A controller with a meter on an RS-485 port, as the configurator exports it: the meter's agent (ИУ) links
        /// the IU device (telemechanics and metering on, a phase measurement with its IEC address) and its IU channel
        /// (port 3 and its line settings). The engine reports the new config; its plan, applied to the OPC DA
        /// stand-in, gives the controller the IU group, the port with its settings, the IU device on that port with
        /// the measurement and its IEC address, the accounting group and the meter with its energy channels.
        /// </summary>
        [Fact]
        public void IuPortAndMeterOfTheControllerReachTheServer()
        {
            using (var server = new MergePlanTests.Server())
            {
                var device = new SmallObject
                {
                    DefinitionId = (int)Grid.ObjectConsts.DeviceIU,
                    // its phase voltage measurement (Ua): its IEC address for centre 0 and its address in the device
                    Links = new List<SmallLink> { new SmallLink { Type = Grid.Relation.Contains, To = new SmallObject { DefinitionId = 21001, Properties = new List<SmallProperty>
                    {
                        new SmallProperty { Type = Grid.PropertyType.AddressObjInf1, IntValue = 4101 },
                        new SmallProperty { Type = Grid.PropertyType.IntAddrInOut, StringValue = "13|40" },
                    } } } },
                    Properties = new List<SmallProperty>
                    {
                        new SmallProperty { Type = Grid.PropertyType.UseTelemechanics, BoolValue = true },
                        new SmallProperty { Type = Grid.PropertyType.UseAccounting, BoolValue = true },
                        new SmallProperty { Type = Grid.PropertyType.KI_Numerator, IntValue = 600 },
                        new SmallProperty { Type = Grid.PropertyType.KI_Denominator, IntValue = 5 },
                        new SmallProperty { Type = Grid.PropertyType.KU_Numerator, IntValue = 6000 },
                        new SmallProperty { Type = Grid.PropertyType.KU_Denominator, IntValue = 100 },
                    },
                };
                var channel = new SmallObject
                {
                    DefinitionId = 239880,
                    Properties = new List<SmallProperty>
                    {
                        new SmallProperty { Type = Grid.PropertyType.ChannelIU_ComId, IntValue = 3 },
                        new SmallProperty { Type = Grid.PropertyType.ChannelIU_Baudrate, IntValue = 19200 },
                        new SmallProperty { Type = Grid.PropertyType.ChannelIU_DataBits, IntValue = 8 },
                        new SmallProperty { Type = Grid.PropertyType.ChannelIU_StopBits, IntValue = 2 },
                        new SmallProperty { Type = Grid.PropertyType.ChannelIU_Parity, StringValue = "E" },
                    },
                };
                var controller = MergePlanTests.Controller(5);
                controller.Links.Add(new SmallLink { Type = Grid.Relation.Contains, To = new SmallObject
                {
                    DefinitionId = 210021,
                    Links = new List<SmallLink> { new SmallLink { Type = Grid.Relation.Attach, To = device }, new SmallLink { Type = Grid.Relation.Contains, To = channel } },
                    Properties = new List<SmallProperty>(),
                } });
                TreeConverter.SaveToArchive(controller, "config.dat", server.Archive);
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", server.Archive, 1);

                var engine = new Engine(server.Dictionary, server.Space);
                var changed = new System.Collections.Concurrent.BlockingCollection<NewConfigDescriptor>();
                engine.ConfigChanged += (o, e) => changed.Add(e.ConfigDescriptor);
                engine.Run();
                try
                {
                    // As ConfigMonitor hands a new config on to the OpcMonitor.
                    typeof(OpcMonitor).GetMethod("OnConfigChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(engine.Monitor, new object[] { this, new NewConfigEventArgs(config) });
                    Assert.True(changed.TryTake(out var rated, 30000), "the new config was not reported");
                    Assert.Equal(ChangesLevel.UnsafeChanges, rated.Level);
                }
                finally
                {
                    engine.Stop();
                }
                // As the manual import applies it (ExecuteMergePlanViewModel).
                var plan = new MergePlan(config, server.Dictionary, server.Space);
                Assert.True(plan.BuildMergePlan());
                Assert.True(plan.Plan != null, string.Join("\n", plan.Errors));
                var listener = new MergePlanTests.Listener();
                Assert.True(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(plan, config.ChannelItemId), string.Join("\n", listener.Errors));

                var kp = server.Kp;
                Assert.Contains(kp.Children, c => c.Type == (int)ObjectType.GO && c.UserId == 5);
                Assert.Contains(kp.Children, c => c.Type == (int)ObjectType.GO && c.UserId == 13);
                var port = kp.Children.Single(c => c.Type == (int)ObjectType.Stuff && c.Name.StartsWith("Порт_ИУ"));
                Assert.Equal("Порт_ИУ_03", port.Name);
                Assert.Equal(19200, Convert.ToInt32(port.Properties[(int)PropertyType.FieldBaudIVK]));
                Assert.Equal(8, Convert.ToInt32(port.Properties[(int)PropertyType.FieldBitNum]));
                Assert.Equal(2, Convert.ToInt32(port.Properties[(int)PropertyType.FieldStopBits]));
                Assert.Equal("E", port.Properties[(int)PropertyType.FieldParity]);
                var iu = kp.Children.Single(c => c.Type == (int)ObjectType.Stuff && c != port);
                Assert.Equal("Устройство_ИУ_001", iu.Name);
                Assert.Equal(3, Convert.ToInt32(iu.Properties[(int)PropertyType.ConfigIecNumberObject]));
                var ua = iu.Children.Single(c => c.Name == "Ua").Children.Single();
                Assert.Equal(4101, Convert.ToInt32(ua.Properties[(int)PropertyType.IecAddressMain]));
                Assert.Equal("40", ua.Properties[(int)PropertyType.ConfigParamAddress]);
                Assert.Equal("13", ua.Properties[(int)PropertyType.ConfigParamAddressEx]);
                var meter = kp.Children.Single(c => c.Type == (int)ObjectType.IU);
                Assert.Equal(new[] { 1, 2, 3, 4 }, meter.Children.Select(c => c.Number));
                Assert.Equal(120.0, Convert.ToDouble(meter.Properties[(int)PropertyType.UO_UCHET_MI_COEF_TT]));
                Assert.Equal(60.0, Convert.ToDouble(meter.Properties[(int)PropertyType.UO_UCHET_MI_COEF_TN]));
            }
        }
    }
}
