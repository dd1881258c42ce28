/*
 * Static entry point that queues journal records from any thread and delivers them to the journal
 * service in the background. Put builds a Record stamped with this machine's host name and the
 * current time, then enqueues it. A single processing task, started on demand, registers the
 * product, resolves module ids, sends batches of up to 1000 and requeues a batch that fails.
 * Settings come from the XML config file, which is loaded in the static constructor and reloaded
 * when a watcher sees the file change. Each load repoints the client and clears the cached ids so
 * they are registered again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Thread.Utils;

namespace Valnevia.Journal {
    public static class JournalWriter {
        private static readonly Logger _logger;

        private static readonly JournalClient _journalClient;
        private static string _productName;
        /// <summary>
        /// Maps module names to ids for the current service; it is guarded by its own lock rather
        /// than _guard.
        /// </summary>
        private static Dictionary<string, int> _modules;
        /// <summary>
        /// -1 until the product has been registered with the current service; ClearCache resets it.
        /// </summary>
        private static int _productId;

        private static string _host;
        /// <summary>
        /// Guarded by _guard. ProcessQueue may replace the whole queue when it requeues a failed
        /// batch.
        /// </summary>
        private static Queue<JournalRecord> _queue;
        /// <summary>
        /// Non-null while a processing task runs; PutRecord starts a new one only when this is
        /// null.
        /// </summary>
        private static Task _processingTask;
        private static readonly object _guard;

        private static FileSystemWatcher _watcher;
        /// <summary>
        /// Tail of the chain of delayed reloads; each file event appends a continuation to it.
        /// </summary>
        private static Task _reloadConfigTask;
        /// <summary>
        /// Cancelled by each new file event, so an older scheduled reload skips its work.
        /// </summary>
        private static CancellationTokenSource _reloadCancellation;
        /// <summary>
        /// The instance last loaded; SetConfig copies into it rather than replacing it.
        /// </summary>
        private static Config _config;

        static JournalWriter() {
            _logger = LogManager.GetCurrentClassLogger();
            _productId = -1;
            _modules = new Dictionary<string, int>();
            _queue = new Queue<JournalRecord>();
            _guard = new object();
            _host = Utils.GetFullHostName();
            _journalClient = new JournalClient();

            // An already finished task, so the first ContinueWith in OnChanged has something to
            // chain to.
            _reloadConfigTask = Task.Factory.StartNew(() => { });
            _reloadCancellation = new CancellationTokenSource();


            CreateConfigFolder();

            // The first load runs synchronously, so _config is set before the constructor returns.
            ReloadConfig(_reloadCancellation.Token);

            RunConfigMonitor();
        }


        public static void Init(string productName) {
            // A repeated call with the same name keeps the registered ids. A new name clears them
            // so the product is registered again.
            if (_productName == productName) {
                return;
            }

            _productName = productName;
            ClearCache();
        }


        public static void Put(string module, Code code) {
            // ModuleId -1 marks the module as unresolved. ProcessQueue fills it in and also
            // overwrites ProductId, so the _productId read here may still be -1.
            PutRecord(new JournalRecord(module, new Record(_productId, -1, _host, code, DateTimeOffset.Now)));
        }

        public static void Put(string module, Code code, string parameter, object value, object extendedData = null) {
            var record = extendedData == null
                ? new Record(_productId, -1, _host, code, DateTimeOffset.Now, string.Empty, parameter, value)
                : new Record(_productId, -1, _host, code, extendedData, DateTimeOffset.Now, string.Empty, parameter, value);
            PutRecord(new JournalRecord(module, record));
        }

        public static void Put(string module, Code code, object extendedData = null) {
            var record = extendedData == null
                ? new Record(_productId, -1, _host, code, DateTimeOffset.Now)
                : new Record(_productId, -1, _host, code, extendedData, DateTimeOffset.Now);
            PutRecord(new JournalRecord(module, record));
        }

        public static event EventHandler ConfigChanged;

        public static void SetConfig(Config config) {
            // Saving rewrites the watched file, so besides this immediate apply the watcher
            // triggers another reload about five seconds later.
            config.CopyTo(_config);
            _config.Save();
            ApplyConfig(config);
        }

        public static Config GetConfig() {
            // Reads the file again instead of returning the cached instance. A read failure yields
            // defaults and is not reported to the caller.
            return Config.Load(out var loaded);
        }


        public static void Put(string module, string host, string user, Code code) {
            // The caller's host goes into SourceHost, while _host still fills the record's own
            // host argument.
            PutRecord(new JournalRecord(module, new Record(_productId, -1, _host, code, DateTimeOffset.Now, user)) {
                Record = {
                    SourceHost = host
                }
            });
        }

        public static void Put(string module, string host, string user, Code code, string parameter, object value, object extendedData = null) {
            var record = extendedData == null
                ? new Record(_productId, -1, _host, code, DateTimeOffset.Now, user, parameter, value)
                : new Record(_productId, -1, _host, code, extendedData, DateTimeOffset.Now, user, parameter, value);
            record.SourceHost = host;
            PutRecord(new JournalRecord(module, record));
        }

        public static string ProductName() {
            return _productName;
        }


        private static void ClearCache() {
            lock (_guard) {
                _productId = -1;
                // GetModuleId works on _modules under its own lock, outside _guard.
                lock (_modules) {
                    _modules.Clear();
                }
            }
        }

        private static void CreateConfigFolder() {
            try {
                Directory.CreateDirectory(Config.GetFolder());
            } catch (Exception ex) {
                _logger.Error(ex, "Сбой при попытке создать папку для конфигурации клиента службы журналирования");
            }
        }

        private static void RunConfigMonitor() {
            try {
                _logger.Info("Запускаем монитор конфигурации клиента службы журналирования");
                // Watches only the config folder itself, not its subfolders, for names ending in
                // the config file name.
                _watcher = new FileSystemWatcher(Config.GetFolder(), "*" + Properties.Settings.Default.ConfigFileName);
                _watcher.Changed += OnChanged;
                _watcher.Deleted += OnChanged;
                _watcher.Created += OnChanged;

                _watcher.EnableRaisingEvents = true;
            } catch (Exception ex) {
                _logger.Error(ex, "Сбой при создании монитора изменений папки конфигурации клиента службы журналирования");
            }
        }

        /// <summary>
        /// Each event cancels the pending reload and schedules a new one 5 s after the chain's
        /// previous step. A burst of events therefore ends in one effective reload of the final
        /// file content.
        /// </summary>
        private static void OnChanged(object sender, FileSystemEventArgs e) {
            lock (_guard) {
                _reloadCancellation?.Cancel();

                var cancellation = _reloadCancellation = new CancellationTokenSource();
                var token = cancellation.Token;
                // The continuation runs even when the earlier one was cancelled, because
                // ContinueWith without options runs however the antecedent ended.
                _reloadConfigTask = _reloadConfigTask.ContinueWith(t => {
                    System.Threading.Thread.Sleep(5000);
                    ReloadConfig(token);
                    return;
                }, token);
            }
        }

        private static void ReloadConfig(CancellationToken cancellation) {
            // Set when a newer file event has scheduled its own reload.
            if (cancellation.IsCancellationRequested) {
                return;
            }

            _logger.Info("Запускаем чтение параметров клиента службы журналирования");

            var config = Config.Load(out var enable);
            // On a read failure another attempt is chained 5 s later with the same token. The
            // defaults returned by Load are still applied below, so the writer keeps working
            // meanwhile.
            if (!enable) {
                lock (_guard) {
                    _reloadConfigTask = _reloadConfigTask.ContinueWith(t => {
                        System.Threading.Thread.Sleep(5000);
                        ReloadConfig(cancellation);
                        return;
                    }, cancellation);
                }
                _logger.Error("Сбой чтения параметров клиента службы журналирования");
            }

            lock (_guard) {
                _config = config;
                ApplyConfig(config);
            }

            // Raised on every reload, including failed reads that applied defaults.
            ConfigChanged?.Raise();
        }

        private static void ApplyConfig(Config config) {
            // The address change runs on the thread pool, so it may finish after ClearCache. The
            // cleared ids are registered again on the next send.
            Task.Factory.StartNew(
                () => { _journalClient.SetTcpServiceAddress(config.Host, config.Port); });

            ClearCache();
        }

        private static bool Register() {
            // Runs only on the processing task, outside _guard. A single name is sent, and the
            // first id returned is cached.
            if (_productId == -1) {
                try {
                    _productId = _journalClient.RegisterProducts(_productName)[0];
                } catch (Exception e) {
                    _logger.Error(e, "Ошибка при регистрации продукта " + _productName + " в сервисе журналирования: ");
                    return false;
                }

                return true;
            }

            return true;
        }

        private static void PutRecord(JournalRecord record) {
            lock (_guard) {
                _queue.Enqueue(record);
                // Checked and set under the same lock as the exit in ProcessQueue, so a record
                // enqueued just as the task finishes still starts a new task.
                if (_processingTask == null) {
                    _processingTask = Task.Factory.StartNew(ProcessQueue);
                }
            }
        }

        private static int GetModuleId(string module) {
            // This locks _modules, not _guard, so the registration call does not block Put callers.
            lock (_modules) {
                if (_modules.TryGetValue(module, out var cachedId)) {
                    return cachedId;
                }
            }

            int id;
            try {
                // Called without holding a lock. An empty result gives 0, which is returned but
                // not cached.
                id = _journalClient.RegisterModules(module).FirstOrDefault();
            } catch (Exception e) {
                _logger.Error(e, "Ошибка при регистрации модуля " + module + " в сервисе журналирования: ");
                return -1;
            }

            lock (_modules) {
                // 0 and -1 are not cached, so the next record for this module asks the service
                // again.
                if (id != 0 && id != -1) {
                    _modules[module] = id;
                } else {
                    _logger.Error($"Ошибка при регистрации модуля {module}: сервис журналирования вернул {id}");
                }

                return id;
            }
        }

        private static void ProcessQueue() {
            try {
                while (true) {
                    // While registration fails, records stay queued and registration is retried
                    // every second.
                    if (!Register()) {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }


                    var pending = new List<JournalRecord>();
                    lock (_guard) {
                        // Takes at most 1000 records per send. For example, 2500 queued records go
                        // out as 1000, 1000 and 500, and the next pass finds the queue empty and
                        // ends the task.
                        for (var i = 0; i < 1000; i++) {
                            if (_queue.Any()) {
                                var r = _queue.Dequeue();
                                // Stamped here because the record may have been created before
                                // registration finished.
                                r.Record.ProductId = _productId;
                                pending.Add(r);
                            } else {
                                if (i == 0) {
                                    // Cleared while _guard is still held, so any PutRecord call
                                    // has either enqueued before this check or sees null and
                                    // starts a new task.
                                    _processingTask = null;
                                    return;
                                }

                                break;
                            }
                        }
                    }

                    var records = new List<Record>();
                    for (var j = 0; j < pending.Count; j++) {
                        var r = pending[j];
                        // Ids are resolved outside _guard so that registration calls do not block
                        // Put callers. A requeued record that already holds an id skips the
                        // lookup.
                        if (r.Record.ModuleId == -1) {
                            r.Record.ModuleId = GetModuleId(r.Module);
                        }

                        records.Add(r.Record);
                    }

                    try {
                        _journalClient.PutRecords(records.ToArray());
                    } catch (Exception e) {
                        _logger.Error(e, "Ошибка в при выдаче записей сервису журналирования: ");
                        // The batch goes back to the head of the queue and is sent again a second
                        // later, as registration is retried, so the records are not lost.
                        lock (_guard) {
                            // pending.Concat(_queue) puts the failed batch first, followed by
                            // records that arrived meanwhile, keeping their order.
                            _queue = new Queue<JournalRecord>(pending.Concat(_queue));
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            } finally {
                // Also clears the field if the loop exits through an exception, so a later
                // PutRecord can start a new task.
                _processingTask = null;
            }
        }
    }
}
