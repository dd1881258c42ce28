using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.DialogViewModels.ControllerSearch;
using OPC;
using ValneviaControllerType = OPCBase.ValneviaControllerType;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    public partial class MainAndServiceTests
    {
        /// <summary>
        /// The search behind an OPC adapter (survey A row 10, Main tab, SearchControllerCommand on an OPC v3 channel →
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
    }
}
