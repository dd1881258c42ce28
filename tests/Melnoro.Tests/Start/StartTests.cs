using System;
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
using Melnoro.Model.KP;
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Tests.Dictionaries;
using Melnoro.ViewModel;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Xunit;
using ViewModelSettings = Melnoro.ViewModel.Properties.Settings;

namespace Melnoro.Tests.Start
{
    /// <summary>
    /// The configurator's start as App.OnStartup joins it, short of showing windows: the
    /// start view model loads the dictionary and the address space through ViewModelLocator, the
    /// view-model half of ShowMainViewCommand gives the two windows' view models, and FirstLogon
    /// registers the first administrator; the next logon checks the password.
    /// </summary>
    [Collection("SimpleIoc")]
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheAddressSpaceAndTheFirstLogonRegistersTheAdministrator()
        {
            using (var shipped = new ShippedDictionary())
            {
                var settings = ViewModelSettings.Default;
                var melnoroPath = settings["MelnoroPath"];
                // MelnoroPath points the dictionary (%ProgramData%), the address space and the
                // documents (%PUBLIC%\Documents) at the test's folder; the storage's vector comes from the
                // program's config (Melnoro App.config, the tests' config).
                settings["MelnoroPath"] = shipped.Folder;
                // ViewModelLocator.Init upgrades (reloads) the settings: the value is given again.
                System.Configuration.SettingsLoadedEventHandler reloaded = (s, e) => settings["MelnoroPath"] = shipped.Folder;
                settings.SettingsLoaded += reloaded;
                File.Copy(ShippedDictionary.FindSql(), shipped.SdfPath);
                MakeAddressSpace(shipped);
                var window = new object();
                try
                {
                    SimpleIoc.Default.Reset();
                    EnterMelnoroExe();
                    ViewModels.ControllerWindowTests.InitLocator();
                    var start = new StartViewModel();
                    Assert.True(SpinWait.SpinUntil(() => !start.Loading, 60000), "the start view kept loading");
                    // The Workspace that Load checks is kept over the root's server object.
                    Assert.Equal(ObjectType.Server, SimpleIoc.Default.GetInstance<Workspace>().Object.Definition.Type);

                    // ShowMainViewCommand's view models: the controller list and the controller window.
                    var locator = ViewModelLocator.Instance;
                    ControllersListViewModel main = locator.Main;
                    ContentControllerViewModel detail = locator.MainDetail;
                    Assert.NotNull(detail);
                    var channel = main.Channels.Single(c => c.Channel.Name == "Канал Север");
                    var controller = channel.Controllers.Single();
                    Assert.Equal("КП Северная", controller.ControllerAgent.Physical.Name);

                    // FirstLogon with no administrator: the registration dialog; with one, the
                    // logon dialog, asked again until the password is right.
                    var logons = 0;
                    Messenger.Default.Register<ShowDialogMessage>(window, msg =>
                    {
                        if (msg.DataContext is RegisterDialogViewModel register)
                        {
                            register.Password = "secret";
                            register.RepeatPassword = "secret";
                            register.OkCommand.Execute(null);
                        }
                        else if (msg.DataContext is LogonDialogViewModel logon)
                        {
                            logon.Password = ++logons == 1 ? "wrong" : "secret";
                            msg.ProcessCallback(MessageBoxResult.OK);
                        }
                    });
                    var access = SimpleIoc.Default.GetInstance<IAccessLevel>();
                    access.Users = Enumerable.Empty<User>();
                    main.FirstLogon();
                    Assert.Equal("Администратор", access.CurrentUser.Username);
                    Assert.Equal(0, logons);

                    main.FirstLogon();
                    Assert.Equal(2, logons);
                    Assert.Equal("Администратор", access.CurrentUser.Username);
                    Assert.EndsWith(" -- Администратор", main.Title);
                }
                finally
                {
                    Messenger.Default.Unregister<ShowDialogMessage>(window);
                    if (SimpleIoc.Default.IsRegistered<IsolatedStorageService>())
                    {
                        SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("protect");
                        SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("LastLogonUser");
                    }
                    settings.SettingsLoaded -= reloaded;
                    settings["MelnoroPath"] = melnoroPath;
                    SimpleIoc.Default.Reset();
                }
            }
        }

        /// <summary>
        /// Melnoro.exe as the entry assembly, as when the program runs (the locator and the windows'
        /// titles read its version): Mono takes the assembly run in the domain as its entry assembly,
        /// and App's Main, which shows WPF windows, does not run here.
        /// </summary>
        internal static void EnterMelnoroExe()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() != null)
                return;
            try { AppDomain.CurrentDomain.ExecuteAssembly(typeof(StartViewModel).Assembly.Location); }
            catch (Exception) { }
            Assert.Equal("Melnoro", System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name);
        }

        /// <summary>
        /// The address space the start finds: a channel with a controller, made from the template
        /// library over the shipped dictionary and stored where the configurator keeps it.
        /// </summary>
        internal static void MakeAddressSpace(ShippedDictionary shipped)
        {
            var dictionary = new DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
            dictionary.Load();
            var storage = StorageFactory.GetStorageInstance(Path.Combine(shipped.Folder, ViewModelSettings.Default.AddressSpaceStoreXML));
            var space = new Grid.AddressSpace(dictionary, new MelnoroObjectFactory(), new MelnoroPropertyFactory(), storage, new InstantStoreStrategy(storage));
            var logic = new RightLogic.RightLogic();
            logic.Init(space);
            // The root and its server object, over which the configurator keeps its Workspace.
            var server = space.AddObject(null, ObjectConsts.MelnoroRoot).ServerObject();
            var workspace = new Workspace(space, server, logic, shipped.Folder);
            workspace.Refresh(false);
            space.AddObject(null, ObjectConsts.TemplateRoot);
            var templates = space.MelnoroTemplates();
            var channelTemplate = space.AddObject(templates, ObjectConsts.MelnoroOpc3Connect);
            var channel = workspace.AddObjectAsTemplate(server, channelTemplate, channelTemplate);
            channel.Name = "Канал Север";
            var agentTemplate = space.AddObject(templates, ObjectConsts.MelnoroControllerMP04_Agent);
            workspace.AddObjectAsTemplate(channel, agentTemplate, agentTemplate);
            workspace.Controllers().Single().Name = "КП Северная";
            storage.Close();
        }
    }
}
