/*
 * Opens one broadcast-enabled UDP socket for each active non-loopback interface that has an IPv4
 * address, bound to that address and the configured port, and listens on each asynchronously,
 * raising DataRecieved for incoming datagrams. Sockets live in a static dictionary shared by all
 * instances, so a later wrapper reuses an open socket for the same endpoint instead of binding
 * again. Each instance also maps its interfaces to sockets for sending. CloseAll clears
 * IsConnected, which stops the receive loop, then removes and closes this instance's sockets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Melnoro.UDPclient {
    public class UDPWrapper {
        /// <summary>
        /// Serializes changes to _udpClients made by the constructor and CloseAll.
        /// </summary>
        private static readonly object LockUdpClients = new object();
        public readonly IEnumerable<NetworkInterface> Interfaces;
        private readonly Dictionary<NetworkInterface, UdpClient> _facedClients;
        private static IDictionary<string, UdpClient> _udpClients;
        // 4800 unless the settings name another port (a run or test on the loopback)
        private static int DEF_PORT => global::Melnoro.Model.Properties.Settings.Default.UdpPort;
        /// <summary>
        /// Длина MAC-адреса в байтах
        /// </summary>
        public const int ETHER_ADDR_LEN = 6;
        /// <summary>
        /// Set once any interface gets a socket, and cleared by CloseAll. ReceiveCallback checks it
        /// before each receive.
        /// </summary>
        public bool IsConnected { get; private set; }
        public event EventHandler<UDPDataRecievedArgs> DataRecieved;
        /// <summary>
        /// OPC сервер принимает по умолчанию на порту 4800
        /// </summary>
        public UDPWrapper() {
            // Created once and then shared by every later instance.
            if (_udpClients == null)
                _udpClients = new Dictionary<string, UdpClient>();

            _facedClients = new Dictionary<NetworkInterface, UdpClient>();
            // выбираем те интерфейсы, что подключены
            Interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(o => o.OperationalStatus == OperationalStatus.Up
                            && o.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // Interfaces is a deferred Where query, so each enumeration checks the interface
            // status again.
            foreach (var iface in Interfaces) {
                var unicast = iface.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
                // An interface with no IPv4 address gets no socket, so SendMessage on it does
                // nothing.
                if (unicast == null) continue;
                var ep = new IPEndPoint(unicast.Address, DEF_PORT);
                UdpClient client;
                var containsIp = _udpClients.TryGetValue(ep.ToString(), out client);
                // A cached client whose Client socket is null is treated as missing and replaced.
                if (containsIp && client.Client == null)
                    containsIp = false;
                if (!containsIp)
                    lock (LockUdpClients)
                        _udpClients[ep.ToString()] = client = new UdpClient(ep) { EnableBroadcast = true };
                IsConnected = true;
                _facedClients[iface] = client;
                ReceiveMessages(client);
            }
        }
        /// <summary>
        /// закрыть все сокеты
        /// </summary>
        public void CloseAll() {
            // Cleared first so pending callbacks return without starting another receive.
            IsConnected = false;
            foreach (var fc in _facedClients) {
                lock (LockUdpClients) {
                    // Searched by value because keys are endpoint strings. With no match, the
                    // default pair has a null Key.
                    var ud = _udpClients.FirstOrDefault(u => u.Value == fc.Value);
                    if (ud.Key != null)
                        _udpClients.Remove(ud);
                }
                fc.Value.Close();
            }
        }
        /// <summary>
        /// получить клиента, привязанного к определенному интерфейсу
        /// </summary>
        /// <param name="iface"></param>
        /// <returns></returns>
        private UdpClient GetClient(NetworkInterface iface) {
            if (_facedClients == null)
                return null;
            // Scanning the pairs instead of using the indexer gives null for an unknown interface
            // rather than throwing.
            return _facedClients.FirstOrDefault(o => o.Key.Equals(iface)).Value;
        }
        /// <summary>
        /// Отправить сообщение контроллеру
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="iface">интерфейс, с которого отправка</param>
        public void SendMessage(Msg msg, NetworkInterface iface) {
            // получим правильный клиент
            var client = GetClient(iface);
            if (client == null) return;
            // Recomputed right before serialization so the sent bytes carry a current checksum.
            // This also changes msg.
            msg.CRC = msg.CRC_Calculate();
            var bytes = msg.ToBytes().ToArray();
            // Sends to the same port number the local sockets bind to.
            var target = new IPEndPoint(msg.ipaddress, DEF_PORT);
            client.Send(bytes, bytes.Length, target);
        }
        private void ReceiveCallback(IAsyncResult res) {
            var u = ((UdpState)(res.AsyncState)).Client;
            var e = ((UdpState)(res.AsyncState)).EndPoint;
            // останавливаем
            if (!IsConnected || u.Client == null) return;
            try {
                var bytes = u.EndReceive(res, ref e);
                if (bytes == null || !bytes.Any()) return;
                if (DataRecieved != null)
                    DataRecieved(this, new UDPDataRecievedArgs(bytes, u));
                // Re-armed only after the handlers return, so each socket runs its handlers one at
                // a time.
                ReceiveMessages(u);
            }
            catch (Exception) {
                // after a receive or handler error, keep listening on this socket
                if (IsConnected && u.Client != null)
                    try { ReceiveMessages(u); } catch (Exception) { }
            }
        }
        private void ReceiveMessages(UdpClient u) {
            // EndReceive replaces this placeholder with the sender's address.
            var ep = new IPEndPoint(IPAddress.Any, DEF_PORT);
            var s = new UdpState { EndPoint = ep, Client = u };
            u.BeginReceive(ReceiveCallback, s);
        }
        /// <summary>
        /// Passes the socket and endpoint through BeginReceive to ReceiveCallback.
        /// </summary>
        private class UdpState {
            public IPEndPoint EndPoint;
            public UdpClient Client;
        }
    }
}
