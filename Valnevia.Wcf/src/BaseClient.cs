/*
 * Keeps one lazily created WCF client of type T alive, rebuilds it when its state shows it is
 * unusable, and runs service calls with retries. Derived classes supply the address suffix and
 * channel creation, and may hook AfterConnect. The Channel getter and the CallAction/CallFunction
 * retry loops both go through Connect, which swaps in a fresh client under _sync and raises
 * ConnectionLost and Reconnected. Old clients are closed on a background task so callers never
 * wait on Close. The static Configure* helpers set timeouts, quotas and security on a
 * NetTcpBinding for the derived class to use.
 */
using System;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Thread.Utils;

namespace Valnevia.Wcf
{
    public abstract class BaseClient<T, TChannel> 
        where T : ClientBase<TChannel> 
        where TChannel : class
    {
        #region Constructor

        public BaseClient()
        {
            // _sync guards _channel, _serviceAddress and _firstConnect; it is created here before
            // any member can lock on it.
            _sync = new object();
            // _firstConnect makes the first Connect skip ConnectionLost and Reconnected.
            _firstConnect = true;
            _connectionEst = false;
        }

        #endregion Constructor

        #region Channel

        public T Channel
        {
            get
            {
                // Stays null when the current client is usable or absent, so DisconnectAsync below
                // then does nothing.
                T channel = default(T);

                lock (_sync)
                {
                    if (IsConnected)
                        return _channel;

                    // Detaches a dead client under the lock so that it can be closed outside the
                    // lock while a replacement is built.
                    if (_channel != null)
                    {
                        channel = _channel;
                        _channel = default(T);
                    }
                }

                DisconnectAsync(channel);

                // If _doNotConnect is set, Connect creates nothing and this getter returns null.
                Connect();

                return _channel;
            }

        }

        #endregion Channel

        #region IsConnected

        public bool IsConnected
        {
            get
            {
                lock (_sync)
                {
                    if (_channel == null)
                        return false;

                    // Created, Opening and Opened all count as connected, so a client that has not
                    // yet opened is still handed out.
                    if (_channel.State == CommunicationState.Faulted
                        || _channel.State == CommunicationState.Closed
                        || _channel.State == CommunicationState.Closing)
                        return false;

                    return true;
                }
            }
        }

        #endregion IsConnected

        #region IsConnecting

        public bool IsConnecting
        {
            get
            {
                lock (_sync)
                {
                    if (_channel == null)
                        return false;

                    return _channel.State == CommunicationState.Opening;
                }
            }
        }

        #endregion IsConnecting

        #region ServiceAddress

        public string ServiceAddress
        {
            get
            {
                lock (_sync)
                    return _serviceAddress;
            }

            set
            {
                lock (_sync)
                {
                    // Assigning the same address again does nothing, so the client is not rebuilt.
                    if (_serviceAddress == value)
                        return;

                    _serviceAddress = value;
                }

                // Only a live client is replaced at once. Otherwise the address is just stored and
                // the next Connect, through Channel or a retry, builds the client.
                if (IsConnected)
                {
                    var channel = _channel;

                    _channel = default(T);

                    DisconnectAsync(channel);

                    Connect();
                }
            }
        }

        #endregion ServiceAddress

        #region Events

        public event EventHandler Reconnected;
        public event EventHandler ConnectionLost;

        #endregion Events

        protected abstract string BaseAddress();

        protected abstract T CreateChannel();

        protected virtual void AfterConnect() { }

        protected static Binding ConfigureTcpBinding(NetTcpBinding binding)
        {
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;

            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            binding.ReliableSession.Enabled = true;
            // The reliable session ends after 10 minutes without traffic, while ReceiveTimeout
            // below is 23 days.
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 10, 0);
            binding.ReliableSession.Ordered = false;

            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.CloseTimeout = new TimeSpan(0, 1, 0);
            binding.ReceiveTimeout = new TimeSpan(23, 0, 0, 0);
            binding.SendTimeout = new TimeSpan(0, 2, 0);

            binding.Security.Mode = SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binding;
        }

        protected static Binding ConfigureTcpBindingForPolling(NetTcpBinding binding)
        {
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;

            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            binding.ReliableSession.Enabled = true;
            // The polling variant shortens both the session inactivity and the receive timeout to
            // 2 minutes.
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 2, 0);
            binding.ReliableSession.Ordered = false;

            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.CloseTimeout = new TimeSpan(0, 1, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 2, 0);
            binding.SendTimeout = new TimeSpan(0, 2, 0);

            binding.Security.Mode = SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binding;
        }

        /// <summary>
        /// Unlike the two helpers above, this leaves reliable sessions at the binding's setting and
        /// allows longer receive (20 minutes) and send (10 minutes) timeouts.
        /// </summary>
        protected static Binding ConfigureTcpBindingForPerCall(NetTcpBinding binding)
        {
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;

            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.CloseTimeout = new TimeSpan(0, 1, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 20, 0);
            binding.SendTimeout = new TimeSpan(0, 10, 0);

            binding.Security.Mode = SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binding;
        }

        /// <summary>
        /// Only the message size limit, streamed transfer and security are set here; every other
        /// value keeps the binding's default.
        /// </summary>
        protected static Binding ConfigureTcpBindingForStreaming(NetTcpBinding binding)
        {
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.TransferMode = TransferMode.Streamed;

            binding.Security.Mode = SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binding;
        }

        public void SetTcpServiceAddress(String host, int tcpPort)
        {
            try
            {
                ServiceAddress = String.Format("net.tcp://{0}:{1}{2}", host, tcpPort, BaseAddress());
                // This runs after the setter above, so any reconnect the setter performs still
                // sees the old _doNotConnect value. If the setter throws, the flag stays unchanged
                // because the exception is swallowed.
                _doNotConnect = false;
            }
            catch (Exception) { }
        }

        private void Connect()
        {
            bool reconnected = false;

            lock (_sync)
            {
                if (_doNotConnect)
                    return;

                // Every connect after the first is treated as recovery from a lost connection.
                // NotifyConnectionLost fires at most once per established connection.
                if (!_firstConnect)
                    NotifyConnectionLost();
                
                _channel = CreateChannel();
            }

            // Runs without holding _sync, after the new client is already stored in _channel.
            AfterConnect();

            lock (_sync)
            {
                if (_firstConnect)
                    _firstConnect = false;
                else
                    reconnected = true;
            }

            // Re-arms NotifyConnectionLost so that the next loss is reported.
            _connectionEst = true;

            if (reconnected) 
                NotifyReconnected();
        }

        private void NotifyReconnected()
        {
            if (Reconnected != null)
                EventArgs.Empty.Raise(this, ref Reconnected);
        }

        private void NotifyConnectionLost()
        {
            // Repeated reconnects without a successful Connect in between report the loss only
            // once.
            if (!_connectionEst)
                return;

            _connectionEst = false;

            if (ConnectionLost != null)
                EventArgs.Empty.Raise(this, ref ConnectionLost);
        }

        private static void Disconnect(T channel)
        {
            if (channel == null)
                return;

            try
            {
                // Close can block up to the binding's CloseTimeout or throw on a faulted client;
                // any exception falls back to Abort.
                channel.Close();
            }
            catch (Exception)
            {
                channel.Abort();
            }
        }

        private static System.Threading.Tasks.Task DisconnectAsync(T channel)
        {
            // Fire-and-forget: callers ignore the returned task, so Close does not delay building
            // the new client.
            return System.Threading.Tasks.Task.Factory.StartNew(() => Disconnect(channel));
        }

        protected virtual string ContractAddress()
        {
            return String.Empty;
        }

        protected bool _doNotConnect;

        private const int MaxRetryCount = 2;
        protected readonly object _sync;
        private T _channel;
        private String _serviceAddress;

        private bool _firstConnect;
        private bool _connectionEst;

        #region CallAction

        /// <summary>
        /// With the default maxRetryCount of 2, retryCount++ &lt; 2 passes for 0 and 1, giving two
        /// attempts. A timeout on the first attempt reconnects and tries again; a second timeout
        /// ends the loop and throws. A maxRetryCount of 0 or less never runs the action and throws
        /// an Exception with an empty message and a null inner exception.
        /// </summary>
        protected void CallAction(Action action, int maxRetryCount = MaxRetryCount)
        {
            var message = String.Empty;
            Exception e = null;

            var retryCount = 0;
            while (retryCount++ < maxRetryCount)
            {
                try
                {
                    action();
                    return;
                }
                catch (TimeoutException ex)
                {
                    message = ex.Message;
                    e = ex;
                    Connect();
                }
                catch (FaultException ex)
                {
                    message = ex.Message;
                    e = ex;
                }
                catch (CommunicationException ex)
                {
                    message = ex.Message;
                    e = ex;
                    Connect();
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    e = ex;

                    break;
                }
            }

            // The thrown Exception carries only the last failure as its message and inner
            // exception; earlier attempts are lost.
            throw new Exception(message, e);
        }

        #endregion CallAction

        #region CallActionSilent

        /// <summary>
        /// Swallows every failure, including the final wrapped exception, so callers cannot tell
        /// success from failure.
        /// </summary>
        protected void CallActionSilent(Action action, int maxRetryCount = MaxRetryCount)
        {
            try
            {
                CallAction(action, maxRetryCount);
            }
            catch (Exception)
            { }
        }

        #endregion CallActionSilent

        #region CallFunction

        protected TResult CallFunction<TResult>(Func<TResult> function, int maxRetryCount = MaxRetryCount)
        {
            // Unlike CallAction, a null delegate is rejected up front, before any attempt.
            if (function == null)
                throw new ArgumentNullException("function");

            var message = String.Empty;
            Exception e = null;

            var retryCount = 0;
            // Same retry rules as CallAction: timeouts and communication errors reconnect and
            // retry, service faults retry without reconnecting, and anything else stops at once.
            while (retryCount++ < maxRetryCount)
            {
                try
                {
                    return function();
                }
                catch (TimeoutException ex)
                {
                    message = ex.Message;   
                    e = ex;             
                    Connect();
                }
                catch (FaultException ex)
                {
                    message = ex.Message;
                    e = ex;
                }
                catch (CommunicationException ex)
                {
                    message = ex.Message;
                    e = ex;
                    Connect();
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    e = ex;
                    break;
                }
            }

            throw new Exception(message, e);
        }

        #endregion CallFunction

        #region CallFunction

        /// <summary>
        /// Any failure returns defaultResult, including the ArgumentNullException for a null
        /// function, since the inner overload throws it inside this try.
        /// </summary>
        protected TResult CallFunction<TResult>(Func<TResult> function, TResult defaultResult, int maxRetryCount = MaxRetryCount)
        {
            try
            {
                return CallFunction(function, maxRetryCount);
            }
            catch (Exception)
            {
            }

            return defaultResult;
        }

        #endregion CallFunction
    }
}
