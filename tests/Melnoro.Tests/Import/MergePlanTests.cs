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
            using (var server = new Server())
            {
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;
                var kp = server.Kp;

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
            }
        }

        [Fact]
        public void ControllerGroupsAndTiiInputsReachTheServer()
        {
            using (var server = new Server())
            {
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;
                var kp = server.Kp;
                // The controller with the remote control key, a hot reserve partner and a TII input.
                var controller = Controller(5);
                controller.Properties.Add(new SmallProperty { Type = PropertyType.TD_SVOIMI_SIL_VKL, BoolValue = true });
                controller.Properties.Add(new SmallProperty { Type = PropertyType.TI_OASDU_GORQ, BoolValue = true });
                controller.Links.Add(new SmallLink { Type = Relation.Contains, To = new SmallObject
                {
                    DefinitionId = (int)ObjectConsts.MelnoroHotReserve,
                    Properties = new List<SmallProperty> { new SmallProperty { Type = PropertyType.TD_KP_UDP_ADR, StringValue = "192.0.2.7" } },
                } });
                controller.Links.Add(new SmallLink { Type = Relation.Contains, To = new SmallObject
                {
                    DefinitionId = 200080,
                    Properties = new List<SmallProperty>
                    {
                        new SmallProperty { Type = PropertyType.ObjectNumber, IntValue = 3 },
                        new SmallProperty { Type = PropertyType.TD_PULSE_PER_SECS, IntValue = 5 },
                        new SmallProperty { Type = PropertyType.TD_CHANNEL_NUMBER, IntValue = 2 },
                        new SmallProperty { Type = PropertyType.PK_DESCRIPTION, StringValue = "Счётчик 1" },
                    },
                } });
                TreeConverter.SaveToArchive(controller, "config.dat", archive);
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);
                var listener = new Listener();
                Assert.True(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(Build(config, dictionary, space), config.ChannelItemId), string.Join("\n", listener.Errors));

                Assert.Equal(new[] { 1, 2, 3, 4 }, kp.Children.Where(c => c.Type == (int)OPCBase.ObjectType.GO).Select(c => c.UserId).OrderBy(i => i));
                var reserve = kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.GO && c.UserId == 4);
                Assert.Equal("192.0.2.7", reserve.Properties[(int)OPCBase.PropertyType.TS_MELNORO_KP_ADDRESSES]);
                var tii = kp.Children.Single(c => c.Type == (int)OPCBase.ObjectType.REFERENCE).Children.Single();
                Assert.Equal((int)ObjectConsts.ITEM_TII, tii.UserId);
                Assert.Equal(3, tii.Number);
                // The pulse interval in seconds goes to the server in milliseconds.
                Assert.Equal(5000, Convert.ToInt32(tii.Properties[(int)OPCBase.PropertyType.MILLT_INTERVAL]));
                Assert.Equal(2, Convert.ToInt32(tii.Properties[(int)OPCBase.PropertyType.NC_CHANNEL_NUMBER]));
                Assert.Equal("Счётчик 1", tii.Properties[(int)OPCBase.PropertyType.PK_COMMENT]);
            }
        }

        [Fact]
        public void BackgroundMergeAppliesASafeChange()
        {
            using (var server = new Server())
            {
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;
                var kp = server.Kp;
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);
                Assert.True(new MergePlanProcessor(CancellationToken.None, new Listener()).ApplyPlan(Build(config, dictionary, space), config.ChannelItemId));
                OpcDaSpace.SetValue(kp, (int)OPCBase.PropertyType.PK_IS_TEMPLATE, 0);

                var merge = new BackgroundMerge(dictionary, space);
                var completed = new System.Collections.Concurrent.BlockingCollection<MergeCompletedEventArgs>();
                merge.MergeCompleted += (o, e) => completed.Add(e);
                try
                {
                    merge.Push(config);
                    Assert.True(completed.TryTake(out var done, 30000), "no merge completed");
                    Assert.True(done.Success, string.Join("\n", done.ErrorMessages));
                    Assert.Same(config, done.Config);
                    Assert.Equal(ChangesLevel.SafeChanges, done.MergePlan.Level);
                    Assert.Equal(1, Convert.ToInt32(kp.Properties[(int)OPCBase.PropertyType.PK_IS_TEMPLATE]));
                }
                finally
                {
                    merge.Stop();
                }
            }
        }

        /// <summary>
        /// A safe change the server refuses to apply (each property change gives an error code): the background
        /// merge reports the failure with the server's refusal, not a success that marks the config processed.
        /// </summary>
        [Fact]
        public void ABackgroundMergeTheServerRefusesIsReportedAsFailed()
        {
            using (var server = new Server())
            {
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", server.Archive, 1);
                Assert.True(new MergePlanProcessor(CancellationToken.None, new Listener()).ApplyPlan(Build(config, server.Dictionary, server.Space), config.ChannelItemId));
                OpcDaSpace.SetValue(server.Kp, (int)OPCBase.PropertyType.PK_IS_TEMPLATE, 0);
                var settings = (ApplicationSettingsBase)typeof(MergePlan).Assembly.GetType("Melnoro.Import.OPC.Model.Properties.Settings").GetProperty("Default").GetValue(null);
                settings["OpcRuntimeType"] = typeof(PropertiesAreNotChanged).AssemblyQualifiedName;

                var merge = new BackgroundMerge(server.Dictionary, server.Space);
                var completed = new System.Collections.Concurrent.BlockingCollection<MergeCompletedEventArgs>();
                merge.MergeCompleted += (o, e) => completed.Add(e);
                try
                {
                    merge.Push(config);
                    Assert.True(completed.TryTake(out var done, 30000), "no merge completed");
                    Assert.Equal(ChangesLevel.SafeChanges, done.MergePlan.Level);
                    Assert.False(done.Success);
                    Assert.Contains(Melnoro.Import.OPC.Model.Properties.Resources.PropertyChangeFail, done.ErrorMessages);
                }
                finally
                {
                    merge.Stop();
                    settings["OpcRuntimeType"] = "OPCServerEx.OPCRuntimeClass, OpcDa";
                }
            }
        }

        /// <summary>The OPC DA stand-in whose server refuses every property change: SetPropertiesValueEx gives an error code for each.</summary>
        public sealed class PropertiesAreNotChanged : OPCServerEx.OPCRuntimeClass, OPCServerEx.OPCRuntime, OPCServerEx.IOPCRuntime
        {
            public new void SetPropertiesValueEx(int dwObjCount, object pdwObjIDs, object pdwDicCounts, object pdwDicIDs, object pvValues, out object ppErrors, out string pszError)
            {
                ppErrors = Enumerable.Repeat(unchecked((int)0x80070005), ((int[])pdwDicIDs).Length).ToArray();
                pszError = string.Empty;
            }
        }

        [Fact]
        public void AControllerOrChannelTheServerLacksIsReported()
        {
            using (var server = new Server())
            {
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;
                var kp = server.Kp;

                // The server cannot export a controller it does not have: no plan, the reason in Errors.
                var missing = new MergePlan(new NewConfigDescriptor("Канал_1.КП_09", "Подстанция", "КП Юг", archive, 1), dictionary, space);
                Assert.False(missing.BuildMergePlan());
                Assert.Null(missing.Plan);
                Assert.StartsWith(Melnoro.Import.OPC.Model.Properties.Resources.ExportOpcToXmlFailed, missing.Errors.Single());

                // A plan applied under a channel the server lacks: every object fails, nothing
                // changes, the drivers stopped for the unsafe plan run again.
                var plan = Build(new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1), dictionary, space);
                var listener = new Listener();
                Assert.False(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(plan, "Канал_2"));
                Assert.Equal(3, listener.Errors.Count);
                Assert.Equal(new[] { Melnoro.Import.OPC.Model.Properties.Resources.ImportCompletedWithErrors, Melnoro.Import.OPC.Model.Properties.Resources.StartingOpcDrivers },
                    listener.States.Skip(listener.States.Count - 2));
                Assert.True(OpcDaSpace.Running);
                Assert.Empty(kp.Children);
            }
        }

        /// <summary>
        /// An unsafe plan applied on a server whose drivers, stopped for it, do not start again (StartServer gives
        /// an error code): the import fails with that reported, not as completed, and the drivers stay stopped.
        /// </summary>
        [Fact]
        public void AnImportWhoseDriversDoNotStartAgainFails()
        {
            using (var server = new Server())
            {
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", server.Archive, 1);
                var plan = Build(config, server.Dictionary, server.Space);
                Assert.Equal(ChangesLevel.UnsafeChanges, plan.Level);
                var settings = (ApplicationSettingsBase)typeof(MergePlan).Assembly.GetType("Melnoro.Import.OPC.Model.Properties.Settings").GetProperty("Default").GetValue(null);
                settings["OpcRuntimeType"] = typeof(DriversDoNotStartAgain).AssemblyQualifiedName;
                try
                {
                    var listener = new Listener();
                    Assert.False(new MergePlanProcessor(CancellationToken.None, listener).ApplyPlan(plan, config.ChannelItemId));
                    Assert.False(OpcDaSpace.Running);
                    Assert.StartsWith(Melnoro.Import.OPC.Model.Properties.Resources.StartingOpcDrivers, listener.Errors.Single());
                    Assert.Equal(Melnoro.Import.OPC.Model.Properties.Resources.ImportStopped, listener.States.Last());
                }
                finally
                {
                    settings["OpcRuntimeType"] = "OPCServerEx.OPCRuntimeClass, OpcDa";
                }
            }
        }

        /// <summary>The OPC DA stand-in whose drivers, once stopped, do not start again: StartServer gives an error code.</summary>
        public sealed class DriversDoNotStartAgain : OPCServerEx.OPCRuntimeClass, OPCServerEx.OPCRuntime, OPCServerEx.IOPCRuntime
        {
            public new void StartServer(out int pdwError)
            {
                pdwError = 1;
            }
        }

        [Fact]
        public void EngineRatesANewConfigAndMarksAnUnchangedOneProcessed()
        {
            using (var server = new Server())
            {
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;

                var engine = new Engine(dictionary, space);
                var changed = new System.Collections.Concurrent.BlockingCollection<NewConfigDescriptor>();
                engine.ConfigChanged += (o, e) => changed.Add(e.ConfigDescriptor);
                engine.Run();
                try
                {
                    // As ConfigMonitor hands a new config on to the OpcMonitor.
                    var notify = typeof(OpcMonitor).GetMethod("OnConfigChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);
                    notify.Invoke(engine.Monitor, new object[] { this, new NewConfigEventArgs(config) });
                    Assert.True(changed.TryTake(out var rated, 30000), "the new config was not reported");
                    Assert.Same(config, rated);
                    Assert.Equal(ChangesLevel.UnsafeChanges, rated.Level);
                    Assert.False(File.Exists(archive + ".processed"));

                    // Once applied, the same config has no changes for this centre: marked processed, not reported.
                    Assert.True(new MergePlanProcessor(CancellationToken.None, new Listener()).ApplyPlan(Build(config, dictionary, space), config.ChannelItemId));
                    notify.Invoke(engine.Monitor, new object[] { this, new NewConfigEventArgs(new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1)) });
                    // the mark is read once written (the file shows before its checksum is in it)
                    Assert.True(SpinWait.SpinUntil(() => File.Exists(archive + ".processed") && new FileInfo(archive + ".processed").Length >= 4, 30000), "the unchanged config was not marked processed");
                    Assert.Equal(Force.Crc32.Crc32Algorithm.Compute(File.ReadAllBytes(archive)), BitConverter.ToUInt32(File.ReadAllBytes(archive + ".processed"), 0));
                    Assert.Empty(changed);
                }
                finally
                {
                    engine.Stop();
                }
            }
        }

        [Fact]
        public void AConfigWhosePlanFailsIsReportedNotMarkedProcessed()
        {
            using (var server = new Server())
            {
                var archive = server.Archive;
                // The server's controller does not say which centre it serves: no plan can be built.
                OpcDaSpace.SetValue(server.Kp, 9721, -1);
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);
                var plan = new MergePlan(config, server.Dictionary, server.Space);
                Assert.False(plan.BuildMergePlan());
                Assert.Equal(Melnoro.Import.OPC.Model.Properties.Resources.CenterIndexDetectFailed, plan.Errors.Single());

                var engine = new Engine(server.Dictionary, server.Space);
                var changed = new System.Collections.Concurrent.BlockingCollection<NewConfigDescriptor>();
                engine.ConfigChanged += (o, e) => changed.Add(e.ConfigDescriptor);
                engine.Run();
                try
                {
                    typeof(OpcMonitor).GetMethod("OnConfigChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(engine.Monitor, new object[] { this, new NewConfigEventArgs(config) });
                    Assert.True(changed.TryTake(out var rated, 30000), "the config was not reported");
                    Assert.Equal(ChangesLevel.UnsafeChanges, rated.Level);
                    Assert.False(File.Exists(archive + ".processed"));
                }
                finally
                {
                    engine.Stop();
                }
            }
        }

        [Fact]
        public void TheEventLogGroupOfThePlanShowsItsWindows()
        {
            using (var server = new Server())
            {
                // The config's controller keeps the event log on (its default).
                var plan = Build(new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", server.Archive, 1), server.Dictionary, server.Space);
                var soe = plan.Plan.Children.Single(c => c.Definition.Type == OPCBase.ObjectType.GO && c.Definition.UserID == 1);
                Assert.Equal(true, soe[OPCBase.PropertyType.TD_WINDOWVISIBLE]?.Value);
                Assert.Equal(true, soe[OPCBase.PropertyType.TD_WINDOWVISIBLE_ON_R]?.Value);
            }
        }

        /// <summary>
        /// What a merge starts from: the shipped dictionary, the address space over a new storage, the config archive
        /// КП_07.pcca of Controller(5) beside them, and the OPC DA stand-in's tree with the
        /// controller КП_07 (ServerController).
        /// </summary>
        internal sealed class Server : IDisposable
        {
            public readonly ShippedDictionary Shipped = new ShippedDictionary();
            readonly StandInRuntime _runtime = new StandInRuntime();
            public readonly DictionaryMelnoro Dictionary;
            public readonly IAddressSpaceStorage Storage;
            public readonly Grid.AddressSpace Space;
            public readonly string Archive;
            public readonly OpcDaObject Kp;

            public Server()
            {
                Dictionary = new DictionaryMelnoro { ConnectionString = Shipped.ConnectionString };
                Dictionary.Load();
                Storage = StorageFactory.GetStorageInstance(Path.Combine(Shipped.Folder, "AddressSpaceNG.xml"));
                Space = new Grid.AddressSpace(Dictionary, new ObjectFactory(Dictionary), new PropertyFactory(), Storage, new InstantStoreStrategy(Storage));
                Archive = Path.Combine(Shipped.Folder, "КП_07.pcca");
                TreeConverter.SaveToArchive(Controller(5), "config.dat", Archive);
                Kp = ServerController(Dictionary);
            }

            public void Dispose()
            {
                Storage.Close();
                _runtime.Dispose();
                Shipped.Dispose();
            }
        }

        /// <summary>The stand-in server: channel Канал_1 with the controller КП_07 (МП-04) serving centre 0.</summary>
        internal static OpcDaObject ServerController(DictionaryMelnoro dictionary)
        {
            foreach (var p in dictionary.PluginsDictionary.PropertiesDefinition.Values)
                OpcDaSpace.PropertyNames[p.ID] = p.Name;
            var channel = OpcDaSpace.Add(OpcDaSpace.Root, "Канал_1", (int)OPCBase.ObjectType.Channel, 1, 1);
            var kp = OpcDaSpace.Add(channel, "КП_07", (int)OPCBase.ObjectType.TMIU, (int)ObjectConsts.TMIU_MP04, 7);
            OpcDaSpace.SetValue(kp, 9721, 0);
            return kp;
        }

        internal static MergePlan Build(NewConfigDescriptor config, IDictionary dictionary, IAddressSpace space)
        {
            var plan = new MergePlan(config, dictionary, space);
            Assert.True(plan.BuildMergePlan());
            Assert.True(plan.Plan != null, string.Join("\n", plan.Errors));
            return plan;
        }

        internal sealed class Listener : MergePlanProcessor.IListener
        {
            public readonly List<string> States = new List<string>();
            public readonly List<string> Errors = new List<string>();
            public void OnStateChanged(string state) { States.Add(state); }
            public void OnProgressChanged(int objectsProcessed, int objectsCount) { }
            public void OnError(string message, Exception e) { Errors.Add(message + " " + e); }
        }

        /// <summary>
        /// A controller МП-04 as the configurator exports it: its centre port holding its control centre 0 (an
        /// IEC 104 server, its common address, the KPZT code, <paramref name="kpzt"/>).
        /// </summary>
        internal static SmallObject Controller(int kpzt)
        {
            var center = new SmallObject
            {
                DefinitionId = 24000,
                Properties = new List<SmallProperty>
                {
                    new SmallProperty { Type = PropertyType.PROP_Number, IntValue = 0 },
                    new SmallProperty { Type = PropertyType.TYPE_PU, IntValue = 24 },
                    new SmallProperty { Type = PropertyType.ASDU, IntValue = kpzt },
                },
            };
            var toCenter = new SmallObject { DefinitionId = 239870, Links = new List<SmallLink> { new SmallLink { Type = Relation.Contains, To = center } } };
            return new SmallObject
            {
                DefinitionId = (int)ObjectConsts.MelnoroControllerMP04,
                Links = new List<SmallLink> { new SmallLink { Type = Relation.Contains, To = toCenter } },
                Properties = new List<SmallProperty>(),
            };
        }

        /// <summary>Points Melnoro.Import.OPC.Model's setting OpcRuntimeType at the OPC DA stand-in; an empty server tree for a test.</summary>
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
                // The setting stays on the stand-in: an engine's analysis still running after its test would
                // otherwise ask COM for the server by CLSID, which aborts the Mono test host.
                OpcDaSpace.Clear();
            }
        }
    }
}
