using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Commands;
using Melnoro.Tests.Dictionaries;
using Melnoro.Tests.Start;
using Melnoro.ViewModel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Main.Ribbon;
using Melnoro.ViewModel.Main.Ribbon.Tabs;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Xunit;
using ViewModelSettings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The controller window's pages behind the ribbon's tabs (current data, event logs, oscillograms) and the
    /// addressing comparison, as the configurator runs them: the program started, the administrator logged on, the
    /// controller selected in the list and its window opened; a tab picked in the window's ribbon shows its page
    /// (VisibilityViewModel by the tab's function), whose commands then talk to the controller stand-in on the
    /// loopback. Dialogs are answered through the messenger as the views answer them.
    /// </summary>
    [Collection("SimpleIoc")]
    public class PagesTests : IDisposable
    {
        private readonly ShippedDictionary _shipped = new ShippedDictionary();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "melnoro-kp-" + Guid.NewGuid().ToString("N"));
        private readonly Controller.StandIn _controller;
        private readonly object _window = new object();
        private readonly string _melnoroPath;
        private readonly byte[] _iv;
        private readonly System.Configuration.SettingsLoadedEventHandler _reloaded;
        private readonly ViewModelLocator _locator;

        /// <summary> Every dialog the jobs showed: its view model and, for a progress dialog, its error. </summary>
        private readonly List<string> _dialogs = new List<string>();

        public PagesTests()
        {
            ThreadPool.SetMinThreads(32, 32);
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);

            var settings = ViewModelSettings.Default;
            _melnoroPath = settings["MelnoroPath"] as string;
            _iv = Secrets.AccessLevelStorageIV;
            settings["MelnoroPath"] = _shipped.Folder;
            _reloaded = (s, e) => settings["MelnoroPath"] = _shipped.Folder;
            settings.SettingsLoaded += _reloaded;
            Secrets.AccessLevelStorageIV = Encoding.ASCII.GetBytes("0123456789abcdef");
            File.Copy(ShippedDictionary.FindSql(), _shipped.SdfPath);
            MakeAddressSpace();

            SimpleIoc.Default.Reset();
            Messenger.Reset();
            // the configurator's options: the controller's FTP and Telnet on the stand-in's ports
            var project = new ConfigurationProject { AppConfig_Protocol_FTP_PortNumber = ftp, AppConfig_Protocol_Telnet_PortNumber = telnet, AppConfig_Protocol_TCP_Timeout_MS = 3000 };
            SimpleIoc.Default.Register(() => project);
            Messenger.Default.Register<ShowDialogMessage>(_window, Answer);
            StartTests.EnterMelnoroExe();
            ControllerWindowTests.InitLocator();
            var start = new StartViewModel();
            Assert.True(SpinWait.SpinUntil(() => !start.Loading, 60000), "the start view kept loading");
            _locator = ViewModelLocator.Instance;

            var access = SimpleIoc.Default.GetInstance<IAccessLevel>();
            access.Users = Enumerable.Empty<User>();
            _locator.Main.FirstLogon();
            Assert.Equal("Администратор", access.CurrentUser.Username);
        }

        public void Dispose()
        {
            Messenger.Default.Unregister<ShowDialogMessage>(_window);
            Messenger.Reset();
            if (SimpleIoc.Default.IsRegistered<IsolatedStorageService>())
            {
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("protect");
                SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("LastLogonUser");
            }
            // the command managers' worker threads end (the program ends them with its process)
            if (SimpleIoc.Default.IsRegistered<ICommandManager>())
                ((CommandManager)SimpleIoc.Default.GetInstance<ICommandManager>()).Dispose();
            if (SimpleIoc.Default.IsRegistered<ICommandManagerTimeout>())
                ((CommandManager)SimpleIoc.Default.GetInstance<ICommandManagerTimeout>()).Dispose();
            var settings = ViewModelSettings.Default;
            settings.SettingsLoaded -= _reloaded;
            settings["MelnoroPath"] = _melnoroPath;
            Secrets.AccessLevelStorageIV = _iv;
            SimpleIoc.Default.Reset();
            _controller.Stop();
            _shipped.Dispose();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary> The views' part: a progress dialog is answered once its work has ended, any other dialog with OK. </summary>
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
                Assert.True(SpinWait.SpinUntil(() => progress.Completed, 60000), progress.Title + " did not end");
                lock (_dialogs) _dialogs.Add(progress.Title + (progress.Failed ? ": " + progress.ErrorMessage : string.Empty));
                msg.ProcessCallback(MessageBoxResult.OK);
                return;
            }
            lock (_dialogs) _dialogs.Add((msg.DataContext?.GetType().Name ?? "message") + ": " + msg.Caption + " " + (msg.DataContext as SimpleDialogViewModel)?.Message);
            msg.ProcessCallback(MessageBoxResult.OK);
        }

        /// <summary> The address space the start finds: an МП-04 (QNX) on the direct channel, at the stand-in's address. </summary>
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
            var channel = logic.AddObject(server, dictionary.GetObjectByID((int)ObjectConsts.MelnoroDirectConnect), 1);
            logic.AddObject(channel, dictionary.GetObjectByID((int)ObjectConsts.MelnoroControllerMP04), 1);
            workspace.Refresh(false);
            var kp = workspace.Controllers().Single();
            kp.Name = "КП Южная";
            kp.Agent.Host = "127.0.0.1";
            storage.Close();
        }

        /// <summary>
        /// The controller picked in the list and its window opened (the window's view model: the WPF window the start
        /// shows is left out); the ribbon of the window then offers the tabs of the controller.
        /// </summary>
        private ConfigRibbonViewModel OpenControllerWindow(ControllerMainViewModel kp)
        {
            _locator.Main.UncheckAll();
            kp.IsChecked = true;
            typeof(ViewModelState).GetField("ContenControllerOpen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_locator.State, null);
            _locator.Main.ViewControllerContentCommand.Execute(null);
            return _locator.MainDetail.Ribbon;
        }

        private ControllerMainViewModel Qnx => _locator.Main.Channels.SelectMany(c => c.Controllers).Single(c => c.ControllerAgent.Physical.Name == "КП Южная");

        /// <summary>
        /// Current data (survey A row 42): the current data tab shows its page for an МП-04; the page lists the
        /// controller's current meterings, and the original data, once picked, is collected from the controller (its
        /// helper's snapshot /ram/current.data): the page's state names the snapshot's generation. Stopped from the tab, it says so.
        /// </summary>
        [Fact]
        public void CurrentDataOfAQnxControllerIsShownOnItsPage()
        {
            var time = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var snapshot = new List<byte> { 1 };                                // version
            snapshot.AddRange(BitConverter.GetBytes(42u));                      // generation
            snapshot.AddRange(new byte[] { 1, 0xFF, 0xFF });                    // all data, not a channel's, all groups
            snapshot.AddRange(BitConverter.GetBytes((int)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds));
            snapshot.AddRange(BitConverter.GetBytes(0u));                       // records
            Directory.CreateDirectory(Path.Combine(_dir, "ram"));
            File.WriteAllBytes(Path.Combine(_dir, "ram", "current.data"), snapshot.ToArray());

            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            var page = SimpleIoc.Default.GetInstance<CurrentDataMainViewModel>();
            Assert.True(page.IsSelected);
            var meterings = Assert.IsType<CurrentMeteringsMainViewModel>(page.SelectedData);
            var origin = meterings.Centers.OfType<CurrentMeteringsExViewModel>().Single(c => c.CenterNumber == -1);
            meterings.SelectedCenter = origin;
            try
            {
                // collecting is started from the tab (the choice is kept in the user's settings: the program's close stops it)
                if (meterings.StartCollectingCommand.CanExecute(null))
                    meterings.StartCollectingCommand.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => origin.State != null && origin.State.Contains("42"), 30000), origin.State + "\n" + string.Join("\n", _dialogs));
                Assert.False(origin.HaveError);
            }
            finally
            {
                meterings.StopCollectingCommand.Execute(null);
            }
            Assert.Equal(global::Common.Strings.Properties.Resources.DataCollectionIsStoped, origin.State);
        }
    }
}
