/*
 * Keeps one lazily created WCF client of type T per instance and replaces it when it is missing,
 * faulted or closed, all under the _sync lock. Callers reach the service through the Channel
 * property, usually inside CallAction or CallFunction. Those wrappers log a failed call with up to
 * two levels of inner exceptions and rethrow it wrapped. Subclasses supply CreateChannel, built
 * from ServiceAddress with one of the static binding presets, and may hook AfterConnect, which
 * runs under the lock right after each new client is made. Every connection after the first raises
 * Reconnected.
 */
using System;
using System.Net.Security;
using System.ServiceModel;
using Thread.Utils;

namespace Valnevia.OPC.Plugin.Om.QualaRa
{
    public abstract class BaseClient<T, TChannel>
        where TChannel : class
        where T : ClientBase<TChannel>
    {
        /// <summary>
        /// With the value 1, the loops in CallAction and CallFunction run the delegate exactly
        /// once: the check 0 &lt; 1 passes and sets the counter to 1, and after a caught exception
        /// 1 &lt; 1 ends the loop.
        /// </summary>
        private const int MaxRetryCount = 1;

        /// <summary>
        /// Потокобезопасное событие о переподключении клиента
        /// </summary>
        public event EventHandler Reconnected;

        /// <summary>
        /// Экземпляр канала
        /// </summary>
        private T _channel;

        /// <summary>
        /// Адрес WCF-сервера
        /// </summary>
        private string _serviceAddress;

        /// <summary>
        /// Объект синхронизации для потокобезопасного подключения
        /// </summary>
        private readonly object _sync;

        /// <summary>
        /// Признак первого подключения
        /// </summary>
        private bool _firstConnect;

        /// <summary>
        /// Логгер
        /// </summary>
        private NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Конструктор
        /// </summary>
        public BaseClient()
        {
            // _sync guards _channel, _serviceAddress and _firstConnect. The members below take it
            // recursively on one thread (Channel calls Connected and Connect, the ServiceAddress
            // setter calls Connect), which the Monitor-based lock statement allows.
            _sync = new object();
            // Makes the first Connect silent; only later connections raise Reconnected.
            _firstConnect = true;
        }

        /// <summary>
        /// Установить TCP адрес сервиса
        /// </summary>
        /// <param name="host"></param>
        /// <param name="tcpPort"></param>
        public void SetTcpServiceAddress(string host, int tcpPort)
        {
            ServiceAddress = string.Format("net.tcp://{0}:{1}/ValneviaDrvService", host, tcpPort);
        }

        /// <summary>
        /// Создание канала
        /// </summary>
        /// <returns></returns>
        protected abstract T CreateChannel();

        /// <summary>
        /// Действия после установки соединения
        /// </summary>
        protected virtual void AfterConnect()
        { }

        /// <summary>
        /// Preset for long-lived sessions: a reliable session with a 10-minute inactivity timeout
        /// and unordered delivery, 1-minute open and close, and 2-minute send. The receive timeout
        /// is 23 days (TimeSpan(23,0,0,0) is days, hours, minutes, seconds), so an idle channel is
        /// not dropped for lack of incoming messages. Every preset mutates the binding passed in
        /// and returns that same object.
        /// </summary>
        protected static System.ServiceModel.Channels.Binding ConfigureTcpBinding(NetTcpBinding binding)
        {
            // настройки на максимальную пропускную способность
            binding.MaxBufferSize = int.MaxValue;
            // Under WCF's buffered transfer mode MaxBufferSize has to equal
            // MaxReceivedMessageSize; every preset sets both to int.MaxValue.
            binding.MaxBufferPoolSize = 2147483647;
            binding.MaxReceivedMessageSize = 2147483647;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            binding.ReliableSession.Enabled = true;
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 10, 0);
            binding.ReliableSession.Ordered = false;

            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.CloseTimeout = new TimeSpan(0, 1, 0);

            binding.ReceiveTimeout = new TimeSpan(23, 0, 0, 0);
            binding.SendTimeout = new TimeSpan(0, 2, 0);

            // Transport and message security are both switched off, so the service endpoint has to
            // use the same setting for the two sides to connect.
            binding.Security.Mode = SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binding;
        }

        /// <summary>
        /// Same as ConfigureTcpBinding except that the inactivity and receive timeouts are both 2
        /// minutes. A session with no traffic for 2 minutes is therefore torn down, and regular
        /// calls such as KeepAlive in ObroTiaClnt.PoolService are what keep it open.
        /// </summary>
        protected static System.ServiceModel.Channels.Binding ConfigureTcpBindingForPolling(NetTcpBinding binding)
        {
            // настройки на максимальную пропускную способность
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = 2147483647;
            binding.MaxReceivedMessageSize = 2147483647;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            binding.ReliableSession.Enabled = true;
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
        /// Leaves ReliableSession as NetTcpBinding's default, which has reliable sessions off.
        /// Receive is 20 minutes and send is 10 minutes.
        /// </summary>
        protected static System.ServiceModel.Channels.Binding ConfigureTcpBindingForPerCall(NetTcpBinding binding)
        {
            // настройки на максимальную пропускную способность
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = 2147483647;
            binding.MaxReceivedMessageSize = 2147483647;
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
        /// The only preset with an ordered reliable session, so messages are delivered in send
        /// order. Send and receive are 15 minutes each and inactivity is 2 minutes.
        /// </summary>
        protected static System.ServiceModel.Channels.Binding ConfigureTcpBindingForConfig(NetTcpBinding binding)
        {
            // настройки на максимальную пропускную способность
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = 2147483647;
            binding.MaxReceivedMessageSize = 2147483647;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            binding.ReliableSession.Enabled = true;
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 2, 0);
            binding.ReliableSession.Ordered = true;

            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.CloseTimeout = new TimeSpan(0, 1, 0);

            binding.ReceiveTimeout = new TimeSpan(0, 15, 0);
            binding.SendTimeout = new TimeSpan(0, 15, 0);

            binding.Security.Mode = SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binding;
        }

        /// <summary>
        /// Действие при подключении
        /// </summary>
        private void Connect()
        {
            // Reconnected is raised after this lock is released. When Connect is the outermost
            // lock holder, handlers run without _sync held.
            bool doNotify = false;

            lock (_sync)
            {
                // If CreateChannel or AfterConnect throws, the exception leaves Connect with
                // _firstConnect unchanged. In the AfterConnect case, _channel already holds the
                // new client.
                _channel = CreateChannel();
                AfterConnect();

                // Example: the first Channel access only clears the flag; a later Connect after a
                // fault sets doNotify and raises Reconnected.
                if (_firstConnect)
                    _firstConnect = false;
                else
                    doNotify = true;
            }

            if (doNotify)
                NotifyReconnected();
        }

        private void NotifyReconnected()
        {
            // Raise comes from the imported Thread.Utils namespace; the null check skips it when
            // there are no subscribers.
            if (Reconnected != null)
                Reconnected.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Действия при отключении
        /// </summary>
        private void Disconnect()
        {
            // Close shuts down gracefully and throws on a faulted channel; Abort then drops the
            // channel without waiting. Either way the field ends up null, so Connected reports
            // false until the next Connect.
            lock (_sync)
            {
                if (_channel == null)
                    return;
                try
                {
                    _channel.Close();
                }
                catch (Exception)
                {
                    _channel.Abort();
                }

                _channel = null;
            }
        }

        /// <summary>
        /// Потокобезопасное свойство, предоставляющее экземпляр канала к сервису
        /// </summary>
        public T Channel
        {
            // Returns the current client if it is usable; otherwise it closes or aborts the old
            // one and creates a new one. The whole check-and-replace runs under _sync, so two
            // threads that both find a faulted client produce only one replacement.
            get
            {
                lock (_sync)
                {
                    if (Connected)
                        return _channel;

                    if (_channel != null)
                        Disconnect();
                    Connect();
                    return _channel;
                }
            }
        }

        /// <summary>
        /// Потокобезопасное свойство, показывающее состояние подключения к сервису
        /// </summary>
        public bool Connected
        {
            get
            {
                lock (_sync)
                {
                    // A client still in the Created state counts as connected, because WCF opens
                    // it on the first call. Only Faulted and Closed count as lost, so Opening and
                    // Closing still report true.
                    if (_channel == null)
                        return false;
                    if (_channel.State == CommunicationState.Faulted || _channel.State == CommunicationState.Closed)
                        return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// Suffix a subclass can append to ServiceAddress when it builds its endpoint, as
        /// ObroTiaClnt.CreateChannel does; the base returns an empty string.
        /// </summary>
        protected virtual string ContractAddress()
        {
            return String.Empty;
        }

        /// <summary>
        /// Потокобезопасное свойство, содержащее адрес сервиса
        /// </summary>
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
                    // Assigning the same address does nothing. A changed address reconnects at
                    // once only when a usable client exists. Otherwise a CreateChannel that reads
                    // ServiceAddress, as ObroTiaClnt's does, uses it on the next Channel access.
                    if (_serviceAddress == value)
                        return;
                    _serviceAddress = value;

                    // This reconnect is never the first one, so Reconnected is raised. Because the
                    // setter still holds _sync here, those handlers run with the lock held by this
                    // thread.
                    if (Connected)
                    {
                        Disconnect();
                        Connect();
                    }
                }
            }
        }

        /// <summary>
        /// Метод-обертка, для действия над каналом, не содержащего возврат результата
        /// </summary>
        /// <param name="action">действие над каналом, не содержащее возврат результата</param>
        public void CallAction(Action action)
        {
            // Makes MaxRetryCount attempts (one with the current value) and returns on the first
            // success. On failure it logs the last exception and up to two nested inner
            // exceptions, then throws a plain Exception with that message and the original as
            // InnerException.
            var message = string.Empty;
            Exception exception = null;
            int retryCount = 0;
            while (retryCount++ < MaxRetryCount)
            {
                try
                {
                    action();
                    return;
                }
                catch (TimeoutException e)
                {
                    // After a timeout the client is replaced, so the next call through Channel
                    // uses a fresh one.
                    message = e.Message;
                    exception = e;
                    _channel = CreateChannel();
                }
                catch (FaultException e)
                {
                    // A FaultException is an error reply from the service, so the client is kept.
                    // This catch must stay above CommunicationException, from which FaultException
                    // derives.
                    message = e.Message;
                    exception = e;
                }

                catch (CommunicationException e)
                {
                    message = e.Message;
                    exception = e;
                    _channel = CreateChannel();
                }
                catch (Exception e)
                {
                    // Any other exception ends the loop at once and leaves the client in place.
                    message = e.Message;
                    exception = e;
                    break;
                }
            }
            // exception is always set here, because the loop runs at least once and every exit
            // without return passes through a catch.
            _logger.Error(exception, "Сбой в CallAction");
            if (exception.InnerException != null)
            {
                _logger.Error(exception.InnerException, "Сбой в CallAction");
                if (exception.InnerException.InnerException != null)
                {
                    _logger.Error(exception.InnerException.InnerException, "Сбой в CallAction");
                }
            }
            throw new Exception(message, exception);

        }

        /// <summary>
        /// Like CallAction, but any failure inside it is only logged. The logged exception is
        /// CallAction's wrapper, whose InnerException is the original error.
        /// </summary>
        public void CallActionSilent(Action action)
        {
            try
            {
                CallAction(action);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой в CallActionSilent");
                if (e.InnerException != null)
                {
                    _logger.Error(e.InnerException, "Сбой в CallActionSilent");
                    if (e.InnerException.InnerException != null)
                    {
                        _logger.Error(e.InnerException.InnerException, "Сбой в CallActionSilent");
                    }
                }
            }
        }

        /// <summary>
        /// Метод-обертка, для действия над каналом, содержащего возврат результата
        /// </summary>
        /// <typeparam name="TResult">тип результата</typeparam>
        /// <param name="function">функция возврата результата</param>
        /// <returns></returns>
        public TResult CallFunction<TResult>(Func<TResult> function)
        {
            // Mirrors CallAction but returns the function's result on the first success. A null
            // delegate is rejected before any attempt or logging.
            if (function == null) throw new ArgumentNullException("function");
            var message = string.Empty;
            Exception exception = null;
            int retryCount = 0;
            while (retryCount++ < MaxRetryCount)
            {
                try
                {
                    return function();
                }
                catch (TimeoutException e)
                {
                    message = e.Message;
                    exception = e;
                    _channel = CreateChannel();
                }
                catch (FaultException e)
                {
                    message = e.Message;
                    exception = e;
                }

                catch (CommunicationException e)
                {
                    message = e.Message;
                    exception = e;
                    _channel = CreateChannel();
                }
                catch (Exception e)
                {
                    message = e.Message;
                    exception = e;
                    break;
                }
            }
            _logger.Error(exception, "Сбой в CallFunction");
            if (exception.InnerException != null)
            {
                _logger.Error(exception.InnerException, "Сбой в CallFunction");
                if (exception.InnerException.InnerException != null)
                {
                    _logger.Error(exception.InnerException.InnerException, "Сбой в CallFunction");
                }
            }
            throw new Exception(message, exception);
        }

        /// <summary>
        /// Returns defaultResult instead of throwing when CallFunction fails for any reason.
        /// Failures that reach CallFunction's logging are therefore logged twice.
        /// </summary>
        public TResult CallFunction<TResult>(Func<TResult> function, TResult defaultResult)
        {
            try
            {
                return CallFunction(function);
            }
            catch (Exception ex)
            {
                var logger = NLog.LogManager.GetCurrentClassLogger();
                logger.Error(ex, "Сбой при вызове метода сервиса");
                return defaultResult;
            }
        }
    }
}
