/*
 * Hosts ValneviaDrvService over WCF, driven by up to three command-line arguments: a loopback port
 * to report to, a host id and a process id to watch. With any arguments, each endpoint is moved
 * from port 7080 to a free loopback port, the host is opened, and "hostId:port" is sent to the
 * report port. Opening is retried with a fresh host and port up to 100 times. A timer can kill
 * this process once the watched process is gone.
 */
namespace Valnevia.OPC.Plugin.Om.ObroTia
{ 
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.ServiceModel;
  using System.ServiceModel.Description;
  using System.Text;
  using System.Threading;

  using NLog;

  using LogManager = NLog.LogManager;

  internal static class WcfService
  {
    public static readonly AutoResetEvent ShutdownEvent = new AutoResetEvent(false);

    /// <summary>
    /// Each failed try replaces the host and, when ports are generated, picks a new free port.
    /// </summary>
    private const int GetFreePortMaxRetry = 100;
    private static List<ServiceHost> _services;
    private static Timer _coreServiceSpyTimer = null;
    private static int _coreServiceProcessId = 0;
    private static int _listenPort;
    private static int _hostId;

    public static void Start(string[] args)
    {
      Console.WriteLine("Сервис \"ValneviaDrv\"");
      Console.WriteLine("Компания «Вектор-Софт»");
      Console.Write("Запускаемся...");
      _services = new List<ServiceHost> { new ServiceHost(typeof(ValneviaDrvService)) };
      // Arguments are read by position, so a host id needs a port before it and a process id needs
      // both.
      if (args.Length != 0)
      {
        Console.Write("port=" + args[0] + "...");
        SetPort(args[0]);
        if (args.Length > 1)
          SetHostId(args[1]);
        if (args.Length > 2)
          SpyCoreService(args[2]);
      }

      // Ports are generated only when arguments were passed; otherwise the configured addresses
      // are opened as they are.
      FixMaxItemsInObjectGraphAndOpen(_services, args.Length != 0);
      Console.WriteLine("готово");
    }
    
    private static void SetPort(string arg)
    {
      int port;
      if (String.IsNullOrWhiteSpace(arg))
        return;
      port = 7080;
      try
      {
        port = Convert.ToInt32(arg.Trim());
      }
      catch (Exception e)
      {
        MyLogger.Get().Error(e, "Ошибка при перобразовании номера порта из аргументов командной строки '{0}': ", arg);
        return;
      }
      _listenPort = port;
      MyLogger.Get().Trace("listenPort = {0}", _listenPort);
    }

    private static void SetHostId(string arg)
    {
      _hostId = 0;
      if (String.IsNullOrWhiteSpace(arg))
        return;
      try
      {
        _hostId = Convert.ToInt32(arg.Trim());
      }
      catch (Exception e)
      {
        MyLogger.Get().Error(e, "Ошибка при перобразовании номера хоста из аргументов командной строки '{0}': ", arg);
        return;
      }
      MyLogger.Get().Trace("hostId = {0}", _hostId);
    }

    private static int FreeTcpPort()
    {
      // Binding to port 0 lets the system choose a free port; the listener is stopped at once so
      // the host can bind it, and if Open then fails the retry loop picks another.
      TcpListener l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    private static void SendPort(int port)
    {
      try
      {
        MyLogger.Get().Trace("SendPort() {0}", port);
        IPEndPoint ep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), _listenPort);
        MyLogger.Get().Trace("new IPEndPoint {0} - OK", _listenPort);
        Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        sck.Connect(ep);
        // For host id 3 and port 51234 this sends "3:51234" as UTF-16 bytes; failures are only
        // logged and the opened host stays up.
        string s = String.Format("{0}:{1}", _hostId, port);
        byte[] b = Encoding.Unicode.GetBytes(s);
        sck.Send(b);
        sck.Shutdown(SocketShutdown.Both);
        sck.Close();
      }
      catch (Exception e)
      {
        MyLogger.Get().Error(e, "Ошибка в SendPort(): ");
      }
    }

    private static void SpyCoreService(string arg)
    {
      if (String.IsNullOrWhiteSpace(arg))
        return;
      // If parsing fails the id stays -1 and no timer is started.
      _coreServiceProcessId = -1;
      try
      {
        _coreServiceProcessId = Convert.ToInt32(arg.Trim());
      }
      catch
      {
        return;
      }
      // First check after 5 seconds, then every 5 seconds.
      _coreServiceSpyTimer = new Timer(CoreServiceSpyServiceTimerProc, null, 5000, 5000);
    }

    private static void CoreServiceSpyServiceTimerProc(object state)
    {
      try
      {
        // GetProcessById throws when no process has that id; the empty catch lets that case fall
        // through to the shutdown below.
        if (Process.GetProcessById(_coreServiceProcessId) != null)
          return;
      }
      catch (Exception)
      {      
      }
      MyLogger.Get().Error("Нет ведра, я ухожу");
      // Flushing before Kill keeps the error entry from being lost with the process.
      LogManager.Flush();
      Process currentProcess = Process.GetCurrentProcess();
      currentProcess.Kill();      
    }
    
    private static void PrintExceptions(Exception e)
    {
      Console.WriteLine(e.Message);
      Console.WriteLine(e.StackTrace);
      if (e.InnerException != null) 
        PrintExceptions(e.InnerException);
    }

    private static int GetPort()
    {
      int port;
      port = FreeTcpPort();
      foreach (var service in _services)
      {
        foreach (var se in service.Description.Endpoints)
        {
          string add = se.Address.ToString().Replace(":7080/", String.Format(":{0}/", port));
          se.Address = new EndpointAddress(add);
          // The listener follows the address (Mono keeps the one read from the config otherwise).
          se.ListenUri = se.Address.Uri;
        }
      }
      return port;
    }

    private static void FixMaxItemsInObjectGraph(ServiceHost host)
    {
        foreach (var se in host.Description.Endpoints)
        {
          // Picks operations whose data-contract serializer behavior has a limit below
          // Int32.MaxValue, so large object graphs are not cut off.
          var n = (from op in se.Contract.Operations
                   select new { Name = op.Name, Behavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>() })
                  .Where(op => op.Behavior != null && op.Behavior.MaxItemsInObjectGraph != Int32.MaxValue);
          foreach (var op in n)
          {
            Console.WriteLine("Правим MaxItemsInObjectGraph в операции {0}", op.Name);
            op.Behavior.MaxItemsInObjectGraph = Int32.MaxValue;
          }
        }
    }

    private static void FixMaxItemsInObjectGraphAndOpen(List<ServiceHost> hosts, bool generatePort)
    {
      for (int i = 0; i < hosts.Count; i++)
      {
        var host = hosts[i];
        FixMaxItemsInObjectGraph(host);

        int attempt = 0;
        // Post-increment allows exactly 100 attempts, numbered 1 to 100.
        while (attempt++ < GetFreePortMaxRetry)
        {
          try
          {
            int port = 0;
            if (generatePort)
              port = GetPort();
            host.Open();
            if (generatePort)
              SendPort(port);
            // A successful open returns from the whole method, not just this loop.
            return;
          }
          catch (Exception e)
          {
            // A failed host is closed and replaced by a new one for the next attempt; errors from
            // closing are ignored so the next attempt still runs.
            try
            {
              host.Close();
            }
            catch
            {         
            }
            // A closed or faulted ServiceHost cannot be opened again, so a new one is built from
            // the same service type, and its fresh description needs the limit fix and, on the
            // next attempt, the port rewrite again.
            hosts[i] = host = new ServiceHost(host.Description.ServiceType);
            FixMaxItemsInObjectGraph(host);
            MyLogger.Get().Error(e, "Ошибка при открытии канала: ");
            LogManager.Flush();
          }
        }
        // Reached only after all 100 attempts failed; the loop then moves on to the next host.
        MyLogger.Get().Error("Не удалось найти найти свободный порт для host id={0}", _hostId);
        LogManager.Flush();
      }
    }
  }
}
