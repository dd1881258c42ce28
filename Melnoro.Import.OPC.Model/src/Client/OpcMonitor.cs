/*
 * Watches for the OPC server process on a background task and starts or stops a ConfigMonitor
 * depending on how many clients the server window reports. Start launches MonitorProc, which calls
 * FindOpcWindow every 5 seconds; that runs the prerequisite checks, updates the error set, and
 * then looks for the server's main window. Once the window is found, MonitorOpcWindow polls its
 * title, connecting when clients appear and disconnecting when the count drops to one, until
 * cancellation or an exception hands control back to MonitorProc. State, the error set and the
 * current ConfigMonitor are shared across threads under _guard, and config changes are re-raised
 * as ConfigChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using Valnevia.Win32;
using NLog;

using Melnoro.Dictionary.DeployXML.Properties;

using Thread.Utils;

namespace Melnoro.Import.OPC.Model.Client
{
    /// <summary>
    ///     Класс мониторит наличие OPC-сервера и его подключения.
    /// </summary>
    public class OpcMonitor
    {
        #region Fields

        private const string OpcProcessName = "ServerOm3";

        /// <summary>
        ///     Блокировка доступа к полям класса.
        /// </summary>
        private readonly object _guard;

        /// <summary>
        ///     Источник запроса на отмену.
        /// </summary>
        private CancellationTokenSource _cancelationSource;

        /// <summary>
        ///     Логгер.
        /// </summary>
        private readonly Logger _logger;
        
        /// <summary>
        ///     Состояние монитора.
        /// </summary>
        private MonitorState _state;

        /// <summary>
        ///     Монитор изменений конфигурации.
        /// </summary>
        private ConfigMonitor _client;
        /// <summary>
        /// Holds the prerequisite checks that failed on their last run; AddError and RemoveError
        /// keep it duplicate-free and raise ErrorsChanged only when membership actually changes.
        /// </summary>
        private HashSet<ErrorType> _errors;

        #endregion

        #region .ctor

        /// <summary>
        /// _state starts at its default, Stopped (the first enum member), which is the only state
        /// in which Start does anything.
        /// </summary>
        public OpcMonitor()
        {
            _guard = new object();
            _logger = LogManager.GetCurrentClassLogger();

            _errors = new HashSet<ErrorType>();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Запускает монитор.
        /// </summary>
        public void Start()
        {
            lock (_guard)
            {
                if (State != MonitorState.Stopped)
                    return;
            }

            // Goes through the property so StateChanged fires; the second lock below then makes
            // sure only one background loop is created per cancellation source.
            State = MonitorState.Waiting;

            lock (_guard)
            {
                if (_cancelationSource != null)
                    return;

                _cancelationSource = new CancellationTokenSource();
                var token = _cancelationSource.Token;
                // The token is captured before the lambda, so a later Stop that nulls
                // _cancelationSource still leaves this loop with a token it can observe.
                Task.Factory.StartNew(() => { MonitorProc(token); });
            }
        }

        /// <summary>
        ///     Останавливает монитор.
        /// </summary>
        public void Stop()
        {
            lock (_guard)
            {
                if (_cancelationSource == null)
                    return;

                // Cancellation is only observed between polls, so the loop ends after at most one
                // 5-second sleep; the loop itself sets Stopped when it exits.
                _cancelationSource.Cancel();
                _cancelationSource = null;

                // Called while holding _guard; the lock is re-entrant, so the nested locks in
                // DisconnectFromOpc and the State setter do not deadlock on this thread.
                DisconnectFromOpc();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Состояние монитора.
        /// </summary>
        public MonitorState State
        {
            get { lock (_guard) return _state; }
            set
            {
                lock (_guard)
                {
                    // Setting the same value returns early, so StateChanged fires only on a real
                    // transition.
                    if (_state == value)
                        return;

                    _state = value;
                }

                // Raised after the inner lock is released, although a caller that already holds
                // _guard still holds it here.
                EventArgExtensions.Raise(EventArgs.Empty, this, ref StateChanged);
            }
        }

        public IEnumerable<ErrorType> Errors
        {
            get
            {
                // Returns a copy, so callers can enumerate it while the checks keep changing the
                // set.
                lock (_guard)
                    return _errors.ToList();
            }
        }

        #endregion

        #region Events

        /// <summary>
        ///     Событие изменения состояния монитора.
        /// </summary>
        public event EventHandler StateChanged;
        /// <summary>
        /// Re-raised from the current ConfigMonitor with the same arguments and this monitor as
        /// sender.
        /// </summary>
        public event EventHandler<NewConfigEventArgs> ConfigChanged;

        public event EventHandler ErrorsChanged;

        private void NotifyErrorsChanged()
        {
            EventArgExtensions.Raise(EventArgs.Empty, this, ref ErrorsChanged);
        }

        #endregion

        #region Opc Server State Monitor

        /// <summary>
        ///     Процедура опрашивает запуск и остановку OPC-сервера.
        /// </summary>
        /// <param name="cancelation"></param>
        private void MonitorProc(CancellationToken cancelation)
        {
            // Each pass searches for the server; when the window is found, this thread blocks
            // inside MonitorOpcWindow until cancellation or an exception.
            while (!cancelation.IsCancellationRequested)
            {
                try
                {
                    var opcWindow = FindOpcWindow();
                    if (opcWindow != IntPtr.Zero)
                    {
                        _logger.Info("Обнаружен OPC-сервер ОМЬ");
                        MonitorOpcWindow(opcWindow, cancelation);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, such as the server window closing or a check throwing, is
                    // logged; the client is dropped and the search resumes after the sleep.
                    _logger.Error(e);
                    DisconnectFromOpc();
                }

                System.Threading.Thread.Sleep(5000);
            }

            DisconnectFromOpc();
            // This is the only place that sets Stopped, after DisconnectFromOpc has moved the
            // state to Waiting.
            State = MonitorState.Stopped;
        }

        private void MonitorOpcWindow(IntPtr opcWindow, CancellationToken cancelation)
        {
            while (!cancelation.IsCancellationRequested)
            {
                var title = User32.GetWindowText(opcWindow);
                // An empty title means the window is gone; the exception is caught in MonitorProc,
                // which disconnects and goes back to searching.
                if (string.IsNullOrEmpty(title))
                    throw new InvalidOperationException("OPC-сервер завершил свою работу.");

                var parts = title.Split(' ');
                // The client count is the second-to-last space-separated word: for the title "A B
                // 3 C" it is parts[2], so 3. A non-numeric word or a title with fewer than two
                // words throws, which MonitorProc handles.
                var clients = Convert.ToInt32(parts[parts.Length - 2]);

                if (clients > 0)
                {
                    lock (_guard)
                    {
                        // The check-and-act runs under _guard. From Waiting, any positive count
                        // connects. From Connected, a count of exactly 1 disconnects, while 2 or
                        // more changes nothing. A count of 0 never reaches this switch.
                        switch (State)
                        {
                            case MonitorState.Waiting:
                                _logger.Info(
                                    "Обнаружены подключения к OPC-серверу. Запускаем систему мониторинга конфигурации...");
                                ConnectToOpc();
                                break;
                            case MonitorState.Connected when clients == 1:
                                _logger.Info(
                                    "Обнаружено отключение всех клиентов от OPC-сервера. Останавливаем систему мониторинга конфигурации...");
                                DisconnectFromOpc();
                                break;
                        }
                    }
                }

                System.Threading.Thread.Sleep(5000);
            }

            // Reached only on cancellation, so the client is released before MonitorProc sets
            // Stopped.
            DisconnectFromOpc();
        }

        private void DisconnectFromOpc()
        {
            try
            {
                // The state drops to Waiting even when no client exists, which lets
                // MonitorOpcWindow connect again on the next poll.
                State = MonitorState.Waiting;

                lock (_guard)
                {
                    if (_client == null)
                        return;

                    _client.Stop();
                    _client = null;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers in catch blocks and on shutdown
                // paths carry on.
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }

        private void ConnectToOpc()
        {
            // Runs while MonitorOpcWindow holds _guard, so the state moves Waiting to Connecting
            // to Connected without another poll interleaving.
            State = MonitorState.Connecting;

            try
            {
                var client = new ConfigMonitor();
                lock (_guard)
                    _client = client;

                State = MonitorState.Connected;

                // The handler is attached before Run is called on the new client.
                _client.ConfigChanged += OnConfigChanged;
                _client.Run();
            }
            catch (Exception ex)
            {
                // Reverts to Waiting and rethrows, so MonitorProc logs the error again,
                // disconnects and retries the search later.
                State = MonitorState.Waiting;

                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);

                throw;
            }
        }

        private void OnConfigChanged(object sender, NewConfigEventArgs e)
        {
            _logger.Info(
                $"Обнаружено изменение конфигурации контроллера: {e.ConfigDescriptor.ControllerItemId}");

            if (ConfigChanged != null)
                EventArgExtensions.Raise(e, this, ref ConfigChanged);
        }

        /// <summary>
        ///     Ищет окно OPC-сервера.
        /// </summary>
        /// <returns></returns>
        private IntPtr FindOpcWindow()
        {
            // A process matches when its main module path contains the server executable name;
            // processes whose module cannot be read, such as protected or already exited ones, are
            // skipped by the catch.
            var processes = Process.GetProcesses();

            var opcProcess = processes.FirstOrDefault(p =>
            {
                try
                {
                    return Path.GetFullPath(p.MainModule.FileName).Contains("ServerOm3.exe");
                }
                catch (Exception)
                {
                    return false;
                }
            });

            if (opcProcess == null)
            {
                // When no server is running, only the version error is cleared; the other errors
                // keep their last value.
                RemoveError(ErrorType.IncompatibleOpcVersion);
                return IntPtr.Zero;
            }

            // The checks run in a fixed order: templates, server version, driver version,
            // dictionary, plugin. The first failure stops the rest, so the later errors keep their
            // previous values.
            if (!CheckIUTemplates())
            {
                return IntPtr.Zero;
            }

            if (!CheckOpcVersion(opcProcess))
            {
                return IntPtr.Zero;
            }

            if (!CheckValneviaDrvVersion(opcProcess))
            {
                return IntPtr.Zero;
            }

            if (!CheckOpcDictionary())
            {
                return IntPtr.Zero;
            }

            if (!CheckMelnoroPlugin(opcProcess))
            {
                return IntPtr.Zero;
            }

            var opcWindow = IntPtr.Zero;

            // Each thread's windows are enumerated until a title contains the marker text. The
            // callback returns false to stop that enumeration, and the outer loop breaks once a
            // handle is set.
            foreach (ProcessThread thread in opcProcess.Threads)
            {
                if (opcWindow != IntPtr.Zero)
                    break;

                User32.EnumThreadWindows(thread.Id, (hWnd, lParam) =>
                {
                    var title = User32.GetWindowText(hWnd);

                    if (title.Contains("Cервер ОМЬ V"))
                    {
                        opcWindow = hWnd;
                        return false;
                    }

                    return true;
                }, IntPtr.Zero);
            }

            return opcWindow;
        }

        /// <summary>
        /// One member per prerequisite check in FindOpcWindow; the Errors property exposes the ones
        /// currently failing.
        /// </summary>
        public enum ErrorType
        {
            IncompatibleOpcVersion,
            IncompatibleOpcDictionary,
            HaveNoMelnoroPlugin,
            IncompatibleValneviaDrvVersion,
            HaveNoIUTemplates
        }

        private bool CheckIUTemplates()
        {
            bool ok = true;
            // The templates folder lies under Program Files (x86), combined with the product and
            // folder names from settings.
            string templatesDirPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), SettingsTemplates.Default.MelnoroPath,
                SettingsTemplates.Default.TemplatesFolder);

            // Settings hold a newline-separated list; Trim also strips a trailing '\r', so
            // "a.xml\r\nb.xml" checks a.xml and b.xml.
            foreach (var pattern in SettingsTemplates.Default.Templates.Split('\n'))
            {
                string template = pattern.Trim();
                string path = System.IO.Path.Combine(templatesDirPath, template);
                if (!File.Exists(path))
                {
                    ok = false;
                    break;
                }
            }

            if (ok)
            {
                RemoveError(ErrorType.HaveNoIUTemplates);
                return true;
            }

            AddError(ErrorType.HaveNoIUTemplates);
            return false;
        }

        private bool CheckValneviaDrvVersion(Process opcProcess)
        {
            // FileVersionInfo.GetVersionInfo throws FileNotFoundException if the library is
            // absent; that exception leaves FindOpcWindow and is handled in MonitorProc.
            var valneviaDrvFileInfo = FileVersionInfo.GetVersionInfo(
                Path.Combine(Path.GetDirectoryName(opcProcess.MainModule.FileName), "ValneviaDrv.dll"));

            // Requires ValneviaDrv.dll next to the server executable to be at least 2.2.2.217.
            if (CheckVersion(valneviaDrvFileInfo, 2, 2, 2, 217))
            {
                RemoveError(ErrorType.IncompatibleValneviaDrvVersion);
                return true;
            }

            AddError(ErrorType.IncompatibleValneviaDrvVersion);
            return false;
        }

        private bool CheckMelnoroPlugin(Process opcProcess)
        {
            // Searches all subfolders of the server's Plugins directory for Melnoro.dll.
            var pluginExe = FileSystem.GetFiles(Path.Combine(Path.GetDirectoryName(opcProcess.MainModule.FileName), "Plugins"),
                Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, new[] { "Melnoro.dll" });

            // A match in any subfolder is enough; its location is not checked further.
            if (pluginExe.Any())
            {
                RemoveError(ErrorType.HaveNoMelnoroPlugin);
                return true;
            }

            AddError(ErrorType.HaveNoMelnoroPlugin);
            return false;
        }

        private bool CheckOpcVersion(Process opcProcess)
        {
            if (!CheckVersion(opcProcess.MainModule.FileVersionInfo, 3, 3, 0, 54))
            {
                AddError(ErrorType.IncompatibleOpcVersion);
                return false;
            }

            RemoveError(ErrorType.IncompatibleOpcVersion);
            return true;
        }

        private bool CheckOpcDictionary()
        {
            string connection;
            // A 64-bit process reads the WOW6432Node path, which holds the 32-bit registry view;
            // if the value is missing, the default is an empty string.
            if (Environment.Is64BitProcess)
            {
                connection = Registry
                    .GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\VALNEVIA\\OPCServerV30", "Connection", string.Empty)
                    .ToString();
            }
            else
            {
                connection = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\VALNEVIA\\OPCServerV30", "Connection", string.Empty)
                    .ToString();
            }

            using (var conn = new System.Data.OleDb.OleDbConnection(connection))
            {
                try
                {
                    var dictionary = new OPCBase.OpcDictionary(conn, null);

                    // The dictionary counts as compatible only if it returns a property for ID
                    // 2040. Any exception, for example an unusable connection string, is treated
                    // as incompatible below.
                    if (dictionary.GetPropertyByID(2040) == null)
                    {
                        AddError(ErrorType.IncompatibleOpcDictionary);
                        return false;
                    }

                    RemoveError(ErrorType.IncompatibleOpcDictionary);
                    return true;
                }
                catch (Exception)
                {
                    AddError(ErrorType.IncompatibleOpcDictionary);
                    return false;
                }
            }
        }

        private void AddError(ErrorType errorType)
        {
            lock (_guard)
            {
                if (_errors.Contains(errorType))
                    return;
                _errors.Add(errorType);
            }

            // The event is raised after the lock is released, and only when the set gained a
            // member.
            NotifyErrorsChanged();
        }

        private void RemoveError(ErrorType errorType)
        {
            lock (_guard)
            {
                if (!_errors.Contains(errorType))
                    return;
                _errors.Remove(errorType);
            }

            // The event is raised after the lock is released, and only when the set lost a member.
            NotifyErrorsChanged();
        }

        private bool CheckVersion(FileVersionInfo versionInfo, int major, int minor, int release, int build)
        {
            if (versionInfo.FileMajorPart < major)
                return false;

            if (versionInfo.FileMajorPart > major)
                return true;

            if (versionInfo.FileMinorPart < minor)
                return false;

            if (versionInfo.FileMinorPart > minor)
                return true;

            if (versionInfo.FileBuildPart < release)
                return false;

            if (versionInfo.FileBuildPart > release)
                return true;

            return versionInfo.FilePrivatePart >= build;
        }

        /// <summary>
        /// Start sets Waiting, ConnectToOpc moves through Connecting to Connected, and each
        /// disconnect returns to Waiting; Stopped is set only when the loop ends.
        /// </summary>
        public enum MonitorState
        {
            Stopped,
            Waiting,
            Connecting,
            Connected,
            ComputeChangesFor
        }

        #endregion
    }
}
