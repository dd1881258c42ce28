using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using AddressSpaceStorage.Xml;
using Dialogs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Commands;
using Melnoro.Tests.Dictionaries;
using Melnoro.ViewModel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels;
using Xunit;
using ViewModelSettings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's jobs as the configurator runs them: the program started as App.OnStartup
    /// starts it (StartViewModel, ViewModelLocator, SimpleIoc, the shipped dictionary), the administrator logged on,
    /// an МП-04 on the direct channel selected in the controller list and its window opened; the commands of
    /// ConfigViewModel and ServiceViewModel then talk FTP and Telnet to a QNX controller stand-in on the loopback.
    /// Dialogs are answered through the messenger as the views answer them: a progress dialog when its work ends.
    /// </summary>
    [Collection("SimpleIoc")]
    public partial class ControllerWindowTests : IDisposable
    {
        private readonly ShippedDictionary _shipped = new ShippedDictionary();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "melnoro-kp-" + Guid.NewGuid().ToString("N"));
        private readonly Controller.StandIn _controller;
        private readonly object _window = new object();
        private readonly string _melnoroPath;
        private readonly string _servicePath;
        private readonly System.Configuration.SettingsLoadedEventHandler _reloaded;

        /// <summary> Every dialog the jobs showed: its view model and, for a progress dialog, its error. </summary>
        private readonly List<string> _dialogs = new List<string>();

        /// <summary> The view models of the other dialogs shown, in turn. </summary>
        private readonly List<object> _shown = new List<object>();

        /// <summary> The add dialog shown is a controller's, answered with what it picks (AddCp2). </summary>
        private bool _addController;

        private readonly ViewModelLocator _locator;
        private readonly ControllerMainViewModel _kp;

        public ControllerWindowTests()
        {
            ThreadPool.SetMinThreads(32, 32);
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);

            var settings = ViewModelSettings.Default;
            _melnoroPath = settings["MelnoroPath"] as string;
            settings["MelnoroPath"] = _shipped.Folder;
            _reloaded = (s, e) => settings["MelnoroPath"] = _shipped.Folder;
            settings.SettingsLoaded += _reloaded;
            File.Copy(ShippedDictionary.FindSql(), _shipped.SdfPath);
            // the service program the configurator sends to a QNX controller (not in the tree): a file with its version line
            _servicePath = Melnoro.Model.Properties.Settings.Default.MelnoroServiceFilePath;
            var service = Path.Combine(_shipped.Folder, "melnoro");
            File.WriteAllText(service, "#!/bin/sh\n# Version: 4.8.2\n");
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = service;
            MakeAddressSpace();

            SimpleIoc.Default.Reset();
            // the configurator's options: the controller's FTP and Telnet on the stand-in's ports
            // a short TCP timeout: the program gives an operation up after it and tries again (a refused log-on three times),
            // which with the shipped 30 s runs past the tests' waits
            var project = new ConfigurationProject { AppConfig_Protocol_FTP_PortNumber = ftp, AppConfig_Protocol_Telnet_PortNumber = telnet, AppConfig_Protocol_TCP_Timeout_MS = 3000 };
            SimpleIoc.Default.Register(() => project);
            Messenger.Default.Register<ShowDialogMessage>(_window, Answer);
            _locator = Start();

            // log on: the first administrator is registered
            var access = SimpleIoc.Default.GetInstance<IAccessLevel>();
            access.Users = Enumerable.Empty<User>();
            _locator.Main.FirstLogon();
            Assert.Equal("Администратор", access.CurrentUser.Username);

            // the controller chosen in the list (its window, a WPF one, is not opened here)
            _kp = _locator.Main.Channels.SelectMany(c => c.Controllers).Single();
            _kp.IsChecked = true;
            Assert.Same(_kp.ControllerAgent.Physical, _locator.State.SelectedController);
        }

        public void Dispose()
        {
            Messenger.Default.Unregister<ShowDialogMessage>(_window);
            // The controller window's view models stay registered on the messenger (CurrentMeteringsMainViewModel on
            // SelectionChangedMessage): a later test's selection would start their current-data collection on its
            // controllers (one on an OPC v3 channel asks COM and aborts the Mono host).
            Messenger.Reset();
            if (SimpleIoc.Default.IsRegistered<IsolatedStorageService>())
            {
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("protect");
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("LastLogonUser");
            }
            // the command managers' worker threads end (the program ends them with its process)
            if (SimpleIoc.Default.IsRegistered<ICommandManager>())
                ((Melnoro.Model.Services.Commands.CommandManager)SimpleIoc.Default.GetInstance<ICommandManager>()).Dispose();
            if (SimpleIoc.Default.IsRegistered<ICommandManagerTimeout>())
                ((Melnoro.Model.Services.Commands.CommandManager)SimpleIoc.Default.GetInstance<ICommandManagerTimeout>()).Dispose();
            var settings = ViewModelSettings.Default;
            settings.SettingsLoaded -= _reloaded;
            settings["MelnoroPath"] = _melnoroPath;
            Melnoro.Model.Properties.Settings.Default["MelnoroServiceFilePath"] = _servicePath;
            SimpleIoc.Default.Reset();
            _controller.Stop();
            _shipped.Dispose();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary> A progress dialog is answered once its work has ended; its title (and failure) is kept. </summary>
        internal static void AnswerProgress(ShowDialogMessage msg, ServiceWorkProgressViewModel progress, List<string> dialogs)
        {
            Assert.True(SpinWait.SpinUntil(() => progress.Completed, 60000), progress.Title + " did not end");
            // OnCompleted sets Completed before Failed; NeedClose comes last on success, a failure gets a moment
            SpinWait.SpinUntil(() => progress.NeedClose, 5000);
            lock (dialogs) dialogs.Add(progress.Title + (progress.Failed ? ": " + progress.ErrorMessage : string.Empty));
            msg.ProcessCallback(MessageBoxResult.OK);
        }

        /// <summary> The views' part: a dialog shown is answered; a progress dialog once its work has ended. </summary>
        private void Answer(ShowDialogMessage msg)
        {
            if (msg.DataContext is RegisterDialogViewModel register)
            {
                register.Password = "secret";
                register.RepeatPassword = "secret";
                register.OkCommand.Execute(null);
                return;
            }
            if (msg.DataContext is ServiceWorkProgressViewModel progress)
            {
                AnswerProgress(msg, progress, _dialogs);
                return;
            }
            lock (_dialogs) _shown.Add(msg.DataContext);
            // the module add's dialog is closed: its OK runs the add where Mono's WindowsBase can not (RunSlowOperation);
            // a controller's add (the Main tab's, AddCp2) takes what the dialog picks
            if (msg.DataContext is AddObjectViewModel)
            {
                msg.ProcessCallback(_addController ? MessageBoxResult.OK : MessageBoxResult.Cancel);
                return;
            }
            // a dialog that closes itself (its AutoClosePropertyName turns true) is answered then
            var autoClose = string.IsNullOrEmpty(msg.AutoClosePropertyName) ? null : msg.DataContext?.GetType().GetProperty(msg.AutoClosePropertyName);
            if (msg.IsModal && autoClose != null)
                Assert.True(SpinWait.SpinUntil(() => (bool)autoClose.GetValue(msg.DataContext), 60000), msg.Caption + " did not close");
            lock (_dialogs) _dialogs.Add((msg.DataContext?.GetType().Name ?? "message") + ": " + msg.Caption + " " + (msg.DataContext as SimpleDialogViewModel)?.Message);
            msg.ProcessCallback(msg.Button == MessageBoxButton.YesNo || msg.Button == MessageBoxButton.YesNoCancel ? MessageBoxResult.Yes : MessageBoxResult.OK);
        }

        /// <summary>
        /// The locator's start as StartViewModel runs it. The locator is one a process: when an earlier test has made
        /// it, its first step (the services of Init) is run again on the emptied container.
        /// </summary>
        private static ViewModelLocator Start()
        {
            EnterMelnoroExe();
            InitLocator();
            var start = new Melnoro.ViewModel.StartViewModel();
            Assert.True(SpinWait.SpinUntil(() => !start.Loading, 60000), "the start view kept loading");
            Assert.True(SimpleIoc.Default.IsRegistered<Workspace>(), "the start failed");
            return ViewModelLocator.Instance;
        }

        /// <summary> The locator's services (its Init) on an emptied container, when an earlier test has made the locator. </summary>
        internal static void InitLocator()
        {
            var lazy = (Lazy<ViewModelLocator>)typeof(ViewModelLocator).GetField("lazy", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (lazy.IsValueCreated)
                typeof(ViewModelLocator).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lazy.Value, null);
        }

        private static void EnterMelnoroExe()
        {
            if (Assembly.GetEntryAssembly() != null)
                return;
            try { AppDomain.CurrentDomain.ExecuteAssembly(typeof(Melnoro.ViewModel.StartViewModel).Assembly.Location); }
            catch (Exception) { }
        }

        /// <summary> The address space the start finds: the template library and an МП-04 on the direct channel, at the stand-in's address. </summary>
        private void MakeAddressSpace()
        {
            var dictionary = new DictionaryMelnoro { ConnectionString = _shipped.ConnectionString };
            dictionary.Load();
            var storage = StorageFactory.GetStorageInstance(Path.Combine(_shipped.Folder, ViewModelSettings.Default.AddressSpaceStoreXML));
            var space = new Grid.AddressSpace(dictionary, new MelnoroObjectFactory(), new MelnoroPropertyFactory(), storage, new InstantStoreStrategy(storage));
            var logic = new RightLogic.RightLogic();
            logic.Init(space);
            var server = space.AddObject(null, ObjectConsts.MelnoroRoot).ServerObject();
            space.AddObject(null, ObjectConsts.TemplateRoot);
            var workspace = new Workspace(space, server, logic, _shipped.Folder);
            workspace.Refresh(false);
            // the channel and the controller added as the tree's "add" adds them
            var channel = logic.AddObject(server, dictionary.GetObjectByID((int)ObjectConsts.MelnoroDirectConnect), 1);
            logic.AddObject(channel, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);
            workspace.Refresh(false);
            var kp = workspace.Controllers().Single();
            kp.Name = "КП Южная";
            kp.Agent.Host = "127.0.0.1";
            // reached over Ethernet with the Telnet connection type (an agent without these is TCP, NotConnected)
            kp.Agent.TypeProtocol = Melnoro.IKPBasis.KP.KP_Connect.Ethernet;
            kp.Agent.ConnectionType = Melnoro.IKPBasis.KP.KP_EthernetConnectionType.Telnet;
            storage.Close();
        }

        /// <summary>
        /// The controller window opened from the list, its view-model side: the WPF window the start shows on
        /// ViewModelState.ContenControllerOpen is left out.
        /// </summary>
        private void OpenControllerWindow()
        {
            typeof(ViewModelState).GetField("ContenControllerOpen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_locator.State, null);
            _locator.Main.ViewControllerContentCommand.Execute(null);
        }

        private ConfigViewModel Config => _locator.ConfigVM;

        private Melnoro.Model.KP.Controller Kp => _kp.ControllerAgent.Physical;

        /// <summary>
        /// The configuration is written to the controller (its files land in the controller's file system)
        /// and read back into the model: a value changed here after the write comes back as the controller has it.
        /// </summary>
        [Fact]
        public void ConfigurationIsWrittenToTheControllerAndReadBack()
        {
            Kp.Storage.DayStorageDeep = 45;
            Config.WriteCommand.Execute(null);
            Assert.True(File.Exists(Path.Combine(_dir, "TM", "accsrv.ini")), string.Join("\n", _dialogs));
            Assert.Contains("DemandDays=45", File.ReadAllText(Path.Combine(_dir, "TM", "accsrv.ini")));

            Kp.Storage.DayStorageDeep = 10;
            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            Assert.Equal(45, Kp.Storage.DayStorageDeep);
        }

        /// <summary>
        /// An МП-04 on its software line V14 (hilink.ini carries its Timemon switch) whose Timemon log is off
        /// (Timemon=0) keeps it off: the read takes it into the model and the next write does not turn it back on.
        /// </summary>
        [Fact]
        public void TimemonOffIsKeptThroughReadAndWrite()
        {
            Kp.SoftwareType = Melnoro.IKPBasis.KP.KP_Software.Version_14xx;
            Config.WriteCommand.Execute(null);
            var hilink = Path.Combine(_dir, "TM", "hilink.ini");
            File.WriteAllText(hilink, File.ReadAllText(hilink).Replace("Timemon=1", "Timemon=0"));

            Config.ReadCommandFiles.Execute(null);
            Assert.False(Kp.Log.Timemon, string.Join("\n", _dialogs));
            Config.WriteCommand.Execute(null);
            Assert.DoesNotContain("Timemon=1", File.ReadAllText(hilink));
        }

        /// <summary>
        /// Identification reads the controller's description (its service program's answer) into the model:
        /// software designation and checksum, disk size, the LAN interfaces' MACs.
        /// </summary>
        [Fact]
        public void IdentificationReadsTheControllersDescriptionIntoTheModel()
        {
            File.WriteAllText(Path.Combine(_dir, "melnoro.ini"),
                "[Main]\nName=КП Южная\nSData=1\nFID=MP04-2.1.7\nMD5=0123456789abcdef0123456789abcdef\nDisk=786432/1048576\n[en0]\nMAC=020000004801\n");
            Config.IdentificationCommand.Execute(null);

            Assert.Equal("MP04-2.1.7", Kp.Config.FactoryID);
            Assert.Equal("0123456789abcdef0123456789abcdef", Kp.Config.MD5_PO);
            Assert.Equal("020000004801", Kp.Config.MACAddress);
            Assert.Equal(1048576, Kp.Storage.MemoryTotal);
        }

        /// <summary>
        /// The Service tab: the controller is restarted, its clock set from the PC, and a line typed in the
        /// terminal runs in its shell with the answer shown; a Linux controller's clock is set too.
        /// </summary>
        [Fact]
        public void ServiceTabRestartsSetsTheClockAndRunsTerminalLines()
        {
            var service = SimpleIoc.Default.GetInstance<Melnoro.ViewModel.PageViewModels.Service.ServiceViewModel>();
            _controller.State.SetClock(new DateTime(2020, 1, 1));
            service.SetTimeCommand.Execute(null);
            Assert.InRange((_controller.State.Now - DateTime.Now).Duration().TotalSeconds, 0, 60);

            service.RestartCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => _controller.State.Restarts == 1, 30000), string.Join("\n", _dialogs));

            service.ShowTerminalCommand.Execute(null);
            var terminal = _shown.OfType<ControllerTerminalViewModel>().Single();
            terminal.CommandLine = "echo ready";
            terminal.SendCommandLineCommand.Execute(null);
            // the line runs in the controller's shell and stays in the terminal's history (its answer is shown through
            // DispatcherHelper.RunAsync, which Mono's WindowsBase cannot run: its Dispatcher.BeginInvoke(Delegate, ...)
            // is not implemented)
            Assert.True(SpinWait.SpinUntil(() => _controller.TelnetReceived.Contains("echo ready"), 30000));
            Assert.Equal(new[] { "echo ready" }, terminal.PrevCommands);

            // a Linux controller's clock: the command line goes over IEC 60870-5-104 (file 250), the controller's answer
            // (file 251) completes it and its window closes by itself
            var kpr = AddIecController(_controller.StartIec104(0, 1, "000000"));
            kpr.IsChecked = true;
            _controller.State.SetClock(new DateTime(2020, 1, 1));
            service.SetTimeCommand.Execute(null);
            Assert.InRange((_controller.State.Now - DateTime.Now).Duration().TotalSeconds, 0, 60);
            Assert.True(_shown.OfType<Valnevia.Controls.ViewModel.CommandsViewModel>().Last().NeedClose, string.Join("\n", _dialogs));
        }

        /// <summary>
        /// The controller window opened from the list (its command sets the window's controller) and its
        /// configuration exported to a config archive (.pcca): the archive, as the import reads it
        /// (TreeConverter.LoadFromArchiveFile), is the controller with its values and its meter. The import itself
        /// (ConfigDat.ToModel) replaces the controller object, and the window's component tree removes the old one's
        /// nodes through WPF's Dispatcher.Invoke(Action), which Mono's WindowsBase lacks: it is not run here.
        /// </summary>
        [Fact]
        public void ConfigArchiveIsExportedAsTheImportReadsIt()
        {
            // a meter from the template library on the controller's second RS-485 port (export is offered for it)
            var space = SimpleIoc.Default.GetInstance<Grid.IAddressSpace>();
            space.TemplatesMeters(true).ToArray();
            var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
            template.Set(PropertyType.TemplateCsv, "SET4TM03");
            var port = Kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().ElementAt(1);
            SimpleIoc.Default.GetInstance<Workspace>().AddObjectAsTemplate(Kp.Object, template, template, port);
            ((Melnoro.Model.KP.Task.Meter)Kp.Agents<AgentMeter>().Single().Device).DeviceAddress = "17";
            Kp.Storage.DayStorageDeep = 45;

            OpenControllerWindow();
            Assert.Same(Kp, Config.SelectedController);

            var archive = Path.Combine(_dir, "kp");
            // the operator picks the archive type (the first filter) and names the file
            AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", (Func<object, bool>)(dialog =>
            {
                var file = (Microsoft.Win32.FileDialog)dialog;
                file.FilterIndex = 1;
                file.FileName = archive;
                return true;
            }));
            try
            {
                Assert.True(Config.ExportCommand.CanExecute(null));
                Config.ExportCommand.Execute(null);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Microsoft.Win32.FileDialog", null);
            }
            Assert.Empty(_dialogs);
            byte[] crc;
            var read = Melnoro.ImportExport.TreeConverter.LoadFromArchiveFile(archive + ".pcca", out crc, false);
            Assert.Equal((int)ObjectConsts.MelnoroControllerMP04, read.DefinitionId);
            Assert.Equal(45, read.Get(PropertyType.DayStorageDeep, 0));
            Func<Melnoro.ImportExport.SmallObject, IEnumerable<Melnoro.ImportExport.SmallObject>> tree = null;
            tree = o => new[] { o }.Concat((o.Links ?? new List<Melnoro.ImportExport.SmallLink>()).SelectMany(l => tree(l.To)));
            Assert.Contains(tree(read), o => o.DefinitionId != read.DefinitionId && o.Properties != null
                && o.Properties.Any(p => p.Type == PropertyType.DeviceAddress && Convert.ToString(p.GetRawValue()) == "17"));
        }
    }
}
