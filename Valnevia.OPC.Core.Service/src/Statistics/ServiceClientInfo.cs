/*
 * Describes one client in the list GetClients returns: its Guid, the ClientInfo it reported, its
 * status, its connect and disconnect times, and a version string.
 */
using System;
using System.Runtime.Serialization;
using Valnevia.OPC.Core.Service.Config;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class ServiceClientInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public ClientInfo Info { get; set; }

        [DataMember]
        public ClientStatus Status { get; set; }

        [DataMember]
        public DateTimeOffset ConnectTime { get; set; }

        [DataMember]
        public DateTimeOffset DisconnectTime { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
