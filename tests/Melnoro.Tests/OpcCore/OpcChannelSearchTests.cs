using System.Linq;
using Melnoro.Model.Services.Commands.Channel;
using OPC;
using OPCBase;
using Xunit;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>Melnoro.Model.Services's OpcChannelSearch (the configurator's search of controllers behind the OPC server) on the stand-in OPC DA server.</summary>
    [Collection("OPC DA space")]
    public class OpcChannelSearchTests
    {
        const int Description = 1, ProcessorType = 2;

        [Fact]
        public void FindsTheControllersOfEveryChannelWithTheirDescriptionsAndType()
        {
            OpcDaSpace.Clear();
            OpcDaSpace.PropertyNames[Description] = "Описание";
            OpcDaSpace.PropertyNames[ProcessorType] = "Тип_ЦП";
            try
            {
                var channel1 = OpcDaSpace.Add(OpcDaSpace.Root, "Канал_1", 1, 0, 1);
                OpcDaSpace.SetValue(channel1, Description, "Подстанция");
                var kp2 = OpcDaSpace.Add(channel1, "КП_2", 2, 0, 2);
                OpcDaSpace.SetValue(kp2, Description, "КП Север");
                OpcDaSpace.SetValue(kp2, ProcessorType, (int)ValneviaControllerType.CP2NewStructure);
                OpcDaSpace.Add(kp2, "Феникс", 4, 0, 1);
                OpcDaSpace.Add(channel1, "Модули", 5, 0, 1);
                var channel3 = OpcDaSpace.Add(OpcDaSpace.Root, "Канал_3", 1, 0, 3);
                OpcDaSpace.SetValue(channel3, Description, "Котельная");
                var kp7 = OpcDaSpace.Add(channel3, "КП_7", 2, 0, 7);
                OpcDaSpace.SetValue(kp7, Description, "");
                OpcDaSpace.SetValue(kp7, ProcessorType, (int)ValneviaControllerType.Ark2);
                OpcDaSpace.Add(OpcDaSpace.Root, "Сервис", 6, 0, 1);

                var search = new OpcChannelSearch();
                search.Run();

                Assert.True(search.Succeded);
                var found = search.Controllers.ToArray();
                Assert.Equal(new[] { "Канал_1.КП_2", "Канал_3.КП_7" }, found.Select(c => c.ItemId).ToArray());
                Assert.Equal(new[] { "Подстанция", "Котельная" }, found.Select(c => c.ChannelDescription).ToArray());
                Assert.Equal("КП Север", found[0].ControllerDescription);
                Assert.Equal(new[] { ValneviaControllerType.CP2NewStructure, ValneviaControllerType.Ark2 }, found.Select(c => c.Type).ToArray());
            }
            finally
            {
                OpcDaSpace.Clear();
            }
        }

        [Fact]
        public void ServerWithNoChannelsFindsNoControllers()
        {
            OpcDaSpace.Clear();
            try
            {
                var search = new OpcChannelSearch();
                Assert.True(System.Threading.Tasks.Task.Run(() => search.Run()).Wait(60000), "the search did not end");
                Assert.True(search.Succeded);
                Assert.Empty(search.Controllers);
            }
            finally
            {
                OpcDaSpace.Clear();
            }
        }
    }
}
