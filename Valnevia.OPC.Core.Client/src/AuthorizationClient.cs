/*
 * Wraps a duplex WCF channel whose endpoint is ServiceAddress plus "/Authorization". Outgoing
 * requests pass through the base class's CallFunction and CallAction helpers, and the service
 * pushes user changes back through the IAuthorizationCallback implementation, which raises
 * UserChanged. After each connection, AfterConnect sends Init with the client id, a session id
 * built from the local computer and user, and the client name, then replaces the keep-alive timer.
 * Disconnect sets the base-class _doNotConnect flag under _sync, stops the timer and asks the
 * service to disconnect, swallowing any error.
 */
using System;
using System.ServiceModel;

using Valnevia.Auth.Client.Proxy;
using Valnevia.OPC.Core.Client.Authorization;
using Valnevia.OPC.Core.Service.Authorization;
using Valnevia.OPC.Core.Service.Config;
using IAuthorization = Valnevia.OPC.Core.Client.Authorization.IAuthorization;
using IAuthorizationCallback = Valnevia.OPC.Core.Client.Authorization.IAuthorizationCallback;
using System.Threading;

using Thread.Utils;

namespace Valnevia.OPC.Core.Client
{
  /// <summary>
  /// With ConcurrencyMode.Multiple, service callbacks can run concurrently. With
  /// UseSynchronizationContext false, WCF does not marshal them to the caller's synchronization
  /// context, so UserChanged handlers may run on any thread.
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  public class AuthorizationClient
    : Valnevia.Wcf.BaseClient<Valnevia.OPC.Core.Client.Authorization.AuthorizationClient, IAuthorization>,
    IAuthorizationCallback
  {
    /// <summary>
    /// Invoked on every AfterConnect, so each reconnect sends whatever id the delegate returns at
    /// that moment.
    /// </summary>
    private readonly Func<Guid> GetClientId;
    /// <summary>
    /// 0 while idle and 1 while a keep-alive tick is running; PoolServiceTimerProc uses it to skip
    /// overlapping ticks.
    /// </summary>
    private int _inPooling;
    private System.Threading.Timer _poolServiceTimer;
    private string _clientName;

    public AuthorizationClient(Func<Guid> getClientId, string clientName)
      : base()
    {
      GetClientId = getClientId;
      _clientName = clientName;
    }

    public void Disconnect()
    {
      try {
        // The flag belongs to the base class and is written under the same _sync lock that the
        // base class owns.
        lock (_sync) {
          _doNotConnect = true;
        }

        _poolServiceTimer?.Dispose();

        this.CallActionSilent(() => { Channel?.Disconnect(); });
      }
      catch (Exception) {
      }
    }

    public Valnevia.OPC.Core.Client.Authorization.AuthorizationClient Connect()
    {
      return Channel;
    }

    public event EventHandler<UserEventArgs> UserChanged;

    public string[] GetUserNames(out AuthError errorCode, out string errorMessage)
    {
      AuthError ec = AuthError.SomeError;
      string em = String.Empty;

      // Out parameters cannot be captured by a lambda, so locals receive the values. If the lambda
      // never runs, the caller gets SomeError and an empty message.
      var r = CallFunction<string[]>(() => { return Channel.GetUserNames(out ec, out em); });

      errorCode = ec;
      errorMessage = em;

      return r;
    }

    public string GetLastUserName()
    {
      return CallFunction<string>(() => { return Channel.GetLastUserName(); });
    }

    public string GetRegisteredUserName()
    {
      return CallFunction<string>(() => { return Channel.GetRegisteredUserName(); });
    }

    public bool IsRegistered()
    {
      return CallFunction<bool>(() => { return Channel.IsRegistered(); });
    }

    public string GetAuthServer()
    {
      return CallFunction<string>(() => { return Channel.GetAuthServer(); });
    }

    public AuthError Unregister(out string errorMessage)
    {
      string em2 = String.Empty;

      // Same local-copy pattern as GetUserNames; em2 stays empty if the call never assigns it.
      var r = CallFunction<AuthError>(() => { return Channel.Unregister(out em2); });

      errorMessage = em2;

      return r;
    }

    public AuthResult Register(string userName, string password)
    {
      return CallFunction<AuthResult>(() => { return Channel.Register(userName, password); });
    }

    protected override void AfterConnect()
    {
      base.AfterConnect();

      try {
        CallAction(() => {
          // Runs on every (re)connect, so the service receives the client id, the session and the
          // name again after each new channel.
          Channel.Init(GetClientId(), GetSessionId(), _clientName);
        });

        // Disposes the previous timer so that repeated reconnects leave only one keep-alive timer
        // running.
        _poolServiceTimer?.Dispose();

        // The first KeepAlive fires 60 000 ms after connecting, then every 90 000 ms.
        _poolServiceTimer =
          new Timer(PoolServiceTimerProc, this, 60000, 90000);
      }
      catch {
        throw;
      }
    }

    protected override string ContractAddress()
    {
      return "/Authorization";
    }

    protected override string BaseAddress()
    {
      return "/Core";
    }

    protected override Valnevia.OPC.Core.Client.Authorization.AuthorizationClient CreateChannel()
    {
      // Binds this object as the callback target, so OnUserChanged calls from the service land on
      // this instance.
      var ih = new InstanceContext(this);
      var binding = ConfigureTcpBindingForPolling(new NetTcpBinding());
      var endpoint = new EndpointAddress(ServiceAddress + ContractAddress());
      return new Valnevia.OPC.Core.Client.Authorization.AuthorizationClient(ih, binding, endpoint);
    }

    private SessionId GetSessionId()
    {
      // Client info is created with an empty name only to read the machine and user details.
      // ComputerName is the fully qualified form that ClientInfo.FullDomainName derives.
      var ci = CoreClient.CreateClientInfo(String.Empty, false);

      return
        new SessionId {
          ComputerName = ClientInfo.FullDomainName(ci),
          UserName = ci.UserName
        };
    }

    private void PoolServiceTimerProc(object state)
    {
      // Sets the flag from 0 to 1 atomically. If a previous tick still holds it at 1,
      // CompareExchange returns 1 and this tick exits without calling KeepAlive.
      if (0 != Interlocked.CompareExchange(ref _inPooling, 1, 0))
        return;

      // Failures are swallowed so a broken channel does not throw on the timer thread; the next
      // tick tries again.
      try {
        CallAction(() => {
          Channel.KeepAlive();
        });
      }
      catch {
      }

      // Releases the guard only when it is still 1, letting the next tick run.
      Interlocked.CompareExchange(ref _inPooling, 0, 1);
    }

    #region IAuthorizationCallback Members

    /// <summary>
    /// Called by the service over the duplex channel and forwarded to UserChanged subscribers with
    /// this client as the sender.
    /// </summary>
    void IAuthorizationCallback.OnUserChanged(string userName)
    {
      UserChanged.Raise(new UserEventArgs(userName), this);
    }

    #endregion
  }
}
