using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OpcCoreService;
using Valnevia.OPC.Core;
using Valnevia.OPC.Core.Client;
using Xunit;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>Valnevia.OPC.Core.Client's CoreClient and ConfigClient against the stand-in OPC core service on loopback.</summary>
    // One at a time: Mono's duplex channels of one process get in each other's way.
    [Collection("Duplex WCF")]
    public class OpcCoreClientTests : IDisposable
    {
        const long ChannelType = 1, ControllerType = 2, NoLink = 10, ChannelState = 11;

        readonly int _port = MonoChannels.FreePort();
        Server _server;
        readonly List<IDisposable> _clients = new List<IDisposable>();

        public OpcCoreClientTests()
        {
            Server.Space = new AddressSpace();
            Server.Space.ObjectDefinitions[ChannelType] = "Канал";
            Server.Space.ObjectDefinitions[ControllerType] = "КП";
            Server.Space.PropertyDefinitions[NoLink] = "Нет_связи";
            Server.Space.PropertyDefinitions[ChannelState] = "Состояние_канала";
            _server = new Server("127.0.0.1", _port);
            _server.Open();
        }

        public void Dispose()
        {
            MonoChannels.EndAll();
            _server?.Dispose();
        }

        TestCoreClient Core()
        {
            var core = new TestCoreClient();
            core.SetTcpServiceAddress("127.0.0.1", _port);
            return core;
        }

        TestConfigClient Config()
        {
            var config = new TestConfigClient();
            config.SetTcpServiceAddress("127.0.0.1", _port);
            return config;
        }

        [Fact]
        public void TheCheckProgramsSequenceRunsAgainstTheService()
        {
            // Melnoro.OPC.Client's v5 check: Init on Core, SetClientInfo on Config, Start, roots, Stop, Disconnect.
            var core = Core();
            var config = Config();
            var id = core.Init("Melnoro.OPC.Client", false);
            config.SetClientInfo("Melnoro.OPC.Client", typeof(System.Reflection.Assembly).GUID);

            Assert.NotEqual(Guid.Empty, id);
            Assert.Equal(id, core.Id);
            Assert.True(core.IsConnected && config.IsConnected);
            Assert.Equal(0, core.Start());
            Assert.Equal(1, Server.Space.Started);
            Assert.Empty(config.GetRoots());
            Assert.Equal(0, core.Stop());
            Assert.Equal(0, Server.Space.Started);
            core.Disconnect();
            config.Disconnect();
            Assert.Equal("Melnoro.OPC.Client", config.ClientInfo.ClientName);
        }

        [Fact]
        public void ObjectsAndPropertiesMadeThroughConfigAreReadWrittenAndCalledBackThroughCore()
        {
            var core = Core();
            var config = Config();
            core.Init("test");
            config.SetClientInfo("test", Guid.NewGuid());
            var added = new List<string>();
            config.ObjectsAdded += (s, e) => added.AddRange(e.Objects.Select(o => o.Name));
            var propertiesAdded = new List<PropertyIdentity>();
            config.PropertiesAdded += (s, e) => propertiesAdded.AddRange(e.Properties);

            var channel = config.AddObjects(-1, new NewObjectData { DefinitionId = ChannelType, Name = "Канал_1" }).Single();
            var kp = config.AddObjects(channel.ObjectId, new NewObjectData { DefinitionId = ControllerType, Name = "КП_2" }).Single();
            var props = config.AddProperties(new[] { kp.ObjectId }, NoLink, ChannelState);

            Assert.Equal(OperationResult.Success, channel.Result);
            Assert.Equal(new[] { "Канал_1", "КП_2" }, added);
            Assert.Equal(2, propertiesAdded.Count);
            Assert.Equal(new[] { "КП_2" }, config.GetChildren(new[] { channel.ObjectId }).Select(o => o.Name));
            Assert.Equal(new[] { "Канал_1.КП_2" }, core.GetFullNamesFromIds(kp.ObjectId));

            // One entry a name: the unknown name gives null.
            ObjectProperty[] found;
            core.GetObjectsOrPropertiesFromFullNames(new[] { "Канал_1.КП_2.Нет_связи", "Канал_1.КП_2.Нет" }, out found);
            Assert.Equal(props[0].Id, found[0].Id);
            Assert.Null(found[1]);

            var changed = new List<ObjectProperty>();
            var got = new ManualResetEventSlim();
            core.PropertiesChanged += (s, e) => { lock (changed) changed.AddRange(e.Updates); got.Set(); };
            core.SubscribeProperties(found[0].Id);
            var results = core.UpdateProperties(new[] { new UpdatePropertyData(found[0].Id, true), new UpdatePropertyData(999, 1) });

            Assert.Equal(new[] { OperationResult.Success, OperationResult.UnknownIdentity }, results.Select(r => r.Result).ToArray());
            Assert.True(got.Wait(10000));
            Assert.Equal(true, changed.Single().Value);
            Assert.Equal("Нет_связи", core.GetSpecificPropertyDefinitions(changed[0].DefinitionId).Single().Name);
            // Scan comes GZip-packed: a count, then the names.
            Assert.Equal(new[] { "Канал_1.КП_2.Нет_связи", "Канал_1.КП_2.Состояние_канала" }, core.Scan(channel.ObjectId, "*", 0, 0));
            Assert.Equal(new[] { "Канал_1.КП_2.Состояние_канала" }, core.Scan(channel.ObjectId, "*Состояние*", 0, 0));
            Assert.Equal(2, core.GetFlatProperties("Канал_1").Length);
            core.Disconnect();
            config.Disconnect();
        }

        [Fact]
        public void StopReachesTheServiceOnlyAfterStartAndInitKeepsItsId()
        {
            var core = Core();
            var id = core.Init("test");
            core.Start();
            var other = Core();
            other.Init("other");

            // Stop before Start does not reach the service: the first client's Start still counts.
            Assert.Equal(0, other.Stop());
            Assert.Equal(1, Server.Space.Started);
            // A second Init sends the id the first one got.
            Assert.Equal(id, core.Init("test"));
            core.Stop();
            Assert.Equal(0, Server.Space.Started);
            core.Disconnect();
            other.Disconnect();
        }

        [Fact]
        public void ClientsReconnectAndSubscribeAgainAfterTheServiceRestarts()
        {
            var core = Core();
            var config = Config();
            core.Init("test");
            config.SetClientInfo("test", Guid.NewGuid());
            var reconnected = 0;
            core.Reconnected += (s, e) => reconnected++;
            config.Reconnected += (s, e) => reconnected++;

            // A new service: the old one's address space and sessions are gone.
            _server.Dispose();
            Server.Space = new AddressSpace();
            Server.Space.ObjectDefinitions[ChannelType] = "Канал";
            _server = new Server("127.0.0.1", _port);
            _server.Open();
            Server.Space.AddObject(-1, new NewObjectData { DefinitionId = ChannelType, Name = "Канал_1" }, false);

            Assert.Equal("Канал_1", core.GetRoots().Single().Name);
            Assert.Equal("Канал_1", config.GetRoots().Single().Name);
            Assert.Equal(2, reconnected);
            // AfterConnect subscribed the new sessions again.
            Assert.Single(Server.Space.CoreSessions);
            Assert.Single(Server.Space.ConfigSessions);
            core.Disconnect();
            config.Disconnect();
        }

        /// <summary>
        /// Mono's WCF leaves a transaction scope of its own on the thread that opened a service or client, complete once
        /// that one closes: the dictionary read on that thread afterwards (the configurator reads it on a pool thread, and
        /// the journal writer opens its client on pool threads) still loads.
        /// </summary>
        [Fact]
        public void TheDictionaryLoadsOnAThreadThatRanTheService()
        {
            var server = new Server("127.0.0.1", MonoChannels.FreePort());
            server.Open();
            server.Dispose();
            using (var shipped = new Melnoro.Tests.Dictionaries.ShippedDictionary())
            {
                var dictionary = new Grid.DictionaryMelnoro { ConnectionString = shipped.ConnectionString };
                dictionary.Load();
                Assert.NotEmpty(dictionary.Objects);
            }
        }

        [Fact]
        public void ACallWithNoServiceFailsInsteadOfRetryingForever()
        {
            var core = new TestCoreClient();
            core.SetTcpServiceAddress("127.0.0.1", MonoChannels.FreePort());
            var call = System.Threading.Tasks.Task.Run(() => Assert.ThrowsAny<Exception>(() => core.Init("test")));

            Assert.True(call.Wait(30000));
        }
    }
}
