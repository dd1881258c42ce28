using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP;
using Melnoro.Model.Services.Audit;
using Melnoro.UDPclient;
using Melnoro.ViewModel.DialogViewModels.ControllerSearch;
using OPC;
using ValneviaControllerType = OPCBase.ValneviaControllerType;
using Xunit;
using ModelSettings = Melnoro.Model.Properties.Settings;

namespace Melnoro.Tests.ViewModels
{
    public partial class MainAndServiceTests
    {
        /// <summary>
        /// The search behind an OPC adapter (Main tab, SearchControllerCommand on an OPC v3 channel →
        /// OpcControllerSearchViewModel → OpcChannelSearch): the controllers the OPC server has (the OPC DA stand-in's
        /// tree) are listed with their descriptions; the one ticked, with the type picked, is added under the channel
        /// with its OPC tag and the controller's name, and the audit says so. (Only the search and the add run: a command to the added
        /// controller would go through KPDispatcher to the OPC runtime, a COM server Mono cannot start.)
        /// </summary>
        [Fact]
        public void ControllerFoundBehindTheOpcServerIsAddedToTheChannel()
        {
            OpcDaSpace.Clear();
            OpcDaSpace.PropertyNames[1] = "Описание";
            OpcDaSpace.PropertyNames[2] = "Тип_ЦП";
            try
            {
                var opcChannel = OpcDaSpace.Add(OpcDaSpace.Root, "Канал_1", 1, 0, 1);
                OpcDaSpace.SetValue(opcChannel, 1, "Подстанция");
                var opcKp = OpcDaSpace.Add(opcChannel, "КП_2", 2, 0, 2);
                OpcDaSpace.SetValue(opcKp, 1, "КП Север");
                OpcDaSpace.SetValue(opcKp, 2, (int)ValneviaControllerType.CP2NewStructure);

                // an OPC v3 channel added to the tree and selected
                var channelObject = SimpleIoc.Default.GetInstance<IRightLogic>().AddObject(Workspace.Object, SimpleIoc.Default.GetInstance<IAddressSpace>().Dictionary.GetObjectByID((int)ObjectConsts.MelnoroOpc3Connect), 1);
                Workspace.Refresh(false);
                Main.ReloadChannels();
                var channel = Main.Channels.Single(c => c.BaseObject.Object == channelObject);
                Select(channel);
                Assert.True(Main.SearchControllerCommand.CanExecute(null));

                OpcControllerSearchViewModel search = null;
                _windows = msg =>
                {
                    search = (OpcControllerSearchViewModel)msg.DataContext;
                    var found = search.Controllers.Single();
                    found.IsChecked = true;
                    found.SelectedType = found.Types.Single(t => t.Definition.ID == (int)ObjectConsts.MelnoroControllerMP04_Agent);
                    return MessageBoxResult.OK;
                };
                Main.SearchControllerCommand.Execute(null);

                var listed = search.Controllers.Single();
                Assert.Equal(new[] { "Канал_1.КП_2", "Подстанция", "КП_2", "КП Север" }, new[] { listed.OpcTag, listed.Channel, listed.Kp, listed.Name });
                var added = Workspace.Controllers().Single(c => c.Agent.Object.Parent() == channelObject);
                Assert.Equal("Канал_1.КП_2", added.Agent.Object.Get<string>(PropertyType.PropOpcID));
                Assert.Equal("КП Север", added.Agent.Object.Get<string>(PropertyType.DPROP_NAME));
                Assert.Contains("Добавлен, найденный ранее контроллер " + added.NameTypeConnectInfo, SimpleIoc.Default.GetInstance<IAudit>().ToString());
            }
            finally
            {
                OpcDaSpace.Clear();
            }
        }

        /// <summary>
        /// The LAN search (Main tab, SearchControllerCommand on the direct channel → ControllerSearchViewModel), its steps
        /// as the dialog takes them (the dialog writes its log through WPF's dispatcher, which Mono's WindowsBase cannot
        /// run): KPUDPService finds the controller stand-in (the broadcast address and port settings at the loopback), each
        /// controller found is listed by a FoundedDeviceViewModel against the configured ones (a new one green), and the
        /// one ticked is added by the program's Workspace as SearchControllerDirect adds it: on the direct channel, under
        /// the name it gave, with the MAC and the addresses of its LAN1 and the UID it reports; found again it is listed as
        /// known (grey), and adding it again gives the same controller, not a second one.
        /// </summary>
        [Fact]
        public void ControllerFoundByTheLanSearchIsAddedOnceByItsMac()
        {
            OnLanSearch("[Main]\nName=КП Север\nUID=41\n", (channel, search) =>
            {
                var found = search();
                Assert.True(found.IsNew);
                Assert.Equal(Colors.PaleGreen, found.Background.Color);
                found.IsChecked = true;
                var added = Workspace.AddDetectedController(channel, found.Info, found.CurrentInterface.IPSection);

                Assert.Same(channel, added.Agent.Object.Parent());
                Assert.Equal(new[] { "КП Север", "020000004801" }, new[] { added.Name, added.Config.MACAddress });
                var lan1 = LogicNetwork.GetInterfaces(added.InterfacesLan().First(), KitNumber.FirstDevice);
                Assert.Contains(lan1.Settings, ip => ip.Host == "127.0.0.1");
                Assert.Equal(41, added.UID);

                var again = search();
                Assert.False(again.IsNew);
                Assert.Equal(Colors.LightGray, again.Background.Color);
                Assert.Same(added, Workspace.AddDetectedController(channel, again.Info, again.CurrentInterface.IPSection));
                Assert.Single(Workspace.Controllers(), c => c.Name == "КП Север");
            });
        }

        /// <summary>
        /// The LAN search finds a КП400 CP2 (its melnoro.ini THard=CP2.01): listed as new, it is added as SearchControllerDirect
        /// adds it, a КП400 CP2 on the direct channel under the name it gave, with its MAC.
        /// </summary>
        [Fact]
        public void Cp2FoundByTheLanSearchIsAddedOnTheDirectChannel()
        {
            OnLanSearch("[Main]\nName=КП Восток\nTHard=CP2.01\nUID=42\n", (channel, search) =>
            {
                var found = search();
                Assert.True(found.IsNew);
                var added = Workspace.AddDetectedController(channel, found.Info, found.CurrentInterface.IPSection);

                Assert.IsType<Melnoro.Model.KP.ControllerCP2>(added);
                Assert.Same(channel, added.Agent.Object.Parent());
                Assert.Equal(new[] { "КП Восток", "020000004801", "020000004801" }, new[] { added.Name, added.Config.MACAddress, added.Agent.MACAddress });
                Assert.Equal(42, added.UID);
                Assert.StartsWith("КП Восток [КП400 CP2]", added.NameTypeConnectInfo);
            });
        }

        /// <summary>
        /// The controller stand-in with the melnoro.ini given answers the LAN search on 127.0.0.1; the body gets the direct
        /// channel and the search, which lists the one controller found by a FoundedDeviceViewModel against the configured ones.
        /// </summary>
        private void OnLanSearch(string melnoroIni, Action<IObjectBase, Func<FoundedDeviceViewModel>> body)
        {
            var dir = Path.Combine(_shipped.Folder, "kp");
            var controller = new Controller.StandIn(new Controller.ControllerState(dir));
            File.WriteAllText(Path.Combine(dir, "melnoro.ini"), melnoroIni);
            ModelSettings.Default.UdpPort = controller.StartUdp(0);
            ModelSettings.Default.UdpBroadcastAddress = "127.0.0.1";
            try
            {
                var channel = Main.Channels.Single(c => c.Name.StartsWith("Прямое подключение")).BaseObject.Object;
                body(channel, () =>
                {
                    var udp = new KPUDPService();
                    var info = udp.FindAllKP().Single();
                    udp.StopService();
                    return new FoundedDeviceViewModel(info, Dns.GetHostEntry(Dns.GetHostName()).AddressList, Workspace.ModelsOfType<Melnoro.Model.KP.Controller>().ToList());
                });
            }
            finally
            {
                controller.Stop();
                ModelSettings.Default.UdpBroadcastAddress = "255.255.255.255";
                ModelSettings.Default.UdpPort = 4800;
            }
        }
    }
}
