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
    public class MainAndServiceTests : IDisposable
    {
        private readonly ShippedDictionary _shipped = new ShippedDictionary();
        private readonly object _window = new object();
        private readonly object _melnoroPath;
        private readonly byte[] _iv;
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
            _iv = Secrets.AccessLevelStorageIV;
            settings["MelnoroPath"] = _shipped.Folder;
            _reloaded = (s, e) => settings["MelnoroPath"] = _shipped.Folder;
            settings.SettingsLoaded += _reloaded;
            Secrets.AccessLevelStorageIV = Encoding.ASCII.GetBytes("0123456789abcdef");
            File.Copy(ShippedDictionary.FindSql(), _shipped.SdfPath);
            StartTests.MakeAddressSpace(_shipped);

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
            Messenger.Default.Unregister<ShowDialogMessage>(_window);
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
            Secrets.AccessLevelStorageIV = _iv;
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

        private ControllersListViewModel Main => _locator.Main;
        private Workspace Workspace => SimpleIoc.Default.GetInstance<Workspace>();
        private ServiceViewModel ServiceVM => SimpleIoc.Default.GetInstance<ServiceViewModel>();

        /// <summary> Selects one item of the controller tree, as a click does. </summary>
        private void Select(Melnoro.ViewModel.PageViewModels.ComponentConfigViewModel item)
        {
            Main.UncheckAll();
            item.IsChecked = true;
        }

        private ControllerMainViewModel TheController => Main.Channels.Single(c => c.Name.StartsWith("Канал Север")).Controllers.Single();

        /// <summary>
        /// Adding a controller from the Main tab: with a channel selected, the add dialog offers the controllers
        /// the dictionary allows there (grouped, the maker's devices first); the one picked is made from its
        /// template under the channel and shows in the tree. Deleting it removes it with its cache folder.
        /// </summary>
        [Fact]
        public void ControllerIsAddedFromTheAddDialogAndDeletedWithItsCache()
        {
            var channel = Main.Channels.Single(c => c.Name.StartsWith("Канал Север"));
            Select(channel);
            Assert.True(Main.AddDeviceCommand.CanExecute(null));
            string[] offered = null;
            _windows = msg =>
            {
                var add = (AddObjectViewModel)msg.DataContext;
                offered = add.ObjectsNames;
                Assert.Equal("КПР-01М", add.SelectedObject.Name);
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
    }
}
