// Part of the controller stand-in: the accept loop that its FTP and Telnet servers share.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Controller
{
    internal static class SessionListener
    {
        /// <summary>Listens on address:port (127.0.0.1 unless another loopback address is given; 0: a free port) and
        /// runs each client's session on a background thread until the listener is stopped.</summary>
        public static TcpListener Start(int port, string name, Action<TcpClient> session, IPAddress address = null)
        {
            var listener = new TcpListener(address ?? IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => session(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = name }.Start();
            return listener;
        }
    }
}
