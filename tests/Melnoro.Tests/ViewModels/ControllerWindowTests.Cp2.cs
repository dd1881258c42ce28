using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.KP;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// A КП400 CP2 (definition 200101, ControllerCP2) in the started program of ControllerWindowTests: it runs through
    /// the controller window, the information panel, the QNX writers and readers and the config archive it shares with
    /// the МП-04, on the properties, relations and tags the shipped dictionary gives it.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// The КП400 CP2 added from the Main tab's add dialog on the direct channel (the dialog picks it first), reached
        /// at the stand-in's address as the МП-04 of the fixture is, and chosen in the controller list.
        /// </summary>
        private ControllerMainViewModel AddCp2()
        {
            var channel = _locator.Main.Channels.Single(c => c.Controllers.Contains(_kp));
            _locator.Main.UncheckAll();
            channel.IsChecked = true;
            _addController = true;
            _locator.Main.AddDeviceCommand.Execute(null);
            _addController = false;
            var item = channel.Controllers.Single(c => c.ControllerAgent.Physical is ControllerCP2);
            item.ControllerAgent.Host = "127.0.0.1";
            item.ControllerAgent.TypeProtocol = Melnoro.IKPBasis.KP.KP_Connect.Ethernet;
            item.ControllerAgent.ConnectionType = Melnoro.IKPBasis.KP.KP_EthernetConnectionType.Telnet;
            _locator.Main.UncheckAll();
            item.IsChecked = true;
            OpenControllerWindow();
            return item;
        }

        /// <summary>
        /// The window's component tree hears the controller's children (ComponentConfigViewModel.ChildrenChanged) and removes
        /// a node through WPF's Dispatcher.Invoke(Action), which Mono's WindowsBase lacks: the window's read, which replaces
        /// the controller, runs with those handlers taken off.
        /// </summary>
        private static void TakeOffTreeHandlers(ComponentConfigViewModel node)
        {
            var handler = (NotifyCollectionChangedEventHandler)Delegate.CreateDelegate(typeof(NotifyCollectionChangedEventHandler), node, "ChildrenChanged");
            for (int i = 0; i < 4; i++)
                node.BaseObject.Children.CollectionChanged -= handler;
            foreach (var child in node.Childs)
                TakeOffTreeHandlers(child);
        }

        /// <summary>
        /// The CP2 selected in its window's component tree shows the information panel of a controller: its MAC, software
        /// designation and checksum.
        /// </summary>
        [Fact]
        public void Cp2SelectedInItsWindowShowsTheInformationPanel()
        {
            var cp2 = AddCp2().ControllerAgent.Physical;
            var root = SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single();
            root.IsChecked = false;
            root.IsChecked = true;

            Assert.Same(cp2, Config.SelectedController);
            Assert.Equal(new object[] { cp2.Config.Properties.MACAddress, cp2.Config.Properties.FactoryID, cp2.Config.Properties.MD5_PO },
                Config.Info.Properties.Properties.Select(p => (object)p.Property));
            Assert.Empty(_dialogs);
        }

        /// <summary>
        /// A CP2 written to the controller, then renamed here, comes back with the name the controller has, with no load
        /// problem: by the full read (link.ini, hilink.ini, accsrv.ini) and by the window's read (the config archive).
        /// </summary>
        [Fact]
        public void Cp2WrittenThenRenamedComesBackWithItsNameByTheFullAndTheWindowsRead()
        {
            var item = AddCp2();
            var cp2 = item.ControllerAgent.Physical;
            cp2.Name = "КП400 Сосновка";
            Config.WriteCommand.Execute(null);
            Assert.True(File.Exists(Path.Combine(_dir, "TM", "config.dat.arh")), string.Join("\n", _dialogs));

            cp2.Name = "КП400 Другой";
            _dialogs.Clear();
            Config.ReadCommandFiles.Execute(null);
            cp2 = item.ControllerAgent.Physical;
            Assert.Equal("КП400 Сосновка", cp2.Name);
            Assert.Empty(cp2.CfgLoadProblems);

            cp2.Name = "КП400 Другой";
            TakeOffTreeHandlers(SimpleIoc.Default.GetInstance<ComponentsConfigViewModel>().ControllerModules.Single());
            Config.ReadCommand.Execute(null);
            Assert.NotSame(cp2, item.ControllerAgent.Physical);
            cp2 = item.ControllerAgent.Physical;
            Assert.Equal("КП400 Сосновка", cp2.Name);
            Assert.Empty(cp2.CfgLoadProblems);
        }
    }
}
