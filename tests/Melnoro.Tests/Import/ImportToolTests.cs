using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using AddressSpaceStorage.Xml;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.ImportExport;
using Melnoro.Tests.Dictionaries;
using OPC;
using Xunit;
using IDictionary = Grid.IDictionary;
using ModelResources = Melnoro.Import.OPC.Model.Properties.Resources;

namespace Melnoro.Tests.Import
{
    /// <summary>
    /// The OPC import tool (Melnoro.Import.OPC) as App.OnStartup joins it: its Services, the start view model,
    /// the main view model that runs the Engine, and the three dialogs of a manual import.
    /// </summary>
    [Collection("OPC DA space")]
    public class ImportToolTests
    {
        static readonly Assembly Tool = Assembly.Load("Melnoro.Import.OPC");

        [Fact]
        public void StartBuildsTheServicesAndRunsTheEngine()
        {
            using (var shipped = new ShippedDictionary())
            using (new ToolSettings("MelnoroPath", shipped.Folder))
            {
                // The dictionary where the tool looks for it: MelnoroPath\MelnoroDic.sdf (SQL text).
                File.Copy(shipped.SdfPath.Replace(".sdf", ".sql"), shipped.SdfPath);
                try
                {
                    SimpleIoc.Default.Reset();
                    Activator.CreateInstance(Tool.GetType("Melnoro.Import.OPC.Services"), true);
                    var ioc = SimpleIoc.Default;
                    var start = Create("Melnoro.Import.OPC.ViewModel.StartViewModel", ioc);
                    Assert.True(SpinWait.SpinUntil(() => !(bool)Get(start, "Loading"), 30000), "the start view kept loading");

                    Assert.IsType<DictionaryMelnoro>(ioc.GetInstance<IDictionary>());
                    var space = ioc.GetInstance<IAddressSpace>();
                    // An empty store gets the Melnoro root (PrepareMelnoro).
                    Assert.Contains(space.Roots, r => r.Definition.ID == (int)ObjectConsts.MelnoroRoot);
                    Assert.Same(space, ioc.GetInstance<Engine>().AddressSpace);

                    var main = Create("Melnoro.Import.OPC.ViewModel.MainViewModel", ioc);
                    var engine = ioc.GetInstance<Engine>();
                    // Engine.Run: the monitor waits for the OPC server, which no process here is.
                    Assert.Equal(OpcMonitor.MonitorState.Waiting, engine.Monitor.State);
                    Assert.Equal(ModelResources.OpcMonitorWaiting, Get(main, "MonitorState"));
                    Assert.Empty((IEnumerable)Get(main, "NewConfigs"));
                    Assert.False(((ICommand)Get(main, "ApplyConfigCommand")).CanExecute(true));

                    // Close: the engine and the background merge stop (the monitor notices within a poll of the
                    // process list and its 5 s sleep, slow on a loaded machine).
                    ((ICommand)Get(main, "CloseCommand")).Execute(null);
                    Assert.True(SpinWait.SpinUntil(() => engine.Monitor.State == OpcMonitor.MonitorState.Stopped, 60000), "the monitor did not stop");
                }
                finally
                {
                    Messenger.Reset();
                    SimpleIoc.Default.Reset();
                }
            }
        }

        [Fact]
        public void ASafeChangeTheEngineFindsIsImportedInTheBackground()
        {
            using (var shipped = new ShippedDictionary())
            using (new ToolSettings("MelnoroPath", shipped.Folder))
            using (new MergePlanTests.StandInRuntime())
            {
                File.Copy(shipped.SdfPath.Replace(".sdf", ".sql"), shipped.SdfPath);
                try
                {
                    SimpleIoc.Default.Reset();
                    Activator.CreateInstance(Tool.GetType("Melnoro.Import.OPC.Services"), true);
                    var ioc = SimpleIoc.Default;
                    var dictionary = (DictionaryMelnoro)ioc.GetInstance<IDictionary>();
                    var archive = Path.Combine(shipped.Folder, "КП_07.pcca");
                    TreeConverter.SaveToArchive(MergePlanTests.Controller(5), "config.dat", archive);
                    var kp = MergePlanTests.ServerController(dictionary);
                    var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);
                    var first = new MergePlan(config, dictionary, ioc.GetInstance<IAddressSpace>());
                    Assert.True(first.BuildMergePlan());
                    Assert.True(new MergePlanProcessor(CancellationToken.None, new MergePlanTests.Listener()).ApplyPlan(first, config.ChannelItemId));
                    // Only the import mark differs on the server: a safe change.
                    OpcDaSpace.SetValue(kp, (int)OPCBase.PropertyType.PK_IS_TEMPLATE, 0);

                    var main = Create("Melnoro.Import.OPC.ViewModel.MainViewModel", ioc);
                    var engine = ioc.GetInstance<Engine>();
                    var merged = new System.Collections.Concurrent.BlockingCollection<MergeCompletedEventArgs>();
                    ioc.GetInstance<BackgroundMerge>().MergeCompleted += (o, e) => merged.Add(e);
                    // As ConfigMonitor hands the new config on to the OpcMonitor.
                    typeof(OpcMonitor).GetMethod("OnConfigChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(engine.Monitor, new object[] { this, new NewConfigEventArgs(new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1)) });

                    Assert.True(merged.TryTake(out var done, 30000), "no background import");
                    Assert.True(done.Success, string.Join("\n", done.ErrorMessages));
                    Assert.Equal(ChangesLevel.SafeChanges, done.Config.Level);
                    Assert.Equal(1, Convert.ToInt32(kp.Properties[(int)OPCBase.PropertyType.PK_IS_TEMPLATE]));
                    // The main view model marks the imported config processed; it is not listed for a manual import.
                    Assert.True(SpinWait.SpinUntil(() => File.Exists(archive + ".processed"), 10000), "not marked processed");
                    Assert.Empty((IEnumerable)Get(main, "NewConfigs"));
                    ((ICommand)Get(main, "CloseCommand")).Execute(null);
                }
                finally
                {
                    Messenger.Reset();
                    SimpleIoc.Default.Reset();
                }
            }
        }

        [Fact]
        public void DialogsBuildShowAndApplyAPlan()
        {
            using (var server = new MergePlanTests.Server())
            using (new ToolSettings("OPCBackupPath", Path.Combine(server.Shipped.Folder, "Backup")))
            {
                var shipped = server.Shipped;
                var dictionary = server.Dictionary;
                var space = server.Space;
                var archive = server.Archive;
                var kp = server.Kp;
                var config = new NewConfigDescriptor("Канал_1.КП_07", "Подстанция", "КП Север", archive, 1);

                // BuildMergePlanViewModel builds the plan and asks to be closed.
                var build = Create("Melnoro.Import.OPC.ViewModel.Dialogs.BuildMergePlanViewModel", config, dictionary, space);
                Assert.True(SpinWait.SpinUntil(() => (bool)Get(build, "NeedClose"), 30000), "the plan was not built");
                var plan = (MergePlan)Get(build, "Plan");
                Assert.Equal(ChangesLevel.UnsafeChanges, plan.Level);
                Assert.Equal(ModelResources.MergePlanBuildingCompleted, Get(build, "State"));

                // MergePlanViewModel: the controller first and selected, its new groups to add.
                var view = Create("Melnoro.Import.OPC.ViewModel.Dialogs.MergePlanViewModel", plan.Plan);
                var top = ((IEnumerable)Get(view, "MergePlan")).Cast<object>().Single();
                Assert.Same(top, Get(view, "SelectedItem"));
                Assert.Equal("КП_07", Get(top, "Name"));
                var groups = ((IEnumerable)Get(top, "Children")).Cast<object>().ToList();
                Assert.Equal(2, groups.Count);
                Assert.All(groups, g => Assert.Equal(ImportAction.Add, Get(g, "Action")));
                var kpzt = ((IEnumerable)Get(view, "Properties")).Cast<object>().Single(p => (string)Get(p, "Name") == "TD_KPZT");
                Assert.Equal(5, Convert.ToInt32(Get(kpzt, "Value")));
                Assert.Equal(ImportAction.Add, Get(kpzt, "Action"));

                // ExecuteMergePlanViewModel: the server's tree saved as the backup, then the plan applied.
                var execute = Create("Melnoro.Import.OPC.ViewModel.Dialogs.ExecuteMergePlanViewModel", plan, config.ChannelItemId);
                Assert.True(SpinWait.SpinUntil(() => (bool)Get(execute, "Done"), 30000), "the plan was not applied");
                Assert.Equal(100.0, (double)Get(execute, "Progress"));
                var backup = Path.Combine(shipped.Folder, "Backup", "Канал_1.КП_07.lib.xml");
                using (var file = File.OpenRead(backup))
                {
                    // The backup holds the controller as the server had it before the import.
                    var saved = new OPCBase.OpcXml().Read(file, dictionary.PluginsDictionary);
                    Assert.Equal("КП_07", saved.Name);
                    Assert.Empty(saved.Children);
                }
                Assert.Equal(new[] { 1, 3 }, kp.Children.Select(c => c.UserId).OrderBy(i => i));
                Assert.Equal(5, Convert.ToInt32(kp.Properties[(int)OPCBase.PropertyType.TD_KPZT]));
            }
        }

        /// <summary>
        /// The plan dialog's property row of a property linked with the shipped OPC enum "Протокол адресации"
        /// (0 МЭК60870, 1 DLMS): an item's value shows its description, a value with no item (-1) itself.
        /// </summary>
        [Fact]
        public void APlanPropertyShowsTheEnumItemOfItsValueOnly()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                var definition = new OPCBase.PropertyDefinition(1, "Протокол", "Протокол", 0, dictionary.PluginsDictionary.EnumsDefinition[9751],
                    default(OPCBase.PropertyAccessRight), OPCBase.PropertyValueType.I4, true, false, 0, false, 0, false, default(OPCBase.PropertyVisibility), false);
                Func<int, object> shown = v => Get(Create("Melnoro.Import.OPC.ViewModel.Dialogs.PropertyMergePlanViewModel", new OpcProperty(definition, v, ImportAction.Replace)), "Value");
                Assert.Equal("DLMS", shown(1));
                Assert.Equal(-1, shown(-1));
            }
        }

        static object Create(string type, params object[] args)
        {
            return Activator.CreateInstance(Tool.GetType(type, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        static object Get(object target, string property)
        {
            return target.GetType().GetProperty(property).GetValue(target);
        }

        /// <summary>Gives one of the tool's (Melnoro.Import.OPC) application settings a value for a test.</summary>
        sealed class ToolSettings : IDisposable
        {
            readonly ApplicationSettingsBase _settings;
            readonly string _name;
            readonly object _old;

            public ToolSettings(string name, string value)
            {
                _settings = (ApplicationSettingsBase)Tool.GetType("Melnoro.Import.OPC.Properties.Settings").GetProperty("Default").GetValue(null);
                _name = name;
                _old = _settings[name];
                _settings[name] = value;
            }

            public void Dispose()
            {
                _settings[_name] = _old;
            }
        }
    }
}
