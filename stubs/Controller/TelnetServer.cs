// Stand-in for a controller's Telnet server: "login:" and "password:" prompts, then a "# " shell prompt (on a
// Linux controller with a password first "$ " and "su"), each command line answered by the controller's shell.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Controller
{
    public class TelnetServer : IDisposable
    {
        private readonly ControllerState _state;
        private readonly string _user;
        private readonly string _password;
        private readonly bool _linux;
        private TcpListener _listener;
        private readonly System.Collections.Concurrent.ConcurrentDictionary<TcpClient, bool> _sessions = new System.Collections.Concurrent.ConcurrentDictionary<TcpClient, bool>();
        private volatile bool _stopped;

        public TelnetServer(ControllerState state, string user, string password, bool linux = false)
        {
            _state = state;
            _user = user;
            _password = password;
            _linux = linux;
        }

        /// <summary>Command lines the controller received, in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Received { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public int Start(int port, System.Net.IPAddress address = null)
        {
            _listener = SessionListener.Start(port, "telnet accept", Session, address);
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            _stopped = true;
            _listener?.Stop();
            // a session still open waits in a read: closing its socket ends the read and so its thread
            foreach (var c in _sessions.Keys) c.Close();
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (var s = client.GetStream())
            {
                void Write(string text) { var b = Encoding.ASCII.GetBytes(text.Replace("\n", "\r\n")); s.Write(b, 0, b.Length); }
                try
                {
                    _sessions[client] = true;
                    if (_stopped) return;
                    Write("login: ");
                    var user = ReadLine(s);
                    Write("password: ");
                    var pw = ReadLine(s);
                    if (user != _user || pw != _state.SystemPassword(user, _password)) { Write("Login incorrect\n"); return; }
                    string line;
                    if (_linux && !string.IsNullOrEmpty(_password))
                    {
                        // a Linux controller logs in as a user: "su" with the password gives the root shell
                        Write("$ ");
                        while ((line = ReadLine(s)) != null && line != "su") Write("$ ");
                        Write("password: ");
                        if (ReadLine(s) != _password) { Write("su: Authentication failure\n"); return; }
                    }
                    Write("# ");
                    while ((line = ReadLine(s)) != null)
                    {
                        if (line.Length == 0) { Write("# "); continue; }
                        Received.Enqueue(line);
                        if (line == "exit") return;
                        Write(_state.Shell(line));
                        Write("# ");
                    }
                }
                catch (Exception)
                {
                    // a dropped client ends its session, never the server
                }
                finally
                {
                    _sessions.TryRemove(client, out _);
                }
            }
        }

        /// <summary>A line without the telnet option negotiation (IAC sequences) and without NUL bytes.</summary>
        private static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = s.ReadByte();
                if (b < 0) return sb.Length > 0 ? sb.ToString() : null;
                if (b == 255) { int verb = s.ReadByte(); if (verb >= 251 && verb <= 254) s.ReadByte(); continue; }
                if (b == 0) continue;
                if (b == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
        }
    }
}
