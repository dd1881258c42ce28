// Stand-in for the DLMS client library's DlmsX (not served): a plain client that opens the TCP connection to the
// DLMS server (meter or gateway) the developer command names, so the command runs against a local server.
using System.Net.Sockets;

namespace DLMS.Client
{
    public class DlmsX
    {
        /// <summary>
        /// Connects to the DLMS server at host:port as the given client address with the given password and closes
        /// the connection; the password used comes back. Throws SocketException when the server does not answer.
        /// </summary>
        public void Configure(string host, int port, int clientAddress, string password, out string usedPassword)
        {
            using (var client = new TcpClient())
            {
                client.Connect(host, port);
            }
            usedPassword = password;
        }
    }
}
