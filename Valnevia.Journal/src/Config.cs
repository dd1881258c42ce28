/*
 * Persists the journal client's connection settings (activity flag, host, port, record queue size)
 * as XML in a folder under the machine-wide common documents directory. The subfolder and file
 * name come from application settings. Load reads that file and falls back to the defaults in
 * Consts when the file is absent or unreadable. Its out flag is false only when reading failed.
 * Save writes the current instance and logs any error instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Valnevia.Journal {
    public class Config {
        public void Save() {
            try {
                var filePath = GetFilePath();

                // CreateDirectory does nothing when the folder already exists, so the first save
                // also works on a machine where it is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // FileMode.Create truncates an existing file, so a shorter document leaves no old
                // XML behind. FileShare.Read lets readers open the file during the write.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)) {
                    var serializer = new XmlSerializer(this.GetType());
                    serializer.Serialize(stream, this);
                }
            } catch (Exception ex) {
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при сохранении конфигурации подключения к службе журналирования");
            }
        }

        public static Config Load(out bool loaded) {
            try {
                // loaded stays true when the file is missing, because defaults are then a normal
                // result; it turns false only when opening or parsing throws.
                loaded = true;
                var filePath = GetFilePath();
                if (File.Exists(filePath)) {
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                        var serializer = new XmlSerializer(typeof(Config));
                        return serializer.Deserialize(XmlReader.Create(stream)) as Config;
                    }
                } else {
                    return CreateDefault();
                }
            } catch (Exception) {
                loaded = false;
                return CreateDefault();
            }
        }

        public static string GetFilePath() {
            return Path.Combine(GetFolder(), Properties.Settings.Default.ConfigFileName);
        }

        public static string GetFolder() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.ConfigFolder);
        }

        /// <summary>
        /// Copies the four settings into an existing instance, so anyone holding that instance sees
        /// the new values.
        /// </summary>
        public void CopyTo(Config config) {
            config.Activity = Activity;
            config.Host = Host;
            config.Port = Port;
            config.RecordQueueSize = RecordQueueSize;
        }


        public bool Activity { get; set; }
        public int RecordQueueSize { get; set; }
        public int Port { get; set; }
        public string Host { get; set; }


        private static Config CreateDefault() {
            var res = new Config() {
                Activity = Consts.Activity,
                Host = Consts.Host,
                Port = Consts.TcpPort,
                RecordQueueSize = Consts.RecordQueueSize
            };
            return res;
        }
    }
}
