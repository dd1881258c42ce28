using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Valnevia.OPC.Core.Client;
using Valnevia.OPC.Core.Client.Config;
using Valnevia.OPC.Core.Client.Core;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>
    /// The clients as the programs make them, but for the binding: 057's ConfigureTcpBindingForPolling
    /// sets the reliable session, which Mono lacks (NetTcpBinding.ReliableSession is null there), so
    /// these override only CreateChannel with the same binding minus the reliable session.
    /// </summary>
    static class MonoChannels
    {
        public static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                OpenTimeout = TimeSpan.FromSeconds(5),
                SendTimeout = TimeSpan.FromSeconds(5),
                ReceiveTimeout = TimeSpan.FromMinutes(2),
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return binding;
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    class TestCoreClient : CoreClient
    {
        protected override ServiceClient CreateChannel()
        {
            return new ServiceClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress()));
        }
    }

    class TestConfigClient : ConfigClient
    {
        protected override ServiceConfigClient CreateChannel()
        {
            return new ServiceConfigClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress()));
        }
    }

    /// <summary>028's client with the binding Mono can make.</summary>
    class TestJournalClient : Valnevia.Journal.JournalClient
    {
        public TestJournalClient(string host, int port) : base(host, port) { }

        protected override Valnevia.Journal.JournalService.JournalClient CreateChannel()
        {
            return new Valnevia.Journal.JournalService.JournalClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress()));
        }
    }
}
