using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Valnevia.OPC.Core.Client;
using Valnevia.OPC.Core.Client.Config;
using Valnevia.OPC.Core.Client.Core;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>
    /// The clients as the programs make them, but for the binding: Valnevia.Wcf's ConfigureTcpBindingForPolling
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

        /// <summary>
        /// The duplex channels the test clients made. .NET closes a client's channel after the reply of an
        /// IsTerminating operation (the programs' Disconnect); Mono leaves it open, and once the service is
        /// gone its receive loop keeps a pool worker for good. The tests end them (Abort ends the loop at once)
        /// before they stop the service; the test classes of these channels run one at a time.
        /// </summary>
        static readonly List<ICommunicationObject> Made = new List<ICommunicationObject>();

        public static T Keep<T>(T channel) where T : ICommunicationObject
        {
            lock (Made) Made.Add(channel);
            return channel;
        }

        public static void EndAll()
        {
            ICommunicationObject[] made;
            lock (Made) { made = Made.ToArray(); Made.Clear(); }
            foreach (var channel in made)
            {
                // One whose service never answered throws here: it made no channel to end.
                try { channel.Abort(); } catch { }
            }
        }
    }

    class TestCoreClient : CoreClient
    {
        protected override ServiceClient CreateChannel()
        {
            return MonoChannels.Keep(new ServiceClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress())));
        }
    }

    class TestConfigClient : ConfigClient
    {
        protected override ServiceConfigClient CreateChannel()
        {
            return MonoChannels.Keep(new ServiceConfigClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress())));
        }
    }

    /// <summary>Valnevia.Journal's client with the binding Mono can make.</summary>
    class TestJournalClient : Valnevia.Journal.JournalClient
    {
        public TestJournalClient(string host, int port) : base(host, port) { }

        protected override Valnevia.Journal.JournalService.JournalClient CreateChannel()
        {
            return MonoChannels.Keep(new Valnevia.Journal.JournalService.JournalClient(new InstanceContext(this), MonoChannels.Binding(), new EndpointAddress(ServiceAddress + ContractAddress())));
        }
    }
}
