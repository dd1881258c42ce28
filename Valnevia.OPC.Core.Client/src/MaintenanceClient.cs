/*
 * Duplex client for the endpoint ServiceAddress plus "/Maintenance". It reads the
 * connected-clients count and the plugin run state, and triggers hard start or hard stop. The
 * service pushes three kinds of notification through IMaintenanceCallback, and each is raised
 * again as a .NET event with this client as the sender. On every connection, AfterConnect sends
 * the client info and id, then subscribes, then replaces the keep-alive timer. If any step fails,
 * the exception propagates and the later steps are skipped. Disconnect sets _doNotConnect under
 * _sync, stops the timer and disconnects silently.
 */
using System.ServiceModel;
using System.Threading;

using Valnevia.OPC.Core.Client.Maintenance;

using Thread.Utils;

namespace Valnevia.OPC.Core.Client
{
  /// <summary>
  /// Callbacks may run concurrently and are not marshalled to a synchronization context, so event
  /// handlers can fire on any thread.
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  public class MaintenanceClient
    : Valnevia.Wcf.BaseClient<Valnevia.OPC.Core.Client.Maintenance.MaintenanceClient, IMaintenance>,
    IMaintenanceCallback
  {
    private readonly System.Func<System.Guid> GetClientId;
    /// <summary>
    /// Reentrancy guard for PoolServiceTimerProc: 1 while a keep-alive tick is in progress.
    /// </summary>
    private int _inPooling;
    private System.Threading.Timer _poolServiceTimer;
    private readonly Valnevia.OPC.Core.Service.Config.ClientInfo _clientInfo;

    public MaintenanceClient(System.Func<System.Guid> getClientId, string clientName)
      : base()
    {
      GetClientId = getClientId;
      // Built once, so every reconnect sends the same ClientInfo. Only the client id is re-read
      // through GetClientId on each connect.
      _clientInfo = CoreClient.CreateClientInfo(clientName, false);
    }

    public void Disconnect()
    {
      try {
        lock (_sync) {
          // Written under the base class's _sync lock before the timer is stopped and the channel
          // is disconnected.
          _doNotConnect = true;
        }

        _poolServiceTimer?.Dispose();

        // CallActionSilent plus the outer catch mean Disconnect never throws to the caller.
        CallActionSilent(() => { Channel?.Disconnect(); });
      }
      catch {
      }
    }

    public Valnevia.OPC.Core.Client.Maintenance.MaintenanceClient Connect()
    {
      return Channel;
    }

    public event System.EventHandler<ClientsEventArgs> ClientsListChanged;

    public event System.EventHandler<RunStateEventArgs> RunStateChanged;

    public event System.EventHandler<OperationStateEventArgs> OperationsStateChanged;

    public int GetClientsCount()
    {
      return CallFunction<int>(() => { return Channel.GetClientsCount(); });
    }

    public PluginRunState GetRunState()
    {
      return CallFunction<PluginRunState>(() => { return Channel.GetPluginRunState(); });
    }

    public OperationState RunHardStart()
    {
      return CallFunction<OperationState>(() => { return Channel.HardStart(); });
    }

    public OperationState RunHardStop()
    {
      return CallFunction<OperationState>(() => { return Channel.HardStop(); });
    }

    protected override void AfterConnect()
    {
      base.AfterConnect();

      try {
        // If SetClientInfo throws, the exception leaves AfterConnect before Subscribe runs and
        // before any new timer is created.
        CallAction(() => { Channel.SetClientInfo(_clientInfo, GetClientId()); });

        CallAction(() => { Channel.Subscribe(); });

        // Disposes the old timer first so that a reconnect does not leave two keep-alive timers
        // running.
        _poolServiceTimer?.Dispose();

        // First KeepAlive after 60 000 ms, then every 90 000 ms.
        _poolServiceTimer =
          new Timer(PoolServiceTimerProc, this, 60000, 90000);
      }
      catch {
        throw;
      }
    }

    protected override string ContractAddress()
    {
      return "/Maintenance";
    }

    protected override string BaseAddress()
    {
      return "/Core";
    }

    protected override Valnevia.OPC.Core.Client.Maintenance.MaintenanceClient CreateChannel()
    {
      var ih = new InstanceContext(this);
      var binding = ConfigureTcpBindingForPolling(new NetTcpBinding());
      var endpoint = new EndpointAddress(ServiceAddress + ContractAddress());
      return new Valnevia.OPC.Core.Client.Maintenance.MaintenanceClient(ih, binding, endpoint);
    }

    private void PoolServiceTimerProc(object state)
    {
      // If a previous tick still holds the flag, CompareExchange returns 1 and this tick is
      // skipped.
      if (0 != Interlocked.CompareExchange(ref _inPooling, 1, 0))
        return;

      // Errors are swallowed so the timer thread keeps running; the next tick retries.
      try {
        CallAction(() => { Channel.KeepAlive(); });
      }
      catch {
      }

      Interlocked.CompareExchange(ref _inPooling, 0, 1);
    }

    #region IMaintenanceCallback Members

    /// <summary>
    /// Service notification with the new client count, re-raised as ClientsListChanged.
    /// </summary>
    void IMaintenanceCallback.OnClientsListChanged(int clientsCount)
    {
      ClientsListChanged.Raise(new ClientsEventArgs(clientsCount), this);
    }

    void IMaintenanceCallback.OnRunStateChanged(PluginRunState runState)
    {
      RunStateChanged.Raise(new RunStateEventArgs(runState), this);
    }

    /// <summary>
    /// The states array is handed to handlers as received from the service.
    /// </summary>
    void IMaintenanceCallback.OnOperationsStateChanged(OperationState[] states)
    {
      OperationsStateChanged.Raise(new OperationStateEventArgs(states), this);
    }

    #endregion
  }
}
