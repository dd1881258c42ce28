/*
 * Carries a received datagram's bytes and the UdpClient that received it to event handlers.
 */
using System;
using System.Net.Sockets;

namespace Melnoro.UDPclient {
    public class UDPDataRecievedArgs : EventArgs {
        public readonly byte[] Bytes;
        public UdpClient Client;

        public UDPDataRecievedArgs(byte[] bytes,UdpClient u) {
            Bytes = bytes;
            Client = u;
        }
    }
}
