/*
 * Wraps the generated duplex journal proxy in a client that talks to the journal service over
 * net.tcp and runs each call through the base class's CallFunction and CallAction helpers. The
 * Async variants run the blocking call on the thread pool. After each connection the client
 * subscribes to the service's notifications and starts a one-minute keep-alive timer. Records the
 * service pushes back arrive through IJournalCallback.OnNewRecords and are raised again as
 * RecordsAdded. DisconnectAsync stops reconnection, the timer and the session.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Valnevia.Journal.JournalService;
using Valnevia.Wcf;
using NLog;
using Thread.Utils;

namespace Valnevia.Journal {
    /// <summary>
    /// Callbacks may run concurrently on pool threads rather than the caller's synchronization
    /// context, so RecordsAdded handlers must be thread-safe and must marshal to a UI thread
    /// themselves.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class JournalClient : BaseClient<Valnevia.Journal.JournalService.JournalClient, JournalService.IJournal>, IJournalCallback {

        /// <summary>
        /// 1 while a keep-alive call is in flight, 0 otherwise; it is switched with Interlocked so
        /// timer ticks do not overlap.
        /// </summary>
        private int _inPooling;

        public JournalClient()
            : base() {
            // Same host and port as the defaults in Consts.
            SetTcpServiceAddress("localhost", 7082);
        }

        public JournalClient(string host, int port)
            : base() {
            SetTcpServiceAddress(host, port);
        }

        private Timer _poolServiceTimer;


        public event EventHandler<RecordsAddedEventArgs> RecordsAdded;

        /// <summary>
        /// The flag is set first so that the base class does not reconnect while the session
        /// closes. The Disconnect call runs in the background and any error from it is discarded,
        /// so this method returns at once.
        /// </summary>
        public void DisconnectAsync() {
            lock(_sync) {
                _doNotConnect = true;
            }

            _poolServiceTimer?.Dispose();
            Task.Factory.StartNew(() => {
                try {
                    CallActionSilent(() => {
                        Channel?.Disconnect();
                    }, 2);
                } catch { }
            });
        }



        public int[] RegisterProducts(params string[] productNames) {
            return CallFunction(() => {
                return Channel.RegisterProducts(productNames);
            }, 2);
        }

        public Task<int[]> RegisterProductsAsync(params string[] productNames) {
            return Task.Factory.StartNew(() => RegisterProducts(productNames));
        }


        public int[] RegisterModules(params string[] moduleNames) {
            return CallFunction(() => {
                return Channel.RegisterModules(moduleNames);
            }, 2);
        }

        public Task<int[]> RegisterModulesAsync(params string[] moduleNames) {
            return Task.Factory.StartNew(() => RegisterModules(moduleNames));
        }


        public OperationResult[] PutRecords(params Record[] records) {
            return CallFunction(() => {
                return Channel.PutRecords(records);
            }, 2);
        }


        /// <summary>
        /// The logged time covers everything CallFunction does, not only the service's own work.
        /// </summary>
        public JournalReadRecord[] GetRecords(DateTime from, DateTime to) {
            var sw = Stopwatch.StartNew();
            var res = CallFunction(() => {
                return Channel.GetRecords(from, to);
            }, 2);

            LogManager.GetCurrentClassLogger().Info("Запрос {0} записей выполнен за {1} мс", res.Length, sw.ElapsedMilliseconds);
            return res;
        }

        public Task<JournalReadRecord[]> GetRecordsAsync(DateTime from, DateTime to) {
            return Task.Factory.StartNew(() => GetRecords(from, to));
        }

        public int GetCountRecords() {
            return CallFunction(() => {
                return Channel.GetCountRecords();
            }, 2);
        }

        public Task<int> GetCountRecordsAsync() {
            return Task.Factory.StartNew(() => GetCountRecords());
        }

        public Task<OperationResult[]> PutRecordsAsync(params Record[] records) {
            return Task.Factory.StartNew(() => PutRecords(records));
        }


        public void PushRecords(params Record[] records) {
            CallAction(() => {
                Channel.PushRecords(records);
            }, 2);
        }


        public Task PushRecordsAsync(params Record[] records) {
            return Task.Factory.StartNew(() => PushRecords(records));
        }

        public Valnevia.Journal.JournalService.JournalClient Connect() {
            return Channel;
        }


        protected override void AfterConnect() {
            base.AfterConnect();
            try {
                
                // Runs on every connection, so each new channel subscribes again.
                CallAction(() => {
                    Channel.Subscribe();
                }, 2);

                _poolServiceTimer?.Dispose();
                // Any timer from an earlier connection is disposed first so that only one keeps
                // firing. The first tick comes 60 s after connecting, then one follows every 60 s.
                _poolServiceTimer = new Timer(PoolServiceTimerProc, this, 60000, 60000);
            } catch {
                throw;
            }
        }

        protected override string ContractAddress() {
            return string.Empty;
        }

        protected override string BaseAddress() {
            return "/Journal";
        }

        protected override Valnevia.Journal.JournalService.JournalClient CreateChannel() {
            // InstanceContext(this) makes this object the callback target. The endpoint is
            // ServiceAddress itself because ContractAddress returns an empty string.
            return new JournalService.JournalClient(new InstanceContext(this), ConfigureTcpBindingForPolling(new NetTcpBinding()), new EndpointAddress(ServiceAddress + ContractAddress()));
        }

        private void PoolServiceTimerProc(object state) {
            // If the previous tick's KeepAlive has not finished, this tick is skipped instead of
            // stacking a second call.
            if (Interlocked.CompareExchange(ref _inPooling, 1, 0) != 0) {
                return;
            }

            try {
                CallAction(() => {
                    Channel.KeepAlive();
                }, 2);
            } catch { }
            // Reset whether the call succeeded or threw, so the next tick can run.
            Interlocked.CompareExchange(ref _inPooling, 0, 1);
        }

        void IJournalCallback.OnNewRecords(JournalReadRecord[] lastRecords) {
            RecordsAdded?.Raise(new RecordsAddedEventArgs(lastRecords), this);
        }
    }
}
