using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using Dialogs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.SharedClasses.Extensions;
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Tests.Dictionaries;
using Melnoro.Tests.Start;
using Melnoro.ViewModel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.ViewModel.PageViewModels.Service;
using Xunit;
using ViewModelSettings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The Main tab, the service dialogs and the reports through their view models, in a configurator started as
    /// App.OnStartup starts it (StartViewModel over ViewModelLocator, an address space with one channel and one
    /// controller) and an administrator logged on. The test plays the windows: the dialog service's messages
    /// (ShowDialogMessage) and the file dialogs (the answer the PresentationFramework stand-in asks for).
    /// </summary>
    [Collection("SimpleIoc")]
    public partial class MainAndServiceTests : IDisposable
    {
        private readonly ShippedDictionary _shipped = new ShippedDictionary();
        private readonly object _window = new object();
        private readonly object _melnoroPath;
        private readonly System.Configuration.SettingsLoadedEventHandler _reloaded;
        private readonly ViewModelLocator _locator;

        /// <summary> What the windows answer: each dialog shown is handed here (default: closed with OK). </summary>
        private Func<ShowDialogMessage, MessageBoxResult> _windows = msg => MessageBoxResult.OK;

        /// <summary> The file the operator picks in the next file dialogs (null: the dialog is cancelled). </summary>
        private string _pickedFile;

        public MainAndServiceTests()
        {
            var settings = ViewModelSettings.Default;
            _melnoroPath = settings["MelnoroPath"];
            settings["MelnoroPath"] = _shipped.Folder;
            _reloaded = (s, e) => settings["MelnoroPath"] = _shipped.Folder;
            settings.SettingsLoaded += _reloaded;
            File.Copy(ShippedDictionary.FindSql(), _shipped.SdfPath);
            MakeAddressSpace(_shipped);

            // A new program run: nothing of an earlier run hears the messenger.
            Messenger.Reset();
            Messenger.Default.Register<ShowDialogMessage>(_window, msg => msg.ProcessCallback(_windows(msg)));
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                if (_pickedFile == null) return false;
                ((Microsoft.Win32.FileDialog)dialog).FileName = _pickedFile;
                return true;
            }));

            SimpleIoc.Default.Reset();
            NewLocator();
            StartTests.EnterMelnoroExe();
            var start = new StartViewModel();
            Assert.True(SpinWait.SpinUntil(() => !start.Loading, 60000), "the start view kept loading");
            _locator = ViewModelLocator.Instance;
            var access = SimpleIoc.Default.GetInstance<IAccessLevel>();
            var admin = new User { Username = "Администратор", Password = "secret", Permissions = FuncAccessUser.Unlimited };
            access.Users = new[] { admin };
            access.CurrentUser = admin;
        }

        public void Dispose()
        {
            // The program's close (StartViewModel.mainView_Closed): the shutdown message, the storage
            // closed, the command managers stopped; then nothing of this run hears the messenger.
            Messenger.Default.Send(new Melnoro.ViewModel.Messages.ShutdownNotifyMessage());
            if (SimpleIoc.Default.ContainsCreated<Grid.Commands.ICommandManager>())
                (SimpleIoc.Default.GetInstance<Grid.Commands.ICommandManager>() as Melnoro.Model.Services.Commands.CommandManager)?.Dispose();
            if (SimpleIoc.Default.ContainsCreated<Melnoro.Model.Services.Commands.ICommandManagerTimeout>())
                (SimpleIoc.Default.GetInstance<Melnoro.Model.Services.Commands.ICommandManagerTimeout>() as Melnoro.Model.Services.Commands.CommandManager)?.Dispose();
            Messenger.Reset();
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
            if (SimpleIoc.Default.IsRegistered<IAddressSpaceStorage>())
                SimpleIoc.Default.GetInstance<IAddressSpaceStorage>().Close();
            if (SimpleIoc.Default.IsRegistered<IsolatedStorageService>())
            {
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("protect");
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("LastLogonUser");
            }
            var settings = ViewModelSettings.Default;
            settings.SettingsLoaded -= _reloaded;
            settings["MelnoroPath"] = _melnoroPath;
            SimpleIoc.Default.Reset();
            NewLocator();
            _shipped.Dispose();
        }

        /// <summary>
        /// The locator is made once a program run (a lazy singleton); each test is a run of its own, so the next
        /// start makes it again.
        /// </summary>
        private static void NewLocator()
        {
            typeof(ViewModelLocator).GetField("lazy", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Lazy<ViewModelLocator>(() => new ViewModelLocator()));
        }

        /// <summary>
        /// The address space the start finds (as StartTests makes it): one controller, on the direct channel (a
        /// controller on an OPC channel is configured through the OPC v3 server, a COM server Mono cannot start).
        /// </summary>
        private static void MakeAddressSpace(ShippedDictionary shipped)
        {
            var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
            dictionary.Load();
            var storage = AddressSpaceStorage.Xml.StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, ViewModelSettings.Default.AddressSpaceStoreXML));
            var space = new Grid.AddressSpace(dictionary, new MelnoroObjectFactory(), new MelnoroPropertyFactory(), storage, new InstantStoreStrategy(storage));
            var logic = new RightLogic.RightLogic();
            logic.Init(space);
            var server = space.AddObject(null, ObjectConsts.MelnoroRoot).ServerObject();
            var workspace = new Workspace(space, server, logic, shipped.Folder);
            workspace.Refresh(false);
            space.AddObject(null, ObjectConsts.TemplateRoot);
            var agentTemplate = space.AddObject(space.MelnoroTemplates(), ObjectConsts.MelnoroControllerMP04_Agent);
            workspace.AddObjectAsTemplate(workspace.DirectChannel().Object, agentTemplate, agentTemplate);
            workspace.Controllers().Single().Name = "КП Северная";
            storage.Close();
        }

        private ControllersListViewModel Main => _locator.Main;
        private Workspace Workspace => SimpleIoc.Default.GetInstance<Workspace>();
        private ServiceViewModel ServiceVM => SimpleIoc.Default.GetInstance<ServiceViewModel>();

        /// <summary> Selects one item of the controller tree, as a click does. </summary>
        private void Select(Melnoro.ViewModel.PageViewModels.ComponentConfigViewModel item)
        {
            Main.UncheckAll();
            item.IsChecked = true;
        }

        private ControllerMainViewModel TheController => Main.Channels.Single(c => c.Name.StartsWith("Прямое подключение")).Controllers.Single();

        /// <summary>
        /// Adding a controller from the Main tab: with a channel selected, the add dialog offers the controllers
        /// the dictionary allows there (grouped, the maker's devices first); the one picked is made from its
        /// template under the channel and shows in the tree. Deleting it removes it with its cache folder.
        /// </summary>
        [Fact]
        public void ControllerIsAddedFromTheAddDialogAndDeletedWithItsCache()
        {
            var channel = Main.Channels.Single(c => c.Name.StartsWith("Прямое подключение"));
            Select(channel);
            Assert.True(Main.AddDeviceCommand.CanExecute(null));
            // The LAN search is offered on the direct channel too (its dialog needs WPF's dispatcher: not run here).
            Assert.True(Main.SearchControllerCommand.CanExecute(null));
            string[] offered = null;
            _windows = msg =>
            {
                var add = (AddObjectViewModel)msg.DataContext;
                offered = add.ObjectsNames;
                Assert.Equal(new[] { "КП400 CP2", "КПР-01М", "МП-04" }, add.AllTypes.Select(t => t.TemplateObject.Name));
                add.SelectedSubType = add.AllTypes.Single(t => t.TemplateObject.Name == "КПР-01М").TemplateObject;
                return MessageBoxResult.OK;
            };
            Main.AddDeviceCommand.Execute(null);

            Assert.Equal(new[] { "Устройства НПО МИР" }, offered);
            var added = Workspace.Controllers().Single(c => c.Name != "КП Северная");
            Assert.Equal(ObjectConsts.MelnoroTemplateKPR01M_Agent, (ObjectConsts)added.Agent.Object.Definition.ID);
            Assert.Same(channel.BaseObject.Object, added.Agent.Object.Parent());
            Assert.Equal(2, channel.Controllers.Count);

            // What the controller's cache holds (a file read from it) goes with it.
            var folder = added.SettingsFolder;
            var cache = Melnoro.Model.Services.FileCache.CachePath(added);
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "melnoro.ini"), "[Main]");
            Select(channel.Controllers.Single(c => c.ControllerAgent == added.Agent));
            Assert.True(Main.DeleteCommand.CanExecute(null));
            Main.DeleteCommand.Execute(null);
            Assert.Equal(new[] { "КП Северная" }, Workspace.Controllers().Select(c => c.Name));
            Assert.False(Directory.Exists(cache));
            Assert.False(Directory.Exists(folder));
        }

        /// <summary>
        /// Deleting a channel from the Main tab: the channel (no controller of its own) leaves the tree, the first channel
        /// is selected, and the audit records the deletion by the channel's name.
        /// </summary>
        [Fact]
        public void ChannelIsDeletedFromTheTreeAndTheAudit()
        {
            var channelObject = SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(Workspace.Object, SimpleIoc.Default.GetInstance<IAddressSpace>().Dictionary.GetObjectByID((int)ObjectConsts.MelnoroOpc3Connect), 1);
            Workspace.Refresh(false);
            Main.ReloadChannels();
            Select(Main.Channels.Single(c => c.BaseObject.Object == channelObject));
            Assert.True(Main.DeleteCommand.CanExecute(null));
            Main.DeleteCommand.Execute(null);

            Assert.DoesNotContain(Main.Channels, c => c.BaseObject.Object == channelObject);
            Assert.True(Main.Channels.First().IsChecked);
            Assert.DoesNotContain(Workspace.Channels(), c => c.Object == channelObject);
            Assert.Contains("Удален объект " + channelObject.Name, SimpleIoc.Default.GetInstance<Melnoro.Model.Services.Audit.IAudit>().ToString());
        }

        /// <summary>
        /// Adding a controller on an IEC channel: the add dialog offers the КПР-01М, which is made under the channel with
        /// the channel's IEC agent (AgentControllerIEC).
        /// </summary>
        [Fact]
        public void KprIsAddedOnAnIecChannelFromTheAddDialog()
        {
            var iec = SimpleIoc.Default.GetInstance<IAddressSpace>().AddObject(Workspace.Object, 239850);
            Workspace.Refresh(false);
            Main.ReloadChannels();
            var channel = Main.Channels.Single(c => c.BaseObject.Object == iec);
            Select(channel);
            Assert.True(Main.AddDeviceCommand.CanExecute(null));
            string[] offered = null;
            _windows = msg =>
            {
                offered = ((AddObjectViewModel)msg.DataContext).AllTypes.Select(t => t.TemplateObject.Name).ToArray();
                return MessageBoxResult.OK;
            };
            Main.AddDeviceCommand.Execute(null);

            Assert.Equal(new[] { "КПР-01М" }, offered);
            var added = Workspace.Controllers().Single(c => c.Agent.Object.Parent() == iec);
            Assert.IsType<Melnoro.Model.KP.ControllerKPR01M>(added);
            Assert.IsType<Melnoro.Model.KP.Objects.AgentControllerIEC>(added.Agent);
        }

        /// <summary>
        /// Renaming a controller in the tree: the rename command puts the selected controller's item into edit mode
        /// (ViewModelState.ControllersListEditName, which the list window answers with StartEditNameSelectedItem), and
        /// the text typed goes where the tree's edit template binds it (ControllersListView.xaml, read here as WPF
        /// reads it): the name the model keeps, which the item shows.
        /// </summary>
        [Fact]
        public void RenamedControllerKeepsItsNewName()
        {
            var controller = TheController;
            Select(controller);
            // The list window's answer (StartViewModel.State_ControllersListEditName, a WPF window) is played here.
            object editing = null;
            typeof(ViewModelState).GetField("ControllersListEditName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_locator.State, null);
            _locator.State.ControllersListEditName += (s, e) => editing = s;
            Assert.True(Main.RenameCommand.CanExecute(null));
            Main.RenameCommand.Execute(null);
            Assert.Same(controller, editing);

            var changed = new List<string>();
            controller.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var path = TreeEditBindingPath().Split('.');
            object target = controller;
            foreach (var step in path.Take(path.Length - 1))
                target = target.GetType().GetProperty(step).GetValue(target);
            target.GetType().GetProperty(path.Last()).SetValue(target, "КП Южная");

            Assert.Equal(new[] { "КП Южная" }, Workspace.Controllers().Select(c => c.Name));
            Assert.StartsWith("КП Южная ", controller.Name);
            Assert.Contains("Name", changed);
        }

        /// <summary> The binding path of the text box in the controller tree's edit template (ControllersListView.xaml). </summary>
        private static string TreeEditBindingPath()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Melnoro.View", "src", "ControllersListView.xaml")))
                dir = dir.Parent;
            var xaml = System.Xml.Linq.XDocument.Load(Path.Combine(dir.FullName, "Melnoro.View", "src", "ControllersListView.xaml"));
            System.Xml.Linq.XNamespace telerik = "http://schemas.telerik.com/2008/xaml/presentation";
            System.Xml.Linq.XNamespace wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            var box = xaml.Descendants(telerik + "RadTreeView.ItemEditTemplate").Single().Descendants(wpf + "TextBox").Single();
            return System.Text.RegularExpressions.Regex.Match((string)box.Attribute("Text"), @"^\{Binding (?:Path=)?([\w.]+)").Groups[1].Value;
        }

        /// <summary>
        /// The IU template editor (Main tab): a new group, a user template added from its file (copied to the
        /// user's template folder and loaded), shown with the names the loader gave it; the long name and the CSV
        /// template edited in the dialog are written back into the template's file by Update.
        /// </summary>
        [Fact]
        public void UserTemplateIsAddedShownAndItsEditedNamesWrittenToItsFile()
        {
            var source = Path.Combine(_shipped.Folder, "Счётчик.lib.xml");
            File.WriteAllText(source, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<OPCBranchData>\r\n" +
                "      <Object Name=\"SET4TM\" DicParentID=\"1\" DicUserID=\"1\" Description=\"СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03 (Завод Электро)\">\r\n" +
                "        <Property DicID=\"6010\" Value=\"SET4TM.csv\" />\r\n" +
                "        <Property DicID=\"2641\" Value=\"Счётчик\" />\r\n" +
                "      </Object>\r\n</OPCBranchData>\r\n", new UTF8Encoding(true));
            var copied = Path.Combine(Melnoro.Dictionary.ExtensionMain.UserXmlFolder(), "Счётчик.lib.xml");
            var groups = Path.Combine(Melnoro.Dictionary.ExtensionMain.UserXmlFolder(), "base");
            Assert.False(File.Exists(copied));
            _pickedFile = source;
            TemplateDeviceViewModel editor = null;
            _windows = msg =>
            {
                editor = (TemplateDeviceViewModel)msg.DataContext;
                editor.AddGroupCommand.Execute(null);
                Assert.Equal("Новая группа", editor.GroupName);
                editor.AddDeviceCommand.Execute(null);
                Assert.Equal(new[] { "СЭТ-4ТМ", "Счётчик СЭТ-4ТМ.03 (Завод Электро)", "SET4TM", "Счётчик" },
                    new[] { editor.TemplateDeviceName, editor.TemplateDeviceLongName, editor.TemplateDeviceCsv, editor.TemplateFileName });
                editor.TemplateDeviceLongName = "Счётчик СЭТ-4ТМ.03М";
                editor.TemplateDeviceCsv = "SET4TM3";
                editor.UpdateCommand.Execute(null);
                return MessageBoxResult.OK;
            };
            try
            {
                Assert.True(SimpleIoc.Default.GetInstance<CommandViewModel>().TemplatesIUCommand.CanExecute(null));
                SimpleIoc.Default.GetInstance<CommandViewModel>().TemplatesIUCommand.Execute(null);
                var written = System.Xml.Linq.XDocument.Load(copied).Root.Element("Object").Elements("Property").ToDictionary(p => (int)p.Attribute("DicID"), p => (string)p.Attribute("Value"));
                Assert.Equal("SET4TM3.csv", written[6010]);
                Assert.Equal("СЭТ-4ТМ#@#Счётчик СЭТ-4ТМ.03М", written[2641]);
                Assert.False(editor.HasAnyChanges);
            }
            finally
            {
                File.Delete(copied);
                if (Directory.Exists(groups)) Directory.Delete(groups, true);
            }
        }

        /// <summary>
        /// The IU template editor (Main tab): a new group given two user templates is removed; its templates go
        /// with it (their copied files deleted), as it is the group the others' templates would move to.
        /// </summary>
        [Fact]
        public void UserGroupWithTwoTemplatesIsRemoved()
        {
            var copied = new[] { "Первый", "Второй" }.Select(n => Path.Combine(Melnoro.Dictionary.ExtensionMain.UserXmlFolder(), n + ".lib.xml")).ToArray();
            var groups = Path.Combine(Melnoro.Dictionary.ExtensionMain.UserXmlFolder(), "base");
            TemplateDeviceViewModel editor = null;
            _windows = msg =>
            {
                editor = (TemplateDeviceViewModel)msg.DataContext;
                editor.AddGroupCommand.Execute(null);
                var group = editor.SelectedItem;
                foreach (var name in new[] { "Первый", "Второй" })
                {
                    _pickedFile = Path.Combine(_shipped.Folder, name + ".lib.xml");
                    File.WriteAllText(_pickedFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<OPCBranchData>\r\n" +
                        "      <Object Name=\"" + name + "\" DicParentID=\"1\" DicUserID=\"1\" Description=\"" + name + "\">\r\n" +
                        "        <Property DicID=\"6010\" Value=\"SET4TM.csv\" />\r\n" +
                        "      </Object>\r\n</OPCBranchData>\r\n", new UTF8Encoding(true));
                    editor.SelectedItem = group;
                    editor.AddDeviceCommand.Execute(null);
                }
                Assert.Equal(2, group.Devices.Count());
                editor.SelectedItem = group;
                editor.RemoveNodeCommand.Execute(null);
                return MessageBoxResult.OK;
            };
            try
            {
                SimpleIoc.Default.GetInstance<CommandViewModel>().TemplatesIUCommand.Execute(null);
                Assert.DoesNotContain(editor.TemplateGroups, g => g.Name == "Новая группа");
                Assert.False(copied.Any(File.Exists));
            }
            finally
            {
                foreach (var file in copied) File.Delete(file);
                if (Directory.Exists(groups)) Directory.Delete(groups, true);
            }
        }

        /// <summary>
        /// The IU template editor (Main tab): a file that is no template, picked to add one, leaves no template in
        /// the group.
        /// </summary>
        [Fact]
        public void FileThatIsNoTemplateAddsNoTemplate()
        {
            _pickedFile = Path.Combine(_shipped.Folder, "Пустой.lib.xml");
            File.WriteAllText(_pickedFile, "не шаблон");
            var copied = Path.Combine(Melnoro.Dictionary.ExtensionMain.UserXmlFolder(), "Пустой.lib.xml");
            var groups = Path.Combine(Melnoro.Dictionary.ExtensionMain.UserXmlFolder(), "base");
            TemplateNode group = null;
            _windows = msg =>
            {
                var editor = (TemplateDeviceViewModel)msg.DataContext;
                editor.AddGroupCommand.Execute(null);
                group = editor.SelectedItem;
                editor.AddDeviceCommand.Execute(null);
                return MessageBoxResult.OK;
            };
            try
            {
                SimpleIoc.Default.GetInstance<CommandViewModel>().TemplatesIUCommand.Execute(null);
                Assert.Empty(group.Devices);
            }
            finally
            {
                File.Delete(copied);
                if (Directory.Exists(groups)) Directory.Delete(groups, true);
            }
        }

        /// <summary>
        /// Saving and loading the address space (Main tab): "save as" writes it to the file picked and makes that
        /// file the first recent one; a change saved after that goes to the configurator's own file; reopening
        /// the recent file loads it back (the change is gone).
        /// </summary>
        [Fact]
        public void AddressSpaceIsSavedAsAFileAndReopenedFromTheRecentList()
        {
            const string recentKey = @"SOFTWARE\VALNEVIA\Melnoro\Temp";
            var recent = Enumerable.Range(1, 5).Select(i => Microsoft.Win32.Registry.CurrentUser.OpenSubKey(recentKey)?.GetValue("RecentAddressSpace" + i)).ToArray();
            try
            {
                _pickedFile = Path.Combine(_shipped.Folder, "north.xml");
                Assert.True(ServiceVM.SaveAddressSpaceAsCommand.CanExecute(null));
                ServiceVM.SaveAddressSpaceAsCommand.Execute(null);
                Assert.Contains("КП Северная", File.ReadAllText(_pickedFile));
                Assert.Equal(_pickedFile, Main.RecentFilePath1);

                Workspace.Controllers().Single().Name = "КП Южная";
                ServiceVM.SaveAddressSpaceCommand.Execute(null);
                Assert.Contains("КП Южная", File.ReadAllText(ViewModelLocator.GetAddressSpaceXmlPath()));

                Main.Load1RecentAddressSpaceCommand.Execute(null);
                Assert.Equal("КП Северная", SimpleIoc.Default.GetInstance<Workspace>().Controllers().Single().Name);
                Assert.Equal("КП Северная", Main.Channels.Single(c => c.Name.StartsWith("Прямое подключение")).Controllers.Single().ControllerAgent.Physical.Name);
            }
            finally
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(recentKey))
                    for (var i = 0; i < recent.Length; i++)
                        if (recent[i] == null) key.DeleteValue("RecentAddressSpace" + (i + 1), false);
                        else key.SetValue("RecentAddressSpace" + (i + 1), recent[i]);
            }
        }

        /// <summary>
        /// The configurator's options (RecordConfigurationCommand): what is set in the dialog goes to the
        /// project file when the dialog is closed with OK, not when it is cancelled.
        /// </summary>
        [Fact]
        public void OptionsSetInTheDialogAreWrittenToTheProjectFileOnOk()
        {
            var path = Melnoro.CfgFiles.Common.Extensions.PathConfigProject;
            // The settings of all ConfigurationProject objects are one (static) table, so the file is read itself.
            Func<string, string> Saved = name => System.Xml.Linq.XDocument.Parse(File.ReadAllText(path)).Root.Elements("setting").Single(e => (string)e.Attribute("name") == name).Attribute("value").Value;
            var before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            // ... and the settings the dialog sets are put back for the tests after this one
            var project = new Melnoro.CfgFiles.Common.Wrappers.MelnoroProject.ConfigurationProject();
            var kept = new[] { project.AppConfig_Protocol_FTP_PortNumber, project.AppConfig_Protocol_TCP_Timeout_MS };
            // The folder the installation makes (%PUBLIC%\Documents\Valnevia\Melnoro).
            var folder = Path.GetDirectoryName(Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar)));
            var made = new List<string>();
            for (var f = folder; !Directory.Exists(f); f = Path.GetDirectoryName(f))
                made.Add(f);
            Directory.CreateDirectory(folder);
            try
            {
                _windows = msg =>
                {
                    var options = (Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.ConfigWritingViewModel)msg.DataContext;
                    options.Protocol_FTP_PortNumber = 2121;
                    options.Protocol_TCP_Timeout_S = 7;
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.RecordConfigurationCommand.CanExecute(null));
                ServiceVM.RecordConfigurationCommand.Execute(null);
                Assert.Equal("2121", Saved("AppConfig_Protocol_FTP_PortNumber"));
                Assert.Equal("7000", Saved("AppConfig_Protocol_TCP_Timeout_MS"));

                _windows = msg =>
                {
                    ((Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration.ConfigWritingViewModel)msg.DataContext).Protocol_FTP_PortNumber = 2222;
                    return MessageBoxResult.Cancel;
                };
                ServiceVM.RecordConfigurationCommand.Execute(null);
                Assert.Equal("2121", Saved("AppConfig_Protocol_FTP_PortNumber"));
            }
            finally
            {
                if (before == null) File.Delete(path);
                else File.WriteAllBytes(path, before);
                if (made.Count > 0) Directory.Delete(made.Last(), true);
                project.AppConfig_Protocol_FTP_PortNumber = kept[0];
                project.AppConfig_Protocol_TCP_Timeout_MS = kept[1];
            }
        }

        /// <summary>
        /// Exporting event logs (EventLogsViewModel.ExportCommand → EventExportViewModel): export is offered once a
        /// log is ticked; the ticked log is written to the file picked, one line a record under a head of its
        /// fields, and the dialog then offers to open or copy that file's path.
        /// </summary>
        [Fact]
        public void TickedEventLogIsExportedToTheFilePicked()
        {
            var controller = TheController;
            Select(controller);
            // The controller window's components, shown for the controller selected in the tree (the
            // window itself is WPF).
            _locator.ComponentsConfigVM.Show();
            Directory.CreateDirectory(Melnoro.Model.Services.FileCache.CachePath(controller.ControllerAgent.Physical));
            var logs = SimpleIoc.Default.GetInstance<EventLogsViewModel>();
            Assert.True(logs.ExportCommand.CanExecute(null));
            _pickedFile = Path.Combine(_shipped.Folder, "tdiff.csv");
            EventExportViewModel export = null;
            _windows = msg =>
            {
                export = (EventExportViewModel)msg.DataContext;
                Assert.False(export.ExportCommand.CanExecute(null));
                var timeSync = export.Logs.Single(l => l.Name == "КП - Корректировки времени");
                // The records the time-correction journal shows (read from the controller in another job).
                timeSync.Events = new[]
                {
                    new Melnoro.ViewModel.PageViewModels.EventLogs.Records.TimeSyncRecordViewModel { Source = controller.ControllerAgent.Physical.Object, Index = 1, Address = "1", Before = new DateTime(2024, 3, 1, 10, 0, 0), After = new DateTime(2024, 3, 1, 10, 0, 2), ShiftValue = 2 },
                    new Melnoro.ViewModel.PageViewModels.EventLogs.Records.TimeSyncRecordViewModel { Source = controller.ControllerAgent.Physical.Object, Index = 2, Address = "2; ТМ", Before = new DateTime(2024, 3, 2, 11, 0, 0), After = new DateTime(2024, 3, 2, 10, 59, 59), ShiftValue = -1 },
                };
                timeSync.IsCheck = true;
                Assert.False(export.OpenCommand.CanExecute(null));
                export.ExportCommand.Execute(null);
                return MessageBoxResult.OK;
            };
            logs.ExportCommand.Execute(null);

            var lines = File.ReadAllLines(_pickedFile);
            Assert.Equal(3, lines.Length);
            var head = lines[0].Split(';').ToList();
            Assert.DoesNotContain("IsInDesignMode", head);
            Assert.Equal("2", lines[1].Split(';')[head.IndexOf("ShiftValue")]);
            // A field holding the separator is quoted.
            Assert.Contains(";\"2; ТМ\";", ";" + lines[2] + ";");
            Assert.Equal(_pickedFile, export.ExportedFilePath);
            Assert.True(export.OpenCommand.CanExecute(null));
            Assert.True(export.CopyCommand.CanExecute(null));
        }

        /// <summary>
        /// Regaining access from the logon dialog: the recovery window makes a personal token, the reset-token
        /// command (another configurator's logon dialog) answers it with a reset token, and that token given to
        /// the recovery window removes the administrator, so the next start registers one anew.
        /// </summary>
        [Fact]
        public void ResetTokenMadeForThePersonalTokenRemovesTheAdministrator()
        {
            // The recovery key and vector: the program's config (Melnoro App.config, the tests' config).
            string personal = null, reset = null, notice = null;
            _windows = msg =>
            {
                switch (msg.DataContext)
                {
                    case LogonDialogViewModel logon:
                        logon.ResetPasswordDialog.Execute(null);
                        logon.GenerateResetTokenDialog.Execute(null);
                        logon.ResetPasswordDialog.Execute(null);
                        return MessageBoxResult.Cancel;
                    case ResetPasswordViewModel recovery when personal == null:
                        recovery.Create.Execute(null);
                        personal = recovery.PersonalToken;
                        recovery.GoBack.Execute(null);
                        break;
                    case ResetPasswordViewModel recovery:
                        Assert.Equal(personal, recovery.PersonalToken);
                        recovery.ResetToken = reset;
                        recovery.Reset.Execute(null);
                        break;
                    case GenerateResetTokenViewModel generate:
                        generate.PersonalToken = personal;
                        generate.Generate.Execute(null);
                        reset = generate.ResetToken;
                        break;
                    case SimpleDialogViewModel message:
                        notice = notice ?? message.Message;
                        break;
                }
                return MessageBoxResult.OK;
            };
            Exception restart;
            try
            {
                restart = Record.Exception(() => SimpleIoc.Default.GetInstance<CommandViewModel>().LogonCommand.Execute(true));
            }
            finally
            {
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("ResetPassword");
            }
            Assert.NotNull(reset);
            // The restart that follows the reset is WPF's: under Mono there is no application to shut down, and the
            // error notice that follows needs WPF's dispatcher (Dispatcher.Invoke(Action)), which Mono's lacks.
            Assert.Equal("Необходимо перезапустить программу.", notice);
            Assert.IsType<MissingMethodException>(restart.GetBaseException());
            Assert.DoesNotContain(SimpleIoc.Default.GetInstance<IAccessLevel>().Users, u => u.Username == "Администратор");
        }

        /// <summary>
        /// An IEC controller (Linux) on a new IEC channel, reached at the controller stand-in's address; selected
        /// in the tree.
        /// </summary>
        private Melnoro.Model.KP.Objects.AgentControllerIEC AddIecController(int port)
        {
            var channel = SimpleIoc.Default.GetInstance<IAddressSpace>().AddObject(Workspace.Object, 239850);
            // A КПР-01М (Linux) on the IEC channel: the right logic gives it its IEC agent.
            SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, SimpleIoc.Default.GetInstance<IAddressSpace>().Dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerKPR01M), 1);
            Workspace.Refresh(false);
            var agent = (Melnoro.Model.KP.Objects.AgentControllerIEC)Workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel).Agent;
            agent.HostParam.SetValue("127.0.0.1");
            agent.TCPIPPortParam.SetValue((ushort)port);
            Main.ReloadChannels();
            Select(Main.Channels.SelectMany(c => c.Controllers).Single(c => c.ControllerAgent == agent));
            return agent;
        }

        /// <summary>
        /// The users-and-rights dialog (the ribbon's Users button, AccessLevelCommand): the administrator's password is refused with a
        /// wrong old one (the notice in red), changed with the right one (in green), then reset; the users are kept.
        /// </summary>
        [Fact]
        public void PasswordIsChangedAndResetInTheRightsDialog()
        {
            var notices = new List<string>();
            _windows = msg =>
            {
                var rights = (AccessLevelViewModel)msg.DataContext;
                foreach (var old in new[] { "wrong", "secret" })
                {
                    rights.PasswordOld = old;
                    rights.PasswordNew = rights.PasswordRepeat = "K2pass";
                    rights.ChangeCommand.Execute(null);
                    notices.Add(rights.Message + (rights.ForegroundMessage == System.Windows.Media.Brushes.Green ? " (green)" : rights.ForegroundMessage == System.Windows.Media.Brushes.Red ? " (red)" : ""));
                }
                Assert.Equal("K2pass", SimpleIoc.Default.GetInstance<IAccessLevel>().Users.Single().Password);
                rights.ResetPasswordCommand.Execute(null);
                notices.Add(rights.Message);
                return MessageBoxResult.OK;
            };
            var users = new Melnoro.ViewModel.Main.Ribbon.Groups.AccessGroupViewModel().AccessLevel;
            Assert.True(users.CanExecute(null));
            users.Execute(null);

            Assert.Equal(new[] { "Старый пароль введен неверно (red)", "Пароль изменен (green)", "Пароль удалён." }, notices);
            Assert.Equal("", SimpleIoc.Default.GetInstance<IAccessLevel>().Users.Single().Password);
        }

        /// <summary>
        /// Viewing the PKE journals (Journals tab, PkeJournalViewModel.View): each ticked journal is read from the
        /// controller as its file and its records shown.
        /// </summary>
        [Fact]
        public void TickedPkeJournalsAreReadFromTheControllerAndShown()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            var controller = new Controller.StandIn(new Controller.ControllerState(dir));
            try
            {
                // A КПР's IEC agent without a connection type is reached on the standard port.
                AddIecController(controller.StartIec104(2404, 1, "000000"));
                // A frequency report with one break record, as the controller prepares it on Upload.
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                w.Write(1); w.Write((int)Melnoro.IKPBasis.Journals.Pke.PKE_Tasks_Compatibility.Frequency); w.Write(1);
                w.Write(1600000000u); w.Write(1600086400u);
                for (var i = 0; i < 6; i++) w.Write(0);
                w.Write(0xABCDu);
                w.Write((uint)Melnoro.CfgFiles.Common.Journals.Entries.TypePKELogRecord.Break); w.Write(12u);
                w.Write(1600003600u); w.Write(1600007200u); w.Write(0x55u);
                controller.State.PutFile((int)Melnoro.ViewModel.PageViewModels.Journals.JournalType.PkeFreq, ms.ToArray());
                var pke = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Journals.JournalsViewModel>().Pke;
                pke.IsFreq = true;

                pke.ViewCommand.Execute(null);
                var gap = Assert.IsType<Melnoro.CfgFiles.Common.Journals.Entries.PkeStatRecordBreak>(Assert.Single(pke.Records.Cast<object>()));
                Assert.Equal(new DateTime(2020, 9, 13, 13, 26, 40, DateTimeKind.Utc), gap.StartTime);
            }
            finally
            {
                controller.Stop();
            }
        }

        /// <summary>
        /// Preparing the PKE journals (Journals tab, PkeJournalViewModel.Upload): the controller is asked for the ticked
        /// journals only, their bits in the mask as the event-logs page sets them (JournalsReader.GetMask: frequency,
        /// voltage deviation, non-sinusoidality, symmetrical components, dips and overvoltages).
        /// </summary>
        [Fact]
        public void UploadAsksTheControllerForTheTickedPkeJournalsOnly()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            var controller = new Controller.StandIn(new Controller.ControllerState(dir));
            try
            {
                AddIecController(controller.StartIec104(0, 1, "000000")).ConnectionType = Melnoro.IKPBasis.KP.KP_EthernetConnectionType.IEC101_104;
                var ready = new lib60870.ParamVariant();
                ready.SetValue(2);
                controller.State.Set(1553, ready);
                var pke = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Journals.JournalsViewModel>().Pke;
                pke.IsFreq = true;
                pke.IsSymm = true;

                pke.UploadCommand.Execute(null);
                Assert.Equal(0x09, controller.State.Get(1552).ToInt());
            }
            finally
            {
                controller.Stop();
            }
        }

        /// <summary>
        /// Viewing the controller's journals (Journals tab, UspdJournalViewModel.Upload): the IVKE event journal (its
        /// file as the controller keeps it) and the KP event journal (a gzipped tar) are read from the controller and
        /// their records shown with the time of day on the 24-hour clock.
        /// </summary>
        [Fact]
        public void UploadedJournalsShowTheirRecordsOnTheTwentyFourHourClock()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            var controller = new Controller.StandIn(new Controller.ControllerState(dir));
            try
            {
                AddIecController(controller.StartIec104(2404, 1, "000000"));
                // an IVKE journal with one event: 2024-05-17 13:45:30
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                w.Write(new byte[] { 1, 2, 3, 4 }); w.Write(0u); w.Write((ushort)64);
                w.Write((ushort)6); w.Write((ushort)11); w.Write((ushort)11); w.Write(10u); w.Write(1u); w.Write(0u);
                for (var i = 0; i < 8; i++) w.Write(0u);
                w.Write(new byte[3]); w.Write((byte)0);
                w.Write((byte)0x5A); w.Write((ushort)0x0102); w.Write((ushort)9);
                w.Write(30u | (45u << 6) | (13u << 12) | (17u << 17) | (5u << 22) | (24u << 26));
                w.Write((ushort)250);
                controller.State.PutFile(38, ms.ToArray());
                // the KP event journal as the controller hands it: its file in a gzipped tar
                // its first record made at 17:46:40.5
                var kpJournal = Melnoro.Tests.CfgFiles.JournalsTests.KpJournalBytes();
                BitConverter.GetBytes(1600019200u).CopyTo(kpJournal, 68);
                var tgz = new MemoryStream();
                using (var writer = SharpCompress.Writers.WriterFactory.Open(tgz, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.GZip)))
                    writer.Write("events.bin", new MemoryStream(kpJournal), null);
                controller.State.PutFile(151, tgz.ToArray());
                var uspd = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Journals.JournalsViewModel>().Uspd;

                uspd.Upload.Execute("ivke_event");
                Assert.True(SpinWait.SpinUntil(() => uspd.Records != null, 30000), "the IVKE journal was not shown");
                var ivke = Assert.IsType<Melnoro.CfgFiles.Common.Journals.Wrappers.IvkeEvent>(Assert.Single(uspd.Records.Cast<object>()));
                Assert.Equal("2024.05.17 13:45:30.000", ivke.Time);
                uspd.Records = null;
                uspd.Upload.Execute("kp_event");
                Assert.True(SpinWait.SpinUntil(() => uspd.Records != null, 30000), "the KP journal was not shown");
                var kp = uspd.Records.Cast<Melnoro.CfgFiles.Common.Journals.Wrappers.KpEvent>().First();
                Assert.Equal("2020.09.13 17:46:40.500", kp.Time);
            }
            finally
            {
                controller.Stop();
            }
        }

        /// <summary>
        /// The system passport report (Service tab, Reports): the ribbon command's input table for the selected
        /// controller, given to the passport report and exported to xlsx as the report window exports it, puts the
        /// controller's name, type and address in the passport's place. (The report window itself, ReportStorage's
        /// view model, is WPF and Telerik UI: under Mono it is not made, so the table goes to the report here.)
        /// </summary>
        [Fact]
        public void SystemPassportOfTheSelectedControllerIsExportedToXlsx()
        {
            var controller = TheController;
            Select(controller);
            var kp = controller.ControllerAgent.Physical;
            kp.Agent.Object.Set(PropertyType.Host, "127.0.0.1");
            Assert.True(ServiceVM.ReportSystemCompCommand.CanExecute(null));
            var table = (System.Data.DataTable)typeof(ServiceViewModel).GetMethod("SystemPassportTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { kp });
            Type[] types;
            try { types = typeof(ReportLibrary.ReportExtended).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var report = types.Where(t => t.BaseType == typeof(ReportLibrary.ReportExtended))
                .Select(t => (ReportLibrary.ReportExtended)Activator.CreateInstance(t))
                .Single(r => r.ReportType == ReportLibrary.ReportsTypes.SystemPassort && r.AllowedApp == ReportLibrary.ReportsApp.Melnoro);
            _pickedFile = Path.Combine(_shipped.Folder, "passport.xlsx");
            Telerik.Windows.Documents.Spreadsheet.FormatProviders.WorkbookFormatProvidersManager.RegisterFormatProvider(new Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx.XlsxFormatProvider());
            using (var stream = File.Create(_pickedFile))
                Telerik.Windows.Documents.Spreadsheet.FormatProviders.WorkbookFormatProvidersManager.Export(report.GetData(new ReportLibrary.ReportHandler(report), table), "xlsx", stream);

            using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(_pickedFile, false))
            {
                var part = document.WorkbookPart;
                var sheet = part.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Single(x => x.Name == "Паспорт системы");
                var cells = ((DocumentFormat.OpenXml.Packaging.WorksheetPart)part.GetPartById(sheet.Id)).Worksheet
                    .Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>()
                    .ToDictionary(c => c.CellReference.Value, c => c.InlineString != null ? c.InlineString.InnerText : c.CellValue?.Text);
                Assert.Equal(new[] { kp.NameView, kp.NameType(), "127.0.0.1" }, new[] { cells["B5"], cells["B6"], cells["B7"] });
            }
        }

        /// <summary>
        /// The QNX controller of the tree (the MP-04 on the direct channel) reached at the controller stand-in's
        /// FTP and Telnet servers: the project's ports point at them for the run (the settings are one static table).
        /// </summary>
        private Controller.StandIn StartQnxController(string dir, out Action restore)
        {
            var controller = new Controller.StandIn(new Controller.ControllerState(dir));
            var settings = new Melnoro.CfgFiles.Common.Wrappers.MelnoroProject.ConfigurationProject();
            var ports = new[] { settings.AppConfig_Protocol_FTP_PortNumber, settings.AppConfig_Protocol_Telnet_PortNumber, settings.AppConfig_Protocol_TCP_Timeout_MS };
            settings.AppConfig_Protocol_FTP_PortNumber = controller.StartFtp(0, "root", "1");
            settings.AppConfig_Protocol_Telnet_PortNumber = controller.StartTelnet(0, "root", "1", false);
            // a short TCP timeout: the program gives an operation up after it and tries again (a refused log-on three times),
            // which with the shipped 30 s runs past the tests' waits
            settings.AppConfig_Protocol_TCP_Timeout_MS = 3000;
            TheController.ControllerAgent.Physical.Agent.Host = "127.0.0.1";
            Select(TheController);
            restore = () =>
            {
                controller.Stop();
                settings.AppConfig_Protocol_FTP_PortNumber = ports[0];
                settings.AppConfig_Protocol_Telnet_PortNumber = ports[1];
                settings.AppConfig_Protocol_TCP_Timeout_MS = ports[2];
            };
            return controller;
        }

        /// <summary> The progress window of a service: closed once the service has completed (as its auto-close does). </summary>
        private static MessageBoxResult WaitCompleted(ServiceWorkProgressViewModel progress)
        {
            Assert.True(SpinWait.SpinUntil(() => progress.Completed, 60000), progress.Title + " did not complete");
            return MessageBoxResult.OK;
        }

        /// <summary>
        /// The command lines' window: it closes by itself once every command has completed well (NeedClose, raised
        /// after the command's output is stored); when one has failed the user closes it.
        /// </summary>
        private static void WaitClosed(Valnevia.Controls.ViewModel.CommandsViewModel commands)
        {
            Assert.True(SpinWait.SpinUntil(() => commands.NeedClose || commands.Commands.Any(c => c.Command.Result == Grid.Commands.CommandResult.Failed), 30000), "the command line did not complete");
        }

        /// <summary>
        /// The windows of a Service-tab job that sends command lines to the controller: its dialog is filled in and
        /// confirmed by fill, a progress window closes once its service has completed, the command lines' window once
        /// its commands have, and the text of a message shown is kept in notices.
        /// </summary>
        private static Func<ShowDialogMessage, MessageBoxResult> CommandLineWindows<T>(Action<T> fill, List<string> notices = null)
        {
            return msg =>
            {
                switch (msg.DataContext)
                {
                    case T dialog:
                        fill(dialog);
                        break;
                    case ServiceWorkProgressViewModel progress:
                        return WaitCompleted(progress);
                    case Valnevia.Controls.ViewModel.CommandsViewModel commands:
                        WaitClosed(commands);
                        break;
                    case SimpleDialogViewModel message:
                        notices?.Add(message.Message);
                        break;
                }
                return MessageBoxResult.OK;
            };
        }

        /// <summary>
        /// The firmware backup wizard (Service tab): with backup chosen, the next page saves the controller's
        /// files (logs left out) into the archive picked and shows the report; with restore chosen, a file
        /// changed on the controller since is put back from that archive.
        /// </summary>
        [Fact]
        public void BackupWizardSavesTheControllerToTheArchivePickedAndRestoresIt()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            var files = Path.Combine(dir, "etc", "cfg");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(Path.Combine(dir, "TM", "logs"));
            File.WriteAllText(Path.Combine(files, "link.ini"), "[Main]\nCutLength=100\n");
            File.WriteAllText(Path.Combine(dir, "TM", "logs", "kp.log"), "log");
            File.WriteAllText(Path.Combine(dir, "detect.txt"), "DETECT\n\"MP-04.02\"\nBoard:\nCPU=2|RAM=256\n");
            var detectPath = Melnoro.Model.Properties.Settings.Default.DetectServiceFilePath;
            var detect = Path.Combine(_shipped.Folder, "detect");
            File.WriteAllText(detect, "#!/bin/sh\n");
            Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detect;
            StartQnxController(dir, out var restore);
            try
            {
                _pickedFile = Path.Combine(_shipped.Folder, "north.zip");
                var reports = new List<string>();
                Func<bool, Func<ShowDialogMessage, MessageBoxResult>> wizard = backup => msg =>
                {
                    if (msg.DataContext is ServiceWorkProgressViewModel progress)
                        return WaitCompleted(progress);
                    var vm = (Melnoro.ViewModel.DialogViewModels.Backup.BackupFirmwareWizardViewModel)msg.DataContext;
                    vm.IsBackup = backup;
                    vm.IsRestore = !backup;
                    vm.SelectedPageIndex = 1;
                    Assert.Equal(1, vm.SelectedPageIndex);
                    reports.Add(vm.Report);
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.BackupControllersFirmwareCommand.CanExecute(null));
                _windows = wizard(true);
                ServiceVM.BackupControllersFirmwareCommand.Execute(null);
                using (var zip = System.IO.Compression.ZipFile.OpenRead(_pickedFile))
                    Assert.DoesNotContain(zip.Entries, e => e.FullName.Contains("kp.log"));
                Assert.False(string.IsNullOrWhiteSpace(reports[0]));

                File.WriteAllText(Path.Combine(files, "link.ini"), "changed");
                _windows = wizard(false);
                ServiceVM.BackupControllersFirmwareCommand.Execute(null);
                Assert.Equal("[Main]\nCutLength=100\n", File.ReadAllText(Path.Combine(files, "link.ini")));
            }
            finally
            {
                restore();
                Melnoro.Model.Properties.Settings.Default["DetectServiceFilePath"] = detectPath;
            }
        }

        /// <summary>
        /// The factory configuration (Service tab, FactoryConfigCommand): the factory files of the selected MP-04
        /// are sent to the controller with the scripts that install them, and the report of the install is read back.
        /// </summary>
        [Fact]
        public void FactoryConfigurationIsSentToTheController()
        {
            var dir = RunOnQnxController(ServiceVM.FactoryConfigCommand);

            // The post script has put the settings in /TM and removed itself; its report came back to the cache.
            Assert.Contains("NumeroChannels=2", File.ReadAllText(Path.Combine(dir, "TM", "link.ini")));
            Assert.Contains("[Main]", File.ReadAllText(Path.Combine(dir, "TM", "hilink.ini")));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "tmp", "MelnoroCfg")));
            Assert.False(File.Exists(Path.Combine(dir, "tmp", "ph_factoryFinish.cmd")));
            Assert.True(Melnoro.Model.Services.FileCache.FileExists(TheController.ControllerAgent.Physical, "/tmp/MelnoroRep/factoryConfig.txt", out var report));
            Assert.Contains("link.ini", File.ReadAllText(report));
        }

        /// <summary>
        /// A Service-tab command run on the QNX controller, its file system (with its /TM) in the folder returned: its
        /// progress window closes once the service has completed.
        /// </summary>
        private string RunOnQnxController(System.Windows.Input.ICommand command)
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            Directory.CreateDirectory(Path.Combine(dir, "TM"));
            StartQnxController(dir, out var restore);
            try
            {
                _windows = msg => WaitCompleted((ServiceWorkProgressViewModel)msg.DataContext);
                Assert.True(command.CanExecute(null));
                command.Execute(null);
            }
            finally
            {
                restore();
            }
            return dir;
        }

        /// <summary>
        /// The default configuration (Service tab, DefaultConfigCommand): the MP-04's default settings are installed on
        /// the controller (its task list and its type in uspd.ini), and the audit names the default configuration.
        /// </summary>
        [Fact]
        public void DefaultConfigurationIsInstalledOnTheController()
        {
            var dir = RunOnQnxController(ServiceVM.DefaultConfigCommand);

            Assert.Contains("stacan", File.ReadAllLines(Path.Combine(dir, "TM", "godbless.ini")));
            Assert.Contains("StructPO=2", File.ReadAllLines(Path.Combine(dir, "TM", "uspd.ini")));
            Assert.Contains("NumeroChannels=2", File.ReadAllLines(Path.Combine(dir, "TM", "link.ini")));
            Assert.Contains("Конфигурация по умолчанию", SimpleIoc.Default.GetInstance<Melnoro.Model.Services.Audit.IAudit>().ToString());
        }

        /// <summary>
        /// Changing a channel's password (Service tab, ChangePasswordChannelCommand): the dialog opens with its button
        /// off until the passwords are typed; its command line goes to
        /// the controller, which takes the new password and level for the channel picked when the old one is right;
        /// with a wrong old password the controller refuses, nothing changes and the failure is shown.
        /// </summary>
        [Fact]
        public void ChannelPasswordIsChangedOnTheControllerOnlyWithTheOldPassword()
        {
            var controller = StartQnxController(Path.Combine(_shipped.Folder, "kp"), out var restore);
            try
            {
                var notices = new List<string>();
                Func<string, Func<ShowDialogMessage, MessageBoxResult>> dialog = old => CommandLineWindows<Melnoro.ViewModel.DialogViewModels.ChangePasswordChannelCpViewModel>(change =>
                {
                    // as the dialog opens (nothing typed yet) its button is off
                    Assert.False(change.ChangePasswordCommand.CanExecute(null));
                    change.SelectedUserName = 1;
                    change.SelectedLevel = 1;
                    change.OldPassword = old;
                    change.NewPassword = change.RepeatPassword = "K2'pass";
                    Assert.True(change.ChangePasswordCommand.CanExecute(null));
                    change.ChangePasswordCommand.Execute(null);
                }, notices);
                Assert.True(ServiceVM.ChangePasswordChannelCommand.CanExecute(null));
                _windows = dialog("111111");
                ServiceVM.ChangePasswordChannelCommand.Execute(null);
                Assert.Empty(controller.State.ChannelPasswords);

                _windows = dialog("000000");
                ServiceVM.ChangePasswordChannelCommand.Execute(null);
                var set = controller.State.ChannelPasswords[2];
                Assert.Equal("K2'pass", set.Key);
                Assert.Equal((int)Melnoro.CfgFiles.Common.Lorap.AccessLevel.Medium, set.Value);
                Assert.Equal(new[] { "PasswordChangingFailed", "PasswordChanged" }, notices);
            }
            finally
            {
                restore();
            }
        }

        /// <summary>
        /// The meters' time (Service tab, CEETimeSettingsCommand → CEETimeSetViewModel): the time and season set in
        /// the dialog go to the meter ticked through the controller's usettime, and the request reads the meter's
        /// time back into its row. (The dialog's buttons call StartButton_Click / RequestButton_Click.)
        /// </summary>
        [Fact]
        public void MeterTimeIsSetOnTheControllerAndReadBackIntoItsRow()
        {
            var controller = StartQnxController(Path.Combine(_shipped.Folder, "kp"), out var restore);
            try
            {
                var kp = TheController.ControllerAgent.Physical;
                var space = SimpleIoc.Default.GetInstance<IAddressSpace>();
                space.TemplatesMeters(true).ToArray();
                var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
                template.Set(PropertyType.TemplateCsv, "SET4TM03");
                Workspace.AddObjectAsTemplate(kp.Object, template, template, kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().First());
                var meter = kp.Agents<AgentMeter>().Single();
                ((Melnoro.Model.KP.Task.Meter)meter.Device).UseAccounting = true;
                var set = new DateTime(2026, 3, 1, 10, 20, 30);
                string[] times = null;
                _windows = CommandLineWindows<CEETimeSetViewModel>(cee =>
                {
                    var row = Assert.Single(cee.Rows);
                    Assert.Equal(meter.ID_CEE, row.ID);
                    cee.setTimeModeValues.DateTimeToSet = set;
                    cee.setTimeModeValues.IsWinter = true;
                    cee.StartButton_Click(null, null);
                    var written = row.TimeCEE;
                    controller.State.MeterClocks[meter.ID_CEE] -= TimeSpan.FromHours(1);
                    cee.RequestButton_Click(null, null);
                    times = new[] { written, row.TimeCEE, row.Season, cee.TextBoxText };
                });
                Assert.True(ServiceVM.CEETimeSettingsCommand.CanExecute(null));
                ServiceVM.CEETimeSettingsCommand.Execute(null);

                Assert.InRange(controller.State.MeterTime(meter.ID_CEE), set.AddHours(-1), set.AddMinutes(-59));
                Assert.Equal("winter", controller.State.MeterSeasons[meter.ID_CEE]);
                Assert.NotNull(times);
                Assert.True(times[0].StartsWith("01.03 10:2") && times[1].StartsWith("01.03 09:2"), string.Join(" | ", times));
                Assert.Equal("winter", times[2]);
            }
            finally
            {
                restore();
            }
        }

        /// <summary>
        /// The firmware upgrade (Service tab, UpgradeFirmwareCommand → UpgradeFirmwareViewModel → FirmwareUpdater): the
        /// package picked for the selected KPR-01M (Linux) is sent part by part and the dialog closes itself; the
        /// controller ends with the package's versions.
        /// </summary>
        [Fact]
        public void FirmwarePackagePickedIsAppliedToTheLinuxController()
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            var controller = new Controller.StandIn(new Controller.ControllerState(dir));
            try
            {
                var agent = AddIecController(controller.StartIec104(0, 1, null));
                agent.ConnectionType = Melnoro.IKPBasis.KP.KP_EthernetConnectionType.IEC101_104;
                // device type 1: a KPR-01M v5
                var type = new lib60870.ParamVariant();
                type.SetValue((ushort)1);
                controller.State.Set((int)Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfoIECAddresses[Melnoro.Logic.KP.ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType.TypeDeviceControllerKPR], type);
                agent.Physical.Modification.SetValue(Melnoro.IKPBasis.KP.KP_Modif.KPR_01M_v5);
                agent.Physical.SetStoredCapabilities(true, Melnoro.IKPBasis.KP.KP_Capabilities.CAP_UPDATE_WITH_CHECK);
                Func<string, string, byte[]> tarGz = (name, text) =>
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var writer = SharpCompress.Writers.WriterFactory.Open(stream, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.GZip)))
                            writer.Write(name, new MemoryStream(Encoding.ASCII.GetBytes(text)), DateTime.Now);
                        return stream.ToArray();
                    }
                };
                _pickedFile = Path.Combine(_shipped.Folder, "update_2.2.0.tar.gz");
                using (var stream = File.Create(_pickedFile))
                using (var writer = SharpCompress.Writers.WriterFactory.Open(stream, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.GZip)))
                {
                    writer.Write("update.ini", new MemoryStream(Encoding.ASCII.GetBytes("[Main]\nUpdateVersion=2.2.0\nDevice=kpr_armv5\nUpdateFileName0=base.tgz\nUpdateFileName1=apps.tgz\n")), DateTime.Now);
                    writer.Write("base.tgz", new MemoryStream(tarGz("KPR/UPDATE/version.txt", "2.2.0\n")), DateTime.Now);
                    writer.Write("apps.tgz", new MemoryStream(tarGz("KPR/UPDATE/version1.txt", "2.2.0\n")), DateTime.Now);
                }
                UpgradeFirmwareViewModel upgrade = null;
                _windows = msg =>
                {
                    switch (msg.DataContext)
                    {
                        case UpgradeFirmwareViewModel dialog:
                            upgrade = dialog;
                            SpinWait.SpinUntil(() => upgrade.NeedClose || upgrade.Failed, 180000);
                            break;
                        case ServiceWorkProgressViewModel progress:
                            return WaitCompleted(progress);
                    }
                    // the notice that the controller's software has changed
                    return MessageBoxResult.OK;
                };
                Assert.True(ServiceVM.UpgradeFirmwareCommand.CanExecute(null));
                ServiceVM.UpgradeFirmwareCommand.Execute(null);

                Assert.True(upgrade.NeedClose, upgrade.Status);
                Assert.Equal(Melnoro.Model.Services.Update.TypeUpdate.LINUX_IEC_PARTS_OPTION_CHECK, upgrade.TypeFirmwareFile);
                Assert.Equal(new[] { "2.2.0\n", "2.2.0\n" }, new[] { "version.txt", "version1.txt" }.Select(f => File.ReadAllText(Path.Combine(dir, "KPR", f))));
            }
            finally
            {
                controller.Stop();
            }
        }

        /// <summary>
        /// Changing the controller's settings password (Service tab, ChangePasswordCpCommand → ChangePasswordCpViewModel):
        /// offered only once the new password is confirmed; the controller takes it for its system login, the
        /// configurator keeps it as the controller's password, restarts the controller and says so.
        /// </summary>
        [Fact]
        public void SettingsPasswordIsChangedOnTheControllerAndKept()
        {
            // The controller as the preparation finds it: its helper (the service program the configurator would send,
            // already there in the same version), its description and its system settings.
            var dir = Path.Combine(_shipped.Folder, "kp");
            Directory.CreateDirectory(Path.Combine(dir, "TM"));
            Directory.CreateDirectory(Path.Combine(dir, "etc", "config"));
            File.WriteAllText(Path.Combine(dir, "TM", "melnoro"), "#!/bin/sh\n# Version: 4.8.2\n");
            File.WriteAllText(Path.Combine(dir, "melnoro.ini"), "[Main]\nTHard=MP-04\nModif=2\nTotalDisk=8000\nFreeDisk=5000\nFID=14.2\n");
            File.WriteAllText(Path.Combine(dir, "etc", "config", "sysinit"), "#!/bin/sh\n");
            var servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = Path.Combine(dir, "TM", "melnoro");
            var controller = StartQnxController(dir, out var restore);
            try
            {
                var agent = TheController.ControllerAgent;
                var notices = new List<string>();
                _windows = CommandLineWindows<ChangePasswordCpViewModel>(change =>
                {
                    change.NewPassword = "N3w'pw";
                    change.ConfirmNewPassword = "N3w'pv";
                    Assert.False(change.ChangeSystemPasswordCommand.CanExecute(null));
                    change.ConfirmNewPassword = "N3w'pw";
                    Assert.True(change.ChangeSystemPasswordCommand.CanExecute(null));
                    change.ChangeSystemPasswordCommand.Execute(null);
                }, notices);
                Assert.True(ServiceVM.ChangePasswordCpCommand.CanExecute(null));
                ServiceVM.ChangePasswordCpCommand.Execute(null);

                Assert.Equal("N3w'pw", controller.State.SystemPassword("root", null));
                Assert.Equal("N3w'pw", agent.Password);
                Assert.Equal(1, controller.State.Restarts);
                Assert.Equal(new[] { "PasswordChanged" }, notices);
            }
            finally
            {
                restore();
                Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = servicePath;
            }
        }

        /// <summary>
        /// The configuration archive (controller window, ConfigViewModel.ExportCommand; the import's own steps): the
        /// archive exported from the controller, imported back after the controller was renamed, makes the controller
        /// anew with its name. (ImportCommand itself removes the old controller, which the controller trees' view
        /// models follow through DispatcherHelper.UIDispatcher.Invoke(Action), WPF's, which Mono lacks: so the import
        /// runs here as ImportFromMelnoroConfigArchive runs it, TreeConverter's read and ConfigDat.ToModel with the
        /// view model's DeleteController, on a controller no tree shows.)
        /// </summary>
        [Fact]
        public void ExportedConfigArchiveImportsBackWithItsName()
        {
            // A KPR-01M (its IEC-104 centre makes the configuration exportable), the controller window's.
            var space = SimpleIoc.Default.GetInstance<IAddressSpace>();
            var channel = space.AddObject(Workspace.Object, 239850);
            SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(channel, space.Dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerKPR01M), 1);
            Workspace.Refresh(false);
            var kp = Workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel);
            kp.Name = "КПР Восточная";
            var config = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.ConfigViewModel>();
            config.SelectedController = kp;
            var archive = Path.Combine(_shipped.Folder, "east");
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                // the archive's filter, the first one offered
                ((Microsoft.Win32.FileDialog)dialog).FilterIndex = 1;
                ((Microsoft.Win32.FileDialog)dialog).FileName = archive;
                return true;
            }));
            Assert.True(config.ExportCommand.CanExecute(null));
            config.ExportCommand.Execute(null);

            kp.Name = "КПР Западная";
            var imported = Melnoro.ImportExport.TreeConverter.LoadFromArchiveFile(archive + ".pcca", out var data, false);
            Assert.True(new Melnoro.CfgFiles.ConfigDat.ConfigDat().ToModel(kp, config.DeleteController, imported));
            var made = Workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel);
            Assert.NotSame(kp, made);
            Assert.Equal("КПР Восточная", made.Name);
            Assert.Equal("КПР Восточная", made.Agent.Name);

            // An archive without a controller's tree changes nothing and says so.
            Assert.False(new Melnoro.CfgFiles.ConfigDat.ConfigDat().ToModel(made, config.DeleteController, null));
            Assert.Same(made, Workspace.Controllers().Single(c => c.Agent.Object.Parent() == channel));
        }

        /// <summary>
        /// The cache archive (Service tab): every file of the configurator's folder goes into the zip picked,
        /// under the folder's name; nothing is written when the file dialog is cancelled.
        /// </summary>
        [Fact]
        public void CacheFolderIsArchivedToTheZipPicked()
        {
            var cached = Path.Combine(_shipped.Folder, "KP1", "Cache", "melnoro.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "[Main]");
            var zip = Path.Combine(Path.GetTempPath(), "melnoro-cache-" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                ServiceVM.CreateCacheDataArchiveCommand.Execute(null);
                Assert.False(File.Exists(zip));

                _pickedFile = zip;
                ServiceVM.CreateCacheDataArchiveCommand.Execute(null);
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                {
                    var root = Path.GetFileName(_shipped.Folder);
                    var entry = archive.GetEntry(root + "/KP1/Cache/melnoro.ini");
                    Assert.NotNull(entry);
                    Assert.Equal("[Main]", new StreamReader(entry.Open()).ReadToEnd());
                    Assert.Contains(archive.Entries, e => e.FullName == root + "/MelnoroDic.sql");
                }
            }
            finally
            {
                File.Delete(zip);
            }
        }

        /// <summary>
        /// The audit journal over a restart: the journal an earlier run left (a record made at 18:47) is written
        /// again with this run's start record, and the next run's start (the journal loaded as the locator loads it)
        /// reads both back with the times they were made at.
        /// </summary>
        [Fact]
        public void AuditJournalKeepsTheTimesOfItsRecordsOverARestart()
        {
            var storage = SimpleIoc.Default.GetInstance<IsolatedStorageService>();
            var earlier = storage.ReadFile("audit");
            try
            {
                storage.WriteFile(Encoding.UTF8.GetBytes("<Audit><Record ID=\"1\" Text=\"Запуск программы\" Time=\"12/03/2026 18:47:05.250\" /></Audit>"), "audit", "audit.new");
                // a start as the locator's makes the journal: loaded, its start record added (the journal written again)
                var second = new Melnoro.Model.Services.Audit.Audit();
                Assert.True(second.Load());
                second.AddRecord("Запуск программы", null);
                var records = second.Records().Select(r => r.Timestamp.ToString("dd.MM.yyyy HH:mm:ss.fff")).ToList();
                Assert.Equal("12.03.2026 18:47:05.250", records[0]);

                var next = new Melnoro.Model.Services.Audit.Audit();
                Assert.True(next.Load());
                Assert.Equal(records, next.Records().Select(r => r.Timestamp.ToString("dd.MM.yyyy HH:mm:ss.fff")));
                // these runs end here: no closing record of theirs goes into the journal later
                GC.SuppressFinalize(second);
                GC.SuppressFinalize(next);
            }
            finally
            {
                if (earlier != null) storage.WriteFile(earlier, "audit", "audit.new");
                else storage.DeleteFile("audit");
            }
        }

        /// <summary>
        /// The operator's audit journal (Main tab): a change of user cancelled at the log-on dialog is journalled
        /// after the program's start record; the journal window lists the records newest first, and its save writes the
        /// journal to the text file picked (nothing when the file dialog is cancelled).
        /// </summary>
        [Fact]
        public void AuditJournalListsTheRecordsNewestFirstAndIsSavedToTheFilePicked()
        {
            var commands = SimpleIoc.Default.GetInstance<CommandViewModel>();
            _windows = msg => msg.DataContext is LogonDialogViewModel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
            commands.LogonCommand.Execute(true);

            Melnoro.ViewModel.PageViewModels.Audit.AuditLogViewModel journal = null;
            _windows = msg => { journal = msg.DataContext as Melnoro.ViewModel.PageViewModels.Audit.AuditLogViewModel ?? journal; return MessageBoxResult.OK; };
            Assert.True(commands.JournalAuditCommand.CanExecute(null));
            commands.JournalAuditCommand.Execute(null);
            Assert.NotNull(journal);
            var texts = journal.Records.Select(r => r.Text).ToList();
            Assert.Equal(new[] { "Отмена авторизации", "Смена пользователя" }, texts.Take(2));
            Assert.StartsWith("Запуск программы", texts[2]);

            var file = Path.Combine(_shipped.Folder, "audit.txt");
            journal.SaveAuditJournalInFileCommand.Execute(null);
            Assert.False(File.Exists(file));
            _pickedFile = file;
            journal.SaveAuditJournalInFileCommand.Execute(null);
            var lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToList();
            Assert.EndsWith("Смена пользователя", lines[lines.Count - 2]);
            Assert.EndsWith("Отмена авторизации", lines.Last());
        }

        /// <summary>
        /// A change of user logged on with the right password: the journal gets the change and the log-on, and no
        /// cancelled log-on.
        /// </summary>
        [Fact]
        public void ChangeOfUserLoggedOnIsJournalledWithoutACancel()
        {
            _windows = msg =>
            {
                ((LogonDialogViewModel)msg.DataContext).Password = "secret";
                return MessageBoxResult.OK;
            };
            SimpleIoc.Default.GetInstance<CommandViewModel>().LogonCommand.Execute(true);

            var texts = SimpleIoc.Default.GetInstance<Melnoro.Model.Services.Audit.IAudit>().Records().Select(r => r.Text).ToList();
            Assert.Equal(new[] { "Смена пользователя", "Авторизация выполнена" }, texts.Skip(texts.Count - 2));
        }
    }
}
