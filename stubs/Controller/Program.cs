// Stand-in for a telemechanics controller (KP): starts the servers named by the arguments, all on 127.0.0.1 (a StandIn built
// with another loopback address, e.g. 127.0.0.2 for a second kit, listens there with IEC 60870-5-104, FTP and Telnet).
//   ControllerStandIn.exe --iec104 2404 [--ca 1] [--ftp 2121] [--telnet 2323] [--udp 4800] [--dir PATH] [--user root] [--password PW] [--linux 1] [--uname 'SYSTEM LINE']
// Every server is optional; a port of 0 takes a free one. The ports taken are printed, one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Controller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var opts = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                opts[args[i].TrimStart('-').ToLowerInvariant()] = args[i + 1];
            var state = new ControllerState(opts.TryGetValue("dir", out var dir) ? dir : Path.Combine(Path.GetTempPath(), "controller-standin"));
            if (opts.TryGetValue("uname", out var uname)) state.Uname = uname;
            var stand = new StandIn(state);
            if (opts.TryGetValue("iec104", out var p104))
                Console.WriteLine("iec104 " + stand.StartIec104(int.Parse(p104), opts.TryGetValue("ca", out var ca) ? int.Parse(ca) : 1,
                    opts.TryGetValue("password", out var pw) ? pw : null));
            if (opts.TryGetValue("ftp", out var pftp))
                Console.WriteLine("ftp " + stand.StartFtp(int.Parse(pftp), opts.TryGetValue("user", out var u) ? u : "root", opts.TryGetValue("password", out var fpw) ? fpw : ""));
            if (opts.TryGetValue("telnet", out var ptel))
                Console.WriteLine("telnet " + stand.StartTelnet(int.Parse(ptel), opts.TryGetValue("user", out var tu) ? tu : "root", opts.TryGetValue("password", out var tpw) ? tpw : "",
                    opts.TryGetValue("linux", out var lx) && lx == "1"));
            if (opts.TryGetValue("udp", out var pudp))
                Console.WriteLine("udp " + stand.StartUdp(int.Parse(pudp)));
            Console.WriteLine("ready");
            Console.Out.Flush();
            // Runs until stdin closes or a line "quit" comes.
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
            }
            stand.Stop();
            return 0;
        }
    }

    /// <summary>The servers of one controller over one state.</summary>
    public class StandIn
    {
        private readonly List<IDisposable> _servers = new List<IDisposable>();

        public StandIn(ControllerState state, System.Net.IPAddress address = null)
        {
            State = state;
            Address = address;
        }

        public ControllerState State { get; }

        /// <summary>The loopback address its IEC 60870-5-104, FTP and Telnet servers listen on (null: 127.0.0.1), e.g. 127.0.0.2 for a
        /// controller's second kit.</summary>
        public System.Net.IPAddress Address { get; }

        public int StartIec104(int port, int ca, string password)
        {
            var s = new Iec104Server(State, ca, password);
            _servers.Add(s);
            return s.Start(port, Address);
        }

        public int StartFtp(int port, string user, string password)
        {
            var s = new FtpServer(State.Directory, user, password);
            _servers.Add(s);
            return s.Start(port, Address);
        }

        public int StartTelnet(int port, string user, string password, bool linux = false)
        {
            var s = new TelnetServer(State, user, password, linux);
            _servers.Add(s);
            TelnetReceived = s.Received;
            return s.Start(port, Address);
        }

        /// <summary>Lines the Telnet server's shell received, in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> TelnetReceived { get; private set; }

        /// <summary>Command lines the UDP service received, in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> UdpReceived { get; private set; }

        public int StartUdp(int port)
        {
            var s = new UdpServer(State);
            _servers.Add(s);
            UdpReceived = s.Received;
            return s.Start(port);
        }

        public void Stop()
        {
            foreach (var s in _servers) s.Dispose();
            _servers.Clear();
            State.Stop();
        }
    }
}
