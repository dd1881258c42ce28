// Stand-in for the OPC core service program: serves Core and Config on net.tcp until Enter or end
// of input.
//   mono OpcCoreService.exe [port=7081] [host=127.0.0.1] [dict=FILE] [-v]
// FILE holds the dictionary, one type a line: "object;ID;NAME" or "property;ID;NAME".
using System;
using System.Linq;
using System.Threading;

namespace OpcCoreService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = "127.0.0.1";
            var port = 7081;
            foreach (var arg in args)
            {
                var kv = arg.Split(new[] { '=' }, 2);
                switch (kv[0].ToLowerInvariant())
                {
                    case "port": port = int.Parse(kv[1]); break;
                    case "host": host = kv[1]; break;
                    case "dict": Server.Space.LoadDictionary(kv[1]); break;
                    case "-v": Server.Verbose = true; break;
                }
            }
            using (var server = new Server(host, port))
            {
                server.Open();
                Console.WriteLine("OPC core service stand-in: net.tcp://{0}:{1}/Core, /Core/Config", host, port);
                // Runs until Enter; with no console input (started in the background) until killed.
                if (Console.In.ReadLine() == null)
                    System.Threading.Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
