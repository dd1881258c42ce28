/*
 * Duplex statistics client that works in two directions. The public Get* and FilterGroup methods
 * ask the service for data about a client chosen by Guid. The IStatisticsCallback members let the
 * service ask this process for its own data, and each is answered by a delegate registered through
 * Setup. AfterConnect subscribes with the id given at construction on every connection, then
 * replaces the keep-alive timer. Until Setup runs, or for any delegate it leaves null, the
 * callbacks answer null, and OnFilterGroup answers false. Disconnect sets _doNotConnect under
 * _sync, disposes the timer and disconnects through CallActionSilent.
 */
using Valnevia.OPC.Core.Client.Statistics;
using Valnevia.OPC.Core.Service.Statistics;
using IStatistics = Valnevia.OPC.Core.Client.Statistics.IStatistics;
using IStatisticsCallback = Valnevia.OPC.Core.Client.Statistics.IStatisticsCallback;

using System.ServiceModel;
using System.Threading;

namespace Valnevia.OPC.Core.Client
{
  /// <summary>
  /// Service requests can arrive concurrently on any thread, not on the caller's synchronization
  /// context. The Setup delegates must therefore tolerate concurrent calls.
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  public class StatisticsClient
    : Valnevia.Wcf.BaseClient<Valnevia.OPC.Core.Client.Statistics.StatisticsClient, IStatistics>,
    IStatisticsCallback
  {
    private int _inPooling;
    private System.Threading.Timer _poolServiceTimer;
    /// <summary>
    /// Sent with Subscribe on each connect, identifying this process to the service.
    /// </summary>
    private readonly System.Guid _id;

    public StatisticsClient(System.Guid id) : base()
    {
      _id = id;
    }

    /// <summary>
    /// Overwrites all nine delegate fields at once. Calling Setup(f) a second time resets the other
    /// eight to null, so their callbacks start returning null, or false for filtering.
    /// getSummaryProc is not checked for null either.
    /// </summary>
    public void Setup(
      System.Func<Summary> getSummaryProc,
      System.Func<PerformanceData> getPerformanceDataProc = null,
      System.Func<CallbacksSummary> getCallbacksSummaryProc = null,
      System.Func<WritesSummary> getWritesSummaryProc = null,
      System.Func<int[], GroupSummary[]> getGroupsSummaryProc = null,
      System.Func<int, GroupDetails> getGroupDetailsProc = null,
      System.Func<int, long, GroupValues> getGroupValuesProc = null,
      System.Func<int, string, bool> filterGroupProc = null,
      System.Func<long, GroupCallback> getLastCallbackProc = null
      )
    {
      _getSummaryProc = getSummaryProc;
      _getPerformanceDataProc = getPerformanceDataProc;
      _getCallbacksSummaryProc = getCallbacksSummaryProc;
      _getWritesSummaryProc = getWritesSummaryProc;

      _getGroupsSummaryProc = getGroupsSummaryProc;
      _getGroupDetailsProc = getGroupDetailsProc;
      _getGroupValuesProc = getGroupValuesProc;
      _filterGroupProc = filterGroupProc;
      _getLastCallbackProc = getLastCallbackProc;
    }

    public void Disconnect()
    {
      // The flag is set under the base class's lock before the timer is stopped. Unlike the other
      // steps, an exception from the lock or from Dispose would reach the caller.
      lock (_sync) {
        _doNotConnect = true;
      }

      _poolServiceTimer?.Dispose();

      CallActionSilent(() => { Channel?.Disconnect(); });
    }

    public Valnevia.OPC.Core.Client.Statistics.StatisticsClient Connect()
    {
      return Channel;
    }

    public ServiceClientInfo[] GetClients()
    {
      return CallFunction<ServiceClientInfo[]>(() => { return Channel.GetClients(); });
    }

    public Summary GetSummary(System.Guid clientId)
    {
      return CallFunction<Summary>(() => { return Channel.GetSummary(clientId); });
    }

    public PerformanceData GetPerformanceData(System.Guid clientId)
    {
      return CallFunction<PerformanceData>(() => { return Channel.GetPerformanceData(clientId); });
    }

    public CallbacksSummary GetCallbacksSummary(System.Guid clientId)
    {
      return CallFunction<CallbacksSummary>(() => { return Channel.GetCallbacksSummary(clientId); });
    }

    public CallbacksSummary GetCallbacksSummaryServerSide(System.Guid clientId)
    {
      return CallFunction<CallbacksSummary>(() => { return Channel.GetCallbacksSummaryServerSide(clientId); });
    }

    public WritesSummary GetWritesSummary(System.Guid clientId)
    {
      return CallFunction<WritesSummary>(() => { return Channel.GetWritesSummary(clientId); });
    }

    /// <summary>
    /// The params form allows GetGroupsSummary(id) to send an empty array and GetGroupsSummary(id,
    /// 3, 7) to send {3, 7}.
    /// </summary>
    public GroupSummary[] GetGroupsSummary(System.Guid clientId, params int[] groupsIds)
    {
      return CallFunction<GroupSummary[]>(() => { return Channel.GetGroupsSummary(clientId, groupsIds); });
    }

    public GroupDetails GetGroupDetails(System.Guid clientId, int groupId)
    {
      return CallFunction<GroupDetails>(() => { return Channel.GetGroupDetails(clientId, groupId); });
    }

    /// <summary>
    /// When callbackNumber is omitted, 0 is sent.
    /// </summary>
    public GroupValues GetGroupValues(System.Guid clientId, int groupId, long callbackNumber = 0)
    {
      return CallFunction<GroupValues>(() => { return Channel.GetGroupValues(clientId, groupId, callbackNumber); });
    }

    public bool FilterGroup(System.Guid clientId, int groupId, string filter)
    {
      return CallFunction<bool>(() => { return Channel.FilterGroup(clientId, groupId, filter); });
    }

    public GroupCallback GetLastCallback(System.Guid clientId, long processedCallbackNumber)
    {
      return CallFunction<GroupCallback>(() => { return Channel.GetLastCallback(clientId, processedCallbackNumber); });
    }

    #region IStatisticsCallback Members

    Summary IStatisticsCallback.OnGetSummary()
    {
      // The ?. operator makes this return null when Setup supplied no delegate.
      return _getSummaryProc?.Invoke();
    }

    PerformanceData IStatisticsCallback.OnGetPerformanceData()
    {
      return _getPerformanceDataProc?.Invoke();
    }

    CallbacksSummary IStatisticsCallback.OnGetCallbacksSummary()
    {
      return _getCallbacksSummaryProc?.Invoke();
    }

    WritesSummary IStatisticsCallback.OnGetWritesSummary()
    {
      return _getWritesSummaryProc?.Invoke();
    }

    /// <summary>
    /// groupsIds is passed through to the delegate exactly as the service sent it.
    /// </summary>
    GroupSummary[] IStatisticsCallback.OnGetGroupsSummary(int[] groupsIds)
    {
      return _getGroupsSummaryProc?.Invoke(groupsIds);
    }

    GroupDetails IStatisticsCallback.OnGetGroupDetails(int groupId)
    {
      return _getGroupDetailsProc?.Invoke(groupId);
    }

    GroupValues IStatisticsCallback.OnGetGroupValues(int groupId, long callbackNumber)
    {
      // Both the group id and the callback number go to the delegate unchanged. The result is null
      // without a delegate.
      return _getGroupValuesProc?.Invoke(groupId, callbackNumber);
    }

    bool IStatisticsCallback.OnFilterGroup(int groupId, string filter)
    {
      // The return type is a non-nullable bool, so a missing delegate yields false rather than
      // null.
      if (_filterGroupProc == null)
        return false;

      return _filterGroupProc(groupId, filter);
    }

    GroupCallback IStatisticsCallback.OnGetLastCallback(long processedCallbackNumber)
    {
      return _getLastCallbackProc?.Invoke(processedCallbackNumber);
    }

    #endregion

    protected override void AfterConnect()
    {
      base.AfterConnect();

      try {
        // Resubscribes with _id after every new channel. An exception here propagates out of
        // AfterConnect before the timer is replaced.
        CallAction(() => { Channel.Subscribe(_id); });

        _poolServiceTimer?.Dispose();

        // First KeepAlive at 60 000 ms, then every 90 000 ms.
        _poolServiceTimer =
          new Timer(PoolServiceTimerProc, this, 60000, 90000);
      }
      catch {
        throw;
      }
    }

    protected override string ContractAddress()
    {
      return "/Statistics";
    }

    protected override string BaseAddress()
    {
      return "/Core";
    }

    protected override Valnevia.OPC.Core.Client.Statistics.StatisticsClient CreateChannel()
    {
      // Makes this object the target of the service's IStatisticsCallback requests.
      var ih = new InstanceContext(this);
      var binding = ConfigureTcpBindingForPolling(new NetTcpBinding());
      var endpoint = new EndpointAddress(ServiceAddress + ContractAddress());
      return new Valnevia.OPC.Core.Client.Statistics.StatisticsClient(ih, binding, endpoint);
    }

    private void PoolServiceTimerProc(object state)
    {
      // Skips this tick if the previous KeepAlive is still running, that is, if the flag is
      // already 1.
      if (0 != Interlocked.CompareExchange(ref _inPooling, 1, 0))
        return;

      // Failures are swallowed so the timer keeps firing and retries on the next period.
      try {
        CallAction(() => { Channel.KeepAlive(); });
      }
      catch {
      }

      Interlocked.CompareExchange(ref _inPooling, 0, 1);
    }

    /// <summary>
    /// Written only by Setup and read by the callback members; the callbacks take no lock when
    /// reading them.
    /// </summary>
    private System.Func<Summary> _getSummaryProc;
    private System.Func<PerformanceData> _getPerformanceDataProc;
    private System.Func<CallbacksSummary> _getCallbacksSummaryProc;
    private System.Func<WritesSummary> _getWritesSummaryProc;

    private System.Func<int[], GroupSummary[]> _getGroupsSummaryProc;
    private System.Func<int, GroupDetails> _getGroupDetailsProc;
    private System.Func<int, long, GroupValues> _getGroupValuesProc;
    private System.Func<int, string, bool> _filterGroupProc;
    private System.Func<long, GroupCallback> _getLastCallbackProc;
  }
}
