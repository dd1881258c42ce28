// Stand-in for the journal service (net.tcp://host:7082/Journal, Valnevia.Journal's IJournal): keeps the
// products, modules and records its clients give it, in memory, and sends each new batch of
// records to the sessions that subscribed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Valnevia.Journal;

namespace JournalService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class Journal : IJournal
    {
        /// <summary>The journal of this process.</summary>
        public class Store
        {
            public readonly object Sync = new object();
            public readonly List<string> Products = new List<string>();
            public readonly List<string> Modules = new List<string>();
            public readonly List<JournalReadRecord> Records = new List<JournalReadRecord>();
            public readonly List<Journal> Subscribers = new List<Journal>();
        }

        public static Store Data = new Store();

        readonly Store _data = Data;
        IJournalCallbacks _callback;

        /// <summary>Ids from 1 in order of registration; a name registered again keeps its id.</summary>
        static int[] Register(List<string> names, string[] newNames)
        {
            return newNames.Select(n =>
            {
                var i = names.IndexOf(n);
                if (i < 0) { names.Add(n); i = names.Count - 1; }
                return i + 1;
            }).ToArray();
        }

        public int[] RegisterProducts(params string[] productNames)
        {
            lock (_data.Sync) return Register(_data.Products, productNames);
        }

        public int[] RegisterModules(params string[] moduleNames)
        {
            lock (_data.Sync) return Register(_data.Modules, moduleNames);
        }

        public OperationResult[] PutRecords(params Record[] records)
        {
            var added = new List<JournalReadRecord>();
            OperationResult[] results;
            lock (_data.Sync)
                results = records.Select(r =>
                {
                    if (r.ProductId < 1 || r.ProductId > _data.Products.Count) return OperationResult.UnknownProductId;
                    if (r.ModuleId < 1 || r.ModuleId > _data.Modules.Count) return OperationResult.UnknownModuleId;
                    if (string.IsNullOrEmpty(r.Host)) return OperationResult.HostNameIsNotSet;
                    if (string.IsNullOrEmpty(r.SourceHost)) return OperationResult.SourceHostNameIsNotSet;
                    var read = new JournalReadRecord(_data.Records.Count + 1, _data.Products[r.ProductId - 1], _data.Modules[r.ModuleId - 1],
                        r.Host, r.SourceHost, r.Code, r.ExtendedData, r.Timestamp, r.User, r.Parameter, r.Value);
                    _data.Records.Add(read);
                    added.Add(read);
                    return OperationResult.Success;
                }).ToArray();
            Program.Log("PutRecords: " + added.Count + " of " + records.Length);
            if (added.Count > 0) Notify(added.ToArray());
            return results;
        }

        public void PushRecords(params Record[] records)
        {
            PutRecords(records);
        }

        public JournalReadRecord[] GetRecords(DateTime from, DateTime to)
        {
            lock (_data.Sync) return _data.Records.Where(r => r.Timestamp.LocalDateTime >= from && r.Timestamp.LocalDateTime <= to).ToArray();
        }

        public int GetCountRecords()
        {
            lock (_data.Sync) return _data.Records.Count;
        }

        public void KeepAlive()
        {
        }

        public void Subscribe()
        {
            _callback = OperationContext.Current.GetCallbackChannel<IJournalCallbacks>();
            lock (_data.Sync)
                if (!_data.Subscribers.Contains(this)) _data.Subscribers.Add(this);
            OperationContext.Current.Channel.Closed += (s, e) => Leave();
            OperationContext.Current.Channel.Faulted += (s, e) => Leave();
            Program.Log("Subscribe");
        }

        public void Disconnect()
        {
            Program.Log("Disconnect");
            Leave();
        }

        void Leave()
        {
            lock (_data.Sync) _data.Subscribers.Remove(this);
        }

        /// <summary>
        /// Sends new records to the subscribers before the reply: Mono's duplex channel takes a
        /// client's next request for the answer of a callback sent meanwhile.
        /// </summary>
        void Notify(JournalReadRecord[] records)
        {
            Journal[] subscribers;
            lock (_data.Sync) subscribers = _data.Subscribers.ToArray();
            foreach (var s in subscribers)
            {
                try
                {
                    s._callback.OnNewRecords(records);
                }
                catch (Exception ex)
                {
                    Program.Log("callback failed: " + ex.Message);
                    s.Leave();
                }
            }
        }
    }
}
