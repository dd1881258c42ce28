using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Melnoro.Channel.OPC;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.IKPDispatcher;
using OpcCoreService;
using Valnevia.OPC.Core;
using Xunit;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>Melnoro.Channel.OPC's OPC channel (KPDispatcher, Channel2, KP2) through the stand-in OPC core service (v5).</summary>
    [Collection("Duplex WCF")]
    public class OpcChannelTests : IDisposable
    {
        const long ChannelType = 1, ControllerType = 2;
        static readonly string[] PropertyNames = { "Нет_связи", "Версия", "Режим_ТУ", "Идентификатор_канала", "Активность" };

        readonly int _port = MonoChannels.FreePort();
        readonly Server _server;
        readonly long _kpId, _badNameId;
        KPDispatcher _dispatcher;

        public OpcChannelTests()
        {
            Server.Space = new AddressSpace();
            Server.Space.ObjectDefinitions[ChannelType] = "Канал";
            Server.Space.ObjectDefinitions[ControllerType] = "КП";
            for (int i = 0; i < PropertyNames.Length; i++)
                Server.Space.PropertyDefinitions[10 + i] = PropertyNames[i];
            var channel = Server.Space.AddObject(-1, new NewObjectData { DefinitionId = ChannelType, Name = "Канал_1" }, false).ObjectId;
            _kpId = Server.Space.AddObject(channel, new NewObjectData { DefinitionId = ControllerType, Name = "КП_2" }, false).ObjectId;
            _badNameId = Server.Space.AddObject(channel, new NewObjectData { DefinitionId = ControllerType, Name = "КП" }, false).ObjectId;
            var changed = new List<ObjectProperty>();
            for (int i = 0; i < PropertyNames.Length; i++)
                Server.Space.AddProperty(_kpId, 10 + i, false);
            Server.Space.SetValue(new UpdatePropertyData(Server.Space.FindProperty("Канал_1.КП_2.Версия").Id, 612), changed);
            Server.Space.SetValue(new UpdatePropertyData(Server.Space.FindProperty("Канал_1.КП_2.Режим_ТУ").Id, false), changed);
            _server = new Server("127.0.0.1", _port);
            _server.Open();
        }

        public void Dispose()
        {
            _dispatcher?.Dispose();
            MonoChannels.EndAll();
            _server.Dispose();
        }

        /// <summary>
        /// The dispatcher of the configurator's OPC channel for the v5 core at the stand-in. Its own
        /// core clients take the reliable session, which Mono lacks: they are replaced by the same
        /// clients with the binding Mono can make (see MonoChannels), connected as InitOPC5 connects them.
        /// </summary>
        KPDispatcher Dispatcher()
        {
            _dispatcher = new KPDispatcher(OPCType.OPCv5, null, "127.0.0.1", _port);
            var core = new TestCoreClient();
            var config = new TestConfigClient();
            core.SetTcpServiceAddress("127.0.0.1", _port);
            core.Init("KPChannel_test", false);
            config.SetTcpServiceAddress("127.0.0.1", _port);
            config.SetClientInfo("KPChannel_test", Guid.NewGuid());
            typeof(KPDispatcher).GetField("_opcCore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, core);
            typeof(KPDispatcher).GetField("_opcConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config);
            return _dispatcher;
        }

        [Fact]
        public void AControllerOpenedThroughTheCoreIsReadAndWritten()
        {
            var dispatcher = Dispatcher();
            KPCommandState state;
            string error;
            var kp = dispatcher.OpenKP((int)_kpId, "", KPPriority.Normal, out state, out error);

            Assert.Equal(KPCommandState.Completed, state);
            Assert.Equal((int)_kpId, kp.OPCID);
            Assert.Equal(1, Server.Space.Started);

            // A parameter read is a queued command that the controller's own thread carries out.
            ICommand command;
            Assert.True(kp.ReadValue(".Версия", out command));
            Assert.True(SpinWait.SpinUntil(() => command.State == KPCommandState.Completed || command.State == KPCommandState.Error, 20000));
            Assert.Equal(KPCommandState.Completed, command.State);
            Assert.Equal(612, command.ResultData.ToObject());

            // A property the controller's group does not subscribe to: under Mono the core's
            // callback for a subscribed one meets the handler's own call to the core on the same
            // duplex channel, and the two answers get crossed (see README).
            Assert.True(((KP2)kp).SetPropertyValue(".Активность", true));
            Assert.Equal(true, Server.Space.FindProperty("Канал_1.КП_2.Активность").Value);
        }

        [Fact]
        public void OpeningAnUnknownObjectOrOneWithoutANumberFailsAndAnOpenControllerIsShared()
        {
            var dispatcher = Dispatcher();
            KPCommandState state;
            string error;

            var unknown = dispatcher.OpenKP(999, "", KPPriority.Normal, out state, out error);
            Assert.Equal(KPCommandState.Error, state);
            Assert.IsType<NullKP>(unknown);

            dispatcher.OpenKP((int)_badNameId, "", KPPriority.Normal, out state, out error);
            Assert.Equal(KPCommandState.Error, state);
            Assert.Equal("Невозможно определить номер КП из имени Канал_1.КП", error);

            var first = dispatcher.OpenKP((int)_kpId, "", KPPriority.Normal, out state, out error);
            var second = dispatcher.OpenKP((int)_kpId, "", KPPriority.Normal, out state, out error);
            Assert.Equal(KPCommandState.Completed, state);
            Assert.Same(first, second);
            // The second opener holds a reference: the first Close leaves the controller open.
            first.Close(false);
            Assert.Same(first, ((KP2)first).Owner.FindKP(2));
            second.Close(false);
            Assert.Null(((KP2)first).Owner.FindKP(2));
        }
    }
}
