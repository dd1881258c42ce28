/*
 * Persists service settings as XML in a folder under the shared Common Documents directory and
 * reloads them when that file changes. Load reads the file, uses defaults when it is absent, and
 * reports through its out flag whether reading threw. RunMonitoring starts a file watcher whose
 * events schedule a delayed reload on a background task. A successful reload copies the new values
 * into this same instance and raises Changed. Save and RunMonitoring swallow every exception, so
 * their failures are silent.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Valnevia.OPC.Core.Properties;

using Thread.Utils;

namespace Valnevia.OPC.Core.Service
{
    public class CoreConfig
    {
        public event EventHandler Changed;

        /// <summary>
        /// Null until RunMonitoring creates it.
        /// </summary>
        FileSystemWatcher _watcher;
        
        public const int DefaultCallbackQueueLimit = 1000;

        public const string DefaultLogLevel = "Error";

        public const bool DefaultDriversAutoStart = false;

        public void Save()
        {
            try
            {
                var path = GetFilePath();

                Directory.CreateDirectory(Path.GetDirectoryName(path));

                // FileMode.Create truncates any existing file, and FileShare.Read lets a
                // concurrent Load open it for reading during the write.
                using (var ms = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    var ser = new XmlSerializer(GetType());

                    ser.Serialize(ms, this);
                }
            }
            catch (Exception)
            {
            }
        }

        public static CoreConfig Load(out bool loaded)
        {
            // Stays true both when the file is read and when it is simply missing; only an
            // exception sets it false.
            loaded = true;

            try
            {
                var path = GetFilePath();

                if (File.Exists(path))
                {
                    using (var ms = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var ser = new XmlSerializer(typeof(CoreConfig));

                        var ret = ser.Deserialize(ms) as CoreConfig;

                        // An empty or absent LogLevel element is replaced by the default "Error".
                        if (String.IsNullOrEmpty(ret.LogLevel))
                        {
                            ret.LogLevel = DefaultLogLevel;
                        }

                        return ret;

                    }
                }
                else
                {
                    return CreateDefault();
                }

            }
            catch (Exception)
            {
                loaded = false;

                return CreateDefault();
            }
        }

        private static string GetFilePath()
        {
            return Path.Combine(GetFolder(), Settings.Default.ConfigFileName);
        }

 
        /// <summary>
        /// Copies only QueueSizeLimit, LogLevel and DriversAutoStart, so ServiceDependedOn is not
        /// refreshed by a reload.
        /// </summary>
        private void CopyTo(CoreConfig config)
        {

            config.QueueSizeLimit = QueueSizeLimit;

            config.LogLevel = LogLevel;

            config.DriversAutoStart = DriversAutoStart;
        }

        public static string GetFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Settings.Default.ConfigFolder);
        }

        public void RunMonitoring()
        {
            try
            {
                // The filter "*" plus the configured file name matches that file and any file
                // whose name ends with it.
                _watcher = new FileSystemWatcher(GetFolder(), "*" + Settings.Default.ConfigFileName);


                _watcher.Changed += OnChanged;
                _watcher.Deleted += OnChanged;
                _watcher.Created += OnChanged;

                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
            }
        }

        void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Each event starts its own task, so a burst of change events leads to several reloads
            // and several Changed raises.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // The five-second delay lets the write that raised the event complete before the
                // file is read.
                System.Threading.Thread.Sleep(5000);

                bool loaded;

                var val = Load(out loaded);

                if (loaded)
                {
                    // Values are copied into this instance rather than replacing it, so holders of
                    // the existing reference see the new settings.
                    val.CopyTo(this);

                    EventArgs.Empty.Raise(this, ref Changed);
                }
                else
                {
                    // A failed load schedules another attempt, so reading retries every five
                    // seconds until it succeeds.
                    OnChanged(null, null);
                }
            });
        }

        private static CoreConfig CreateDefault()
        {
            // ServiceDependedOn is left null in the default configuration.
            return new CoreConfig { QueueSizeLimit = DefaultCallbackQueueLimit, LogLevel = DefaultLogLevel, DriversAutoStart = DefaultDriversAutoStart, };
        }

        public int QueueSizeLimit { get; set; }

        public string ServiceDependedOn { get; set; }

        public string LogLevel { get; set; }

        public bool DriversAutoStart { get; set; }
    }


}
