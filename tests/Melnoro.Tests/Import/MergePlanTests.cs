using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using AddressSpaceStorage.Xml;
using Grid;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.ImportExport;
using Melnoro.Tests.Dictionaries;
using OPC;
using Xunit;

namespace Melnoro.Tests.Import
{
    /// <summary>
    /// The OPC import's merge plan against the OPC DA stand-in (stubs/OpcDa), whose runtime object
    /// the setting OpcRuntimeType names: a controller's config archive (TreeConverter.SaveToArchive)
    /// is compared with the controller the server has, rated and applied.
    /// </summary>
    [Collection("OPC DA space")]
    public class MergePlanTests
    {
        [Fact]
        public void PlanFromConfigArchiveIsAppliedToTheServer()
        {
            using (var shipped = new ShippedDictionary())
            using (new StandInRuntime())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, "AddressSpaceNG.xml"));
                var space = new Grid.AddressSpace(dictionary, new ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
                var archive = Path.Combine(shipped.Folder, "КП_07.pcca");
                TreeConverter.SaveToArchive(Controller(5), "config.dat", archive);

                // The server: channel Канал_1 with the controller КП_07 serving centre 0.
                foreach (var p in dictionary.PluginsDictionary.PropertiesDefinition.Values)
                    OpcDaSpace.PropertyNames[p.ID] = p.Name;
                var channel = OpcDaSpace.Add(OpcDaSpace.Root, "Канал_1", (int)OPCBase.ObjectType.Channel, 1, 1);
                var kp = OpcDaSpace.Add(channel, "КП_07", (int)OPCBase.ObjectType.TMIU, (int)ObjectConsts.TMIU_MP04, 7);
                OpcDaSpace.SetValue(kp, 9721, 0);

                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);
                var plan = Build(config, dictionary, space);
                // The server's controller lacks the groups and properties of the config: unsafe.
                Assert.Equal(ChangesLevel.UnsafeChanges, plan.Level);
                Assert.Equal(Force.Crc32.Crc32Algorithm.Compute(File.ReadAllBytes(archive)), BitConverter.ToUInt32(plan.Crc, 0));
                var listener = new Listener();
                Assert.True(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(plan, config.ChannelItemId), string.Join("\n", listener.Errors));
                // The drivers were stopped for the unsafe plan and started again.
                Assert.Contains(Melnoro.Import.OPC.Model.Properties.Resources.StoppingOpcDrivers, listener.States);
                Assert.True(OpcDaSpace.Running);

                // Read back: the controller has the groups and the values of the config.
                Assert.Equal(new[] { 1, 3 }, kp.Children.Where(c => c.Type == (int)OPCBase.ObjectType.GO).Select(c => c.UserId).OrderBy(i => i));
                Assert.Equal(5, Convert.ToInt32(kp.Properties[(int)OPCBase.PropertyType.TD_KPZT]));
                Assert.Equal(0, Convert.ToInt32(kp.Properties[9721]));
                var soe = kp.Children.Single(c => c.UserId == 1);
                Assert.Equal("IEC60870", soe.Properties[(int)OPCBase.PropertyType.TD_FORMAT_TIME]);

                // The same config again: nothing to do.
                Assert.Equal(ChangesLevel.NoChanges, Build(config, dictionary, space).Level);

                // The server's controller no longer marked as imported (PK_IS_TEMPLATE, a writable
                // property): the mark is a safe change, applied with the drivers running.
                OpcDaSpace.SetValue(kp, (int)OPCBase.PropertyType.PK_IS_TEMPLATE, 0);
                plan = Build(config, dictionary, space);
                Assert.Equal(ChangesLevel.SafeChanges, plan.Level);
                Assert.Equal(ImportAction.Replace, plan.Plan[OPCBase.PropertyType.PK_IS_TEMPLATE].Action);
                listener = new Listener();
                Assert.True(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(plan, config.ChannelItemId), string.Join("\n", listener.Errors));
                Assert.DoesNotContain(Melnoro.Import.OPC.Model.Properties.Resources.StoppingOpcDrivers, listener.States);
                Assert.Equal(1, Convert.ToInt32(kp.Properties[(int)OPCBase.PropertyType.PK_IS_TEMPLATE]));
                Assert.Equal(2, kp.Children.Count);
                storage.Close();
            }
        }

        static MergePlan Build(NewConfigDescriptor config, IDictionary dictionary, IAddressSpace space)
        {
            var plan = new MergePlan(config, dictionary, space);
            Assert.True(plan.BuildMergePlan());
            Assert.True(plan.Plan != null, string.Join("\n", plan.Errors));
            return plan;
        }

        sealed class Listener : MergePlanProcessor.IListener
        {
            public readonly List<string> States = new List<string>();
            public readonly List<string> Errors = new List<string>();
            public void OnStateChanged(string state) { States.Add(state); }
            public void OnProgressChanged(int objectsProcessed, int objectsCount) { }
            public void OnError(string message, Exception e) { Errors.Add(message + " " + e); }
        }

        /// <summary>
        /// A controller МП-04 as the configurator exports it: linked to its control centre 0 (in use,
        /// KPZT code <paramref name="kpzt"/>).
        /// </summary>
        static SmallObject Controller(int kpzt)
        {
            var center = new SmallObject
            {
                DefinitionId = (int)ObjectConsts.MelnoroCenterMP_CP_USPD,
                Properties = new List<SmallProperty>
                {
                    new SmallProperty { Type = PropertyType.NA_SS, IntValue = 0 },
                    new SmallProperty { Type = PropertyType.TI_SERVER_USING, IntValue = 0 },
                    new SmallProperty { Type = PropertyType.TPARAM_NOM_HVCODE, IntValue = kpzt },
                },
            };
            var toCenter = new SmallObject { DefinitionId = 200146, Links = new List<SmallLink> { new SmallLink { Type = Relation.Contains, To = center } } };
            return new SmallObject
            {
                DefinitionId = (int)ObjectConsts.MelnoroControllerMP04,
                Links = new List<SmallLink> { new SmallLink { Type = Relation.Contains, To = toCenter } },
                Properties = new List<SmallProperty>(),
            };
        }

        /// <summary>Points 002's setting OpcRuntimeType at the OPC DA stand-in for a test; an empty server tree.</summary>
        internal sealed class StandInRuntime : IDisposable
        {
            readonly ApplicationSettingsBase _settings;

            public StandInRuntime()
            {
                var type = typeof(MergePlan).Assembly.GetType("Melnoro.Import.OPC.Model.Properties.Settings");
                _settings = (ApplicationSettingsBase)type.GetProperty("Default").GetValue(null);
                _settings["OpcRuntimeType"] = "OPCServerEx.OPCRuntimeClass, OpcDa";
                OpcDaSpace.Clear();
            }

            public void Dispose()
            {
                _settings["OpcRuntimeType"] = string.Empty;
                OpcDaSpace.Clear();
            }
        }
    }
}
