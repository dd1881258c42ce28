/*
 * Watches one controller's configuration checksum and file path items in an OPC group, and raises
 * ConfigChanged when the file on disk has no processed marker or when the marker's bytes differ
 * from the file's CRC32. Run creates the group and items. Each data-change callback that touches
 * either item while both have good quality starts CheckConfigFile on a task. MarkAsProcessed
 * writes the marker that later checks compare against. Stop waits for callbacks in progress before
 * disposing the group.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OPC.Data;
using OPC.Wrappers;
using Thread.Utils;

using NLog;

namespace Melnoro.Import.OPC.Model.Client
{
    class ControllerMonitor
    {
        private const string CrcItemIdTemplate = "{0}.Феникс.CRC_конфигурации";
        private const string MelnoroConfigFilePathTemplate = "{0}.Феникс.Путь_к_конфигурации";
        private const string DescriptionTemplate = "{0}.Описание";
        private const string ProcessedConfigFileSuffix = ".processed";

        /// <summary>
        /// Raised from the task that CheckConfigFile runs on, not from the OPC callback, and passed
        /// by ref to Raise.
        /// </summary>
        public EventHandler<NewConfigEventArgs> ConfigChanged;

        private readonly OpcServer _server;
        private readonly string _controllerItemId;
        private readonly Logger _logger;
        private Item _crcItem;
        private Item _configPathItem;
        private Item _controllerDescription;
        private Item _channelDescription;
        private readonly System.Data.HashFunction.CRCStandards.CRC32 _crcCalculator;
        private Group _controllerGroup;
        private bool _running;
        /// <summary>
        /// Number of OnDataChanged calls in progress. It is changed with Interlocked and read under
        /// _guard by Stop.
        /// </summary>
        private int _callbackProcessing;
        /// <summary>
        /// Guards _running and Stop's reads of _callbackProcessing, so Stop and the callbacks agree
        /// on whether processing may continue.
        /// </summary>
        private object _guard;

        public ControllerMonitor(OpcServer server, string controllerItemId)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
            _logger = LogManager.GetCurrentClassLogger();
            _crcCalculator = new System.Data.HashFunction.CRCStandards.CRC32();
            _guard = new object();

            if (controllerItemId == null)
                throw new ArgumentNullException("controllerItemId");
            if (string.IsNullOrEmpty(controllerItemId))
                throw new ArgumentException("Имя контроллера не может быть пустым", "controllerItemId");

            _controllerItemId = controllerItemId;
        }

        public string ControllerItemId { get { return _controllerItemId; } }

        public void Run()
        {
            _running = true;
            _controllerGroup = new Group(_server, _controllerItemId, 1000);
            _controllerGroup.DataChanged += OnDataChanged;

            _crcItem = new Item(string.Format(CrcItemIdTemplate, _controllerItemId), true);
            _configPathItem = new Item(string.Format(MelnoroConfigFilePathTemplate, _controllerItemId), true);
            // The channel is the part of the controller id before the first dot. For example,
            // controller "A.B" takes its channel description from "A" through DescriptionTemplate.
            _channelDescription = new Item(string.Format(DescriptionTemplate, _controllerItemId.Split('.').First()), true);
            _controllerDescription = new Item(string.Format(DescriptionTemplate, _controllerItemId), true);

            _controllerGroup.AddItems(new[] { _crcItem, _configPathItem, _controllerDescription, _channelDescription });
        }

        public void Stop()
        {
            lock (_guard)
            {
                // A Stop before Run, or a second Stop, finds no group and returns.
                if (_controllerGroup == null)
                    return;

                _running = false;
            }

            _controllerGroup.DataChanged -= OnDataChanged;

            // Polls once a second until no OnDataChanged call is in progress, so the group is not
            // disposed while a callback is reading its items.
            while (true)
            {
                lock (_guard)
                {
                    if (_callbackProcessing == 0)
                        break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            _controllerGroup.Dispose();
            _controllerGroup = null;
        }

        public static void MarkAsProcessed(NewConfigDescriptor configDescriptor, byte[] crc)
        {
            // Stores the checksum bytes next to the configuration file. CheckConfigFile treats the
            // configuration as processed while these bytes equal the file's hash, so crc must hold
            // the raw bytes in the order ComputeHash returns them.
            File.WriteAllBytes(configDescriptor.ConfigPath + ProcessedConfigFileSuffix, crc);
        }

        /// <summary>
        /// These properties read the items' current values, so they need Run to have created the
        /// items first.
        /// </summary>
        public string ConfigFilePath { get { return _configPathItem.Value.ToString(); } }

        public string ChannelName { get { return _channelDescription.Value.ToString(); } }

        public string ControllerName { get { return _controllerDescription.Value.ToString(); } }

        private void OnDataChanged(object sender, DataChangeEventArgs e)
        {
            // Counted before the _running check, so Stop's wait also covers callbacks that return
            // early.
            Interlocked.Increment(ref _callbackProcessing);
            try
            {
                lock (_guard)
                {
                    if (!_running)
                        return;
                }

                if (_logger.IsTraceEnabled)
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine(String.Format("Получены данные от контроллера '{0}':", _controllerItemId));
                    foreach (Item item in e.Items)
                    {
                        stringBuilder.AppendLine(String.Format("  {0} = {1}, {2}, {3}", item.ItemId, item.Value, item.Timestamp, item.Quality));
                    }
                    _logger.Trace(stringBuilder);
                }

                foreach (Item item in e.Items)
                {
                    // Only a change to the checksum or path item starts a check, and both items
                    // must have good quality. The break limits this to one check per callback even
                    // when both items changed.
                    if (item == _crcItem || item == _configPathItem)
                    {
                        if (Qualities.IsGood(_crcItem.Quality) && Qualities.IsGood(_configPathItem.Quality))
                        {
                            // The check runs on its own task, outside this callback and outside
                            // the _callbackProcessing count.
                            Task.Factory.StartNew(CheckConfigFile);
                        }
                        break;
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref _callbackProcessing);
            }
        }

        private void CheckConfigFile()
        {
            try
            {
                // A check that was scheduled before Stop ends here once _running is false.
                if (!_running)
                    return;

                var configFilePath = _configPathItem.Value.ToString();
                if (string.IsNullOrWhiteSpace(configFilePath))
                    return;
                if (!File.Exists(configFilePath))
                    return;

                byte[] configChecksum;
                // FileShare.ReadWrite lets the file be opened even while another process holds it
                // open for writing.
                using (var config = new FileStream(configFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    configChecksum = _crcCalculator.ComputeHash(config);
                }

                uint crcValue = ToCrcValue(configChecksum);
                var markedConfigFilePath = configFilePath + ProcessedConfigFileSuffix;

                // No marker file means this configuration was never marked processed, so the
                // change is reported at once.
                if (!File.Exists(markedConfigFilePath))
                {
                    new NewConfigEventArgs(new NewConfigDescriptor(_controllerItemId, ChannelName, ControllerName, ConfigFilePath, crcValue)).Raise(this, ref ConfigChanged);
                    return;
                }

                // A marker with the same checksum bytes means this content was already processed.
                // Any other marker content, including one of a different length, falls through to
                // the event.
                if (File.ReadAllBytes(markedConfigFilePath).SequenceEqual(configChecksum))
                    return;

                new NewConfigEventArgs(new NewConfigDescriptor(_controllerItemId, ChannelName, ControllerName, ConfigFilePath, crcValue)).Raise(this, ref ConfigChanged);

            }
            catch (IOException ex)
            {
                // An IOException starts a fresh check on another task. The check repeats until it
                // succeeds, fails with another exception, or finds _running false.
                _logger.Error(ex);
                Task.Factory.StartNew(CheckConfigFile);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private static uint ToCrcValue(byte[] crc)
        {
            // Assembles the first four hash bytes little-endian: bytes 78 56 34 12 (hex) give
            // 0x12345678.
            return crc[0] + ((uint)crc[1] << 8) + ((uint)crc[2] << 16) + ((uint)crc[3] << 24);
        }
    }
}
