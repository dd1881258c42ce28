// Stand-in for the journal service program: serves IJournal at net.tcp://HOST:PORT/Journal until
// Enter or end of input.
//   mono JournalService.exe [port=7082] [host=localhost] [-v]
using System;
using System.ServiceModel;
using System.Threading;

namespace JournalService
{
    public static class Program
    {
        public static bool Verbose;

        /// <summary>The binding of Valnevia.Wcf's ConfigureTcpBindingForPolling, which Valnevia.Journal's client uses (no reliable session where Mono has none).</summary>
        public static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                OpenTimeout = TimeSpan.FromMinutes(1),
                CloseTimeout = TimeSpan.FromMinutes(1),
                ReceiveTimeout = TimeSpan.FromMinutes(2),
                SendTimeout = TimeSpan.FromMinutes(2),
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            if (binding.ReliableSession != null)
            {
                binding.ReliableSession.Enabled = true;
                binding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(2);
                binding.ReliableSession.Ordered = false;
            }
            return binding;
        }

        public static ServiceHost Open(string host, int port)
        {
            var service = new ServiceHost(typeof(Journal));
            service.AddServiceEndpoint(typeof(Valnevia.Journal.IJournal), Binding(), string.Format("net.tcp://{0}:{1}/Journal", host, port));
            service.Open();
            return service;
        }

        public static void Log(string text)
        {
            if (Verbose) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }

        public static int Main(string[] args)
        {
            var host = "localhost";
            var port = 7082;
            foreach (var arg in args)
            {
                var kv = arg.Split(new[] { '=' }, 2);
                switch (kv[0].ToLowerInvariant())
                {
                    case "port": port = int.Parse(kv[1]); break;
                    case "host": host = kv[1]; break;
                    case "-v": Verbose = true; break;
                }
            }
            var service = Open(host, port);
            Console.WriteLine("Journal service stand-in: net.tcp://{0}:{1}/Journal", host, port);
            if (Console.In.ReadLine() == null)
                System.Threading.Thread.Sleep(Timeout.Infinite);
            service.Close();
            return 0;
        }
    }
}
