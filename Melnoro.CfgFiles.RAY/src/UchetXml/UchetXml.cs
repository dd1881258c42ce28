/*
 * Converts between the controller's accounting model and the "uchet.xml" file in a configuration
 * package, and lists the meters that file describes. On load, ToModel reads the time-sync window
 * and journal period, builds meter agents from "meter" elements, collects shared serial and TCP
 * channels from "channels", and then copies each channel's settings onto the agents that point to
 * it by IdChannel, applying any per-meter overrides. On save, FromModel writes the root settings
 * and one "meter" element per valid accounting meter, gathering the channels those meters use. It
 * then writes each shared channel once and turns differing settings into per-meter overrides.
 * ToModel and FromModel do nothing on QNX systems.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Xml;
using Melnoro.Common.Maths;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Electricity;
using Melnoro.Model.KP.Task.IU;
using CEE = Melnoro.IKPBasis.CEE;

namespace Melnoro.CfgFiles.RAY.UchetXml
{
    /// <summary>
    /// Its only field is the logger, so all state for a load or a save lives in locals and in the
    /// model and package passed to each public method.
    /// </summary>
    public class UchetXml
    {
        /// <summary>
        /// Upper bound in milliseconds (180 s) passed as max to GetValidIntValue, with min 0, for
        /// every serial and TCP timeout this class reads or writes.
        /// </summary>
        private const int MaxTimeoutMs = 180000;

        /// <summary>
        /// Used only in LoadMeters, to report a meter element whose Id matches none of the supplied
        /// devices.
        /// </summary>
        private readonly Logger _logger;
        
        public UchetXml()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Returns false only on QNX. A missing file returns the result of LoadDefaultSettings,
        /// which is true, and an unreadable document returns true without touching the model. The
        /// devices collection is the only source the meter elements are matched against by CEE id.
        /// </summary>
        public bool ToModel(Controller kp, ICollection<InfoDevice> devices, IPackage package)
        {
            // Для qnx не загружаем
            if (kp.System.IsQNXSystem())
            {
                return false;
            }

            // Without the file, LoadDefaultSettings strips the meters that exist only for
            // accounting, instead of loading anything.
            var bytesUchetXml = package.GetFile("uchet.xml");
            if (bytesUchetXml == null)
            {
                return LoadDefaultSettings(kp);
            }

            // XDocumentFromBytes may yield null, and the null-conditional makes a document without
            // a root count as loaded with no changes.
            var rootUchet = bytesUchetXml.XDocumentFromBytes()?.Root;
            if (rootUchet == null)
            {
                return true;
            }

            // timerange
            var xTimerange = rootUchet.Element("timerange");
            if (xTimerange != null)
            {
                var xFrom = xTimerange.Attribute("From");
                if (xFrom != null)
                {
                    // Times of day are kept as DateTime.MinValue plus the parsed span, so
                    // "08:30:00" becomes MinValue + 8 h 30 min. Saving writes TimeOfDay back as
                    // "08:30:00", which makes the two directions round-trip. Malformed text makes
                    // TimeSpan.Parse throw and ends the load.
                    kp.SOEV.TimeSyncZoneBegin = DateTime.MinValue + TimeSpan.Parse((string)xFrom);
                }

                var xTo = xTimerange.Attribute("To");
                if (xTo != null)
                {
                    kp.SOEV.TimeSyncZoneEnd = DateTime.MinValue + TimeSpan.Parse((string)xTo);
                }

                var xSyncMax = xTimerange.Attribute("alarm_correction_time_ms");
                if (xSyncMax != null)
                {
                    // The save side passes SyncMax through the same 1..60000 bounds, so a value
                    // read here is written back within the same range.
                    kp.SOEV.SyncMax = ((int) xSyncMax).GetValidIntValue(max: 60000, min: 1);
                }
            }

            // JournalConfiguration
            var xJournalConfiguration = rootUchet.Element("JournalConfiguration");
            if (xJournalConfiguration != null)
            {
                var attPeriod = xJournalConfiguration.Attribute("Period");
                if (attPeriod != null)
                {
                    // The bounds 1..1440 match those used in SetXMLRootDataFromModel when the
                    // period is written.
                    kp.Accounting.EventLogQueryPeriod = ((int)attPeriod).GetValidIntValue(max: 1440, min: 1);
                }
            }

            // Загрузка СЭЭ
            var xMeters = rootUchet.Element("meters");
            // Meters must come first. LoadMeters creates the agents and records, per agent, which
            // channel id and overrides it asked for, and the channel linking step below needs that
            // map.
            LoadMeters(kp, xMeters, devices, out var channelsMeter);
            // Загрузка каналов
            var loadedChannels = new List<Channel>();
            var xChannels = rootUchet.Element("channels");
            // Channels are parsed into plain Channel objects here and do not touch the model until
            // LoadDeviceChannels pairs them with agents.
            LoadChannels(xChannels, ref loadedChannels);
            // Привязка к подключенным устройствам каналов из учета
            LoadDeviceChannels(loadedChannels, channelsMeter);

            return true;
        }

        /// <summary>
        /// Returns false only on QNX and otherwise always adds "uchet.xml" to the package, even
        /// when accounting is off and the meters and channels elements stay empty.
        /// </summary>
        public bool FromModel(Controller kp, IPackage package, bool isNecessaryPrepareKP = false)
        {
            // Для qnx не сохраняем
            if (kp.System.IsQNXSystem())
            {
                return false;
            }

            NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл uchet.xml");
            
            if (isNecessaryPrepareKP)
            {
                // Optional preparation of the model before it is read for saving; callers that
                // have already prepared it pass false.
                kp.PrepareToSave();
            }

            // Every saved file starts with a "version" element set to 1 ahead of the other
            // children.
            var xUchetRoot = new XElement("root",
                new XElement("version", 1));
            var xMeters = new XElement("meters");
            var xChannels = new XElement("channels");

            // The timerange and JournalConfiguration elements go into the root first. Channels and
            // meters are appended after them, in that order.
            SetXMLRootDataFromModel(kp, xUchetRoot);
            // Meters must be generated before channels are written, because writing a channel can
            // edit meter elements that already exist (IdChannel and override children).
            // SetXMLDataFromModel keeps that order internally.
            SetXMLDataFromModel(kp, xMeters, xChannels);
            
            xUchetRoot.Add(xChannels);
            xUchetRoot.Add(xMeters);
            
            using (var ms = new MemoryStream())
            {
                var xdocSave = new XDocument(xUchetRoot);
                // The document is saved to memory first so the bytes can be normalized before they
                // enter the package.
                xdocSave.Save(ms);
                ms.Position = 0;

                // The raw bytes pass through XmlNormalizer.ToLinuxXmlData and then
                // ToNormalizedXmlData with UTF-8. They are stored under the same name that ToModel
                // and LoadInfoDevices read.
                var bytesUchetXml = XmlNormalizer.ToNormalizedXmlData(XmlNormalizer.ToLinuxXmlData(ms.ToArray()), Encoding.UTF8, 100);
                package.AddFile("uchet.xml", bytesUchetXml);    
            }

            return true;
        }

        /// <summary>
        /// This is an iterator, so nothing is read until the result is enumerated, and each
        /// enumeration reads and parses the package file again. A missing file, an empty document
        /// or no "meters" element yields an empty sequence.
        /// </summary>
        public IEnumerable<InfoCEE> LoadInfoDevices(IPackage package)
        {
            var bytesUchetXml = package.GetFile("uchet.xml");
            if (bytesUchetXml == null)
            {
                yield break;
            }

            var rootUchet = bytesUchetXml.XDocumentFromBytes()?.Root;
            if (rootUchet == null)
            {
                yield break;
            }

            // Загрузка СЭЭ
            var xMeters = rootUchet.Element("meters")?.Elements("meter");
            // The null-conditional gives null when the root has no "meters" element, which ends
            // the sequence.
            if (xMeters == null)
            {
                yield break;
            }

            foreach (var xMeter in xMeters)
            {
                var infoCee = new InfoCEE();

                var attId = xMeter.Attribute("Id");
                if (attId == null)
                {
                    // A meter without an Id is skipped, as LoadMeters also skips it, so both views
                    // of the file cover the same meters.
                    continue;
                }

                infoCee.ID_CEE = (int) attId;

                var attType = xMeter.Attribute("Type");
                // A missing Type becomes TypeCEE value 0.
                infoCee.TypeCEE = (TypeCEE)((int?)attType ?? 0);

                var attTemplate = xMeter.Attribute("Template");
                var tempplate = attTemplate?.Value ?? string.Empty;
                // The stored template name is converted from its file form with
                // UpdatedTemplateCsvFromConfig. The save side applies UpdatedTemplateCsvToConfig,
                // so the sub-type is derived from the model-side name.
                infoCee.TemplateCsv = AccountingExtensions.UpdatedTemplateCsvFromConfig(tempplate);
                infoCee.SubTypeCEE = ExtensionCee.SubTypeCeeByTemplateCsv(infoCee.TemplateCsv);

                var attIdIu = xMeter.Attribute("IdIu");
                // A missing IdIu gives 0. The save side writes 0 for meters without IU support, so
                // the two sides agree.
                infoCee.ID_IED = (int?)attIdIu ?? 0;

                var attName = xMeter.Attribute("Name");
                if (attName != null)
                {
                    infoCee.Name = (string)attName;
                }

                var attDeviceAddress = xMeter.Attribute("Address");
                if (attDeviceAddress != null)
                {
                    infoCee.DeviceAddress = (string)attDeviceAddress;
                }
                
                yield return infoCee;
            }
        }

        /// <summary>
        /// Parses a shared channel's "serial" element in the same way the ChannelSerial constructor
        /// does. A present attribute sets its field, and an absent one keeps the class default and
        /// clears its Use flag. LoadDeviceChannels copies base channel fields without checking
        /// those flags, so for a shared channel an absent attribute means the default value is
        /// applied.
        /// </summary>
        private ChannelSerial GetChannelSerial(XElement serial)
        {
            if (serial == null)
            {
                return null;
            }

            var serialChannel = new ChannelSerial();

            var attBaud = serial.Attribute("Baud");
            if (attBaud != null)
            {
                serialChannel.Baudrate = (int)attBaud;
            }
            else
            {
                serialChannel.UseBaudRate = false;
            }

            var attParity = serial.Attribute("Parity");
            if (attParity != null)
            {
                var parity = ChannelSerial.EParity.parNone;
                // The TryParseParity result is ignored, so an unrecognised letter such as "X"
                // leaves parNone.
                ChannelSerial.TryParseParity(attParity.Value, out parity);
                serialChannel.Parity = parity;
            }
            else 
            {
                serialChannel.UseParity = false;
            }

            var attBits = serial.Attribute("Bits");
            if (attBits != null)
            {
                serialChannel.Bits = (int) attBits;
            }
            else 
            {
                serialChannel.UseDataBits = false;
            }

            var attStopBits = serial.Attribute("StopBits");
            if (attStopBits != null)
            {
                serialChannel.StopBits = (int) attStopBits;
            }
            else
            {
                serialChannel.UseStopBits = false;
            }

            var attTimeoutTxRx = serial.Attribute("TimeoutTxRx");
            if (attTimeoutTxRx != null)
            {
                // Each of the three timeouts is bounded 0..MaxTimeoutMs via GetValidIntValue, as
                // on the save side.
                serialChannel.TimeoutTxRx = ((int) attTimeoutTxRx).GetValidIntValue(max:MaxTimeoutMs, min:0);
            }
            else 
            {
                serialChannel.UseDelayTxRx = false;
            }

            var attTimeoutBetweenBytes = serial.Attribute("TimeoutBetweenBytes");
            if (attTimeoutBetweenBytes != null)
            {
                serialChannel.TimeoutBetweenBytes = ((int) attTimeoutBetweenBytes).GetValidIntValue(max:MaxTimeoutMs, min:0);
            }
            else
            {
                serialChannel.UseTimeoutBetweenBytes = false;
            }

            var attTimeoutAnswer = serial.Attribute("TimeoutAnswer");
            if (attTimeoutAnswer != null)
            {
                serialChannel.TimeoutAnswer = ((int) attTimeoutAnswer).GetValidIntValue(max:MaxTimeoutMs, min:0);
            }
            else
            {
                serialChannel.UseTimeOut = false;
            }
            
            return serialChannel;
        }

        /// <summary>
        /// Reads only the two timeouts, and absent ones keep the defaults 15 and 500. Host and Port
        /// are filled in by LoadChannels from the channel's Device attribute.
        /// </summary>
        private ChannelTcp GetChannelTcp(XElement tcp)
        {
            if (tcp == null)
            {
                return null;
            }

            var tcpChannel = new ChannelTcp();

            var attTimeoutTxRx = tcp.Attribute("TimeoutTxRx");
            if (attTimeoutTxRx != null)
            {
                tcpChannel.TimeoutTxRx = ((int) attTimeoutTxRx).GetValidIntValue(max:MaxTimeoutMs, min:0);
            }

            var attTimeoutAnswer = tcp.Attribute("TimeoutAnswer");
            if (attTimeoutAnswer != null)
            {
                tcpChannel.TimeoutAnswer = ((int) attTimeoutAnswer).GetValidIntValue(max:MaxTimeoutMs, min:0);
            }

            return tcpChannel;
        }
        /// <summary>
        /// Per-meter link data gathered in LoadMeters and consumed in LoadDeviceChannels: which
        /// shared channel the meter uses, what it overrides and how many repeats it wants.
        /// </summary>
        private class ChannelDevice
        {
            /// <summary>
            /// Id of the shared channel this meter refers to. It stays 0 when the meter has no
            /// IdChannel attribute and is then compared with the parsed channel ids like any other
            /// value.
            /// </summary>
            internal int IdChannel;

            /// <summary>
            /// Per-meter channel settings from the meter's own "channel" child. Only the fields
            /// whose Use flag is still true overwrite the shared channel's values.
            /// </summary>
            internal ChannelSerial OverridedChannel;

            /// <summary>
            /// Copied to the agent channel's CommandRepeat, so a meter without count_of_repeats
            /// gets 3.
            /// </summary>
            internal int Count_of_repeats = 3;
        }

        /// <summary>
        /// Base for parsed shared channels. Id is what a meter's IdChannel is matched against in
        /// LoadDeviceChannels.
        /// </summary>
        private class Channel
        {
            public int Id;
            public string Name;
        }

        private class ChannelTcp : Channel
        {
            public string Host;
            public int Port;

            /// <summary>
            /// Defaults used when the tcp element lacks TimeoutTxRx or TimeoutAnswer.
            /// </summary>
            public int TimeoutTxRx = 15;
            public int TimeoutAnswer = 500;  
        }

        /// <summary>
        /// Serial settings, either for a shared channel or for a per-meter override. The field
        /// initialisers are the values used when an attribute is absent.
        /// </summary>
        private class ChannelSerial : Channel
        {
            /// <summary>
            /// Members carry the character codes of the letters used in the file ('N', 'E', 'O').
            /// </summary>
            public enum EParity
            {
                parNone = 'N',
                parEven = 'E',
                parOdd = 'O'
            }

            public string Device;
            public int Baudrate = 9600;
            public EParity Parity = EParity.parNone;
            public int Bits = 8;
            public int StopBits = 1;
            public int TimeoutTxRx = 15;
            public int TimeoutBetweenBytes = 15;
            public int TimeoutAnswer = 500;

            /// <summary>
            /// All flags start true. Parsing clears a flag for each missing attribute, so an
            /// override built from an element that holds only Baud has just UseBaudRate set.
            /// </summary>
            public bool UseBaudRate = true;
            public bool UseParity = true;
            public bool UseDataBits = true;
            public bool UseStopBits = true;
            public bool UseDelayTxRx = true;
            public bool UseTimeoutBetweenBytes = true;
            public bool UseTimeOut = true;

            /// <summary>
            /// The parNone case and the default case share one return, so any value outside the
            /// three known members is written as "N".
            /// </summary>
            public static string ParityToString(EParity eParity)
            {
                switch (eParity)
                {
                    case EParity.parEven:
                        return "E";
                    case EParity.parNone:
                        default:
                            return "N";
                    case EParity.parOdd:
                        return "O";                                     
                }
            }

            /// <summary>
            /// Matches case-insensitively after ToUpper, so "e" gives parEven and true. Null, blank
            /// or any other text gives parNone and false.
            /// </summary>
            public static bool TryParseParity(string parityStr, out EParity eParity)
            {
                bool bOk = false;
                eParity = EParity.parNone;

                if (string.IsNullOrWhiteSpace(parityStr))
                {
                    return bOk;
                }

                switch (parityStr.ToUpper())
                {
                    case "N":
                        eParity = EParity.parNone;
                        bOk = true;
                        break;
                    case "E":
                        eParity = EParity.parEven;
                        bOk = true;
                        break;
                    case "O":
                        eParity = EParity.parOdd;
                        bOk = true;
                        break;
                    default:
                        eParity = EParity.parNone;
                        bOk = false;
                        break;
                }
                return bOk;
            }
            
            /// <summary>
            /// With no element, every field keeps its default and every Use flag stays true.
            /// Otherwise each attribute present sets its field, and each absent one clears the
            /// matching flag.
            /// </summary>
            public ChannelSerial(XElement serialElement = null)
            {
                if (serialElement == null)
                {
                    return;
                }

                var attBaud = serialElement.Attribute("Baud");
                if (attBaud != null)
                {
                    Baudrate = (int)attBaud;
                }
                else
                {
                    UseBaudRate = false;
                }

                var attParity = serialElement.Attribute("Parity");
                if (attParity != null)
                {
                    EParity eOut = EParity.parNone;
                    TryParseParity(attParity.Value, out eOut);
                    Parity = eOut;
                }
                else
                {
                    UseParity = false;
                }

                var attBits = serialElement.Attribute("Bits");
                if (attBits != null)
                {
                    Bits = (int)attBits;
                }
                else
                {
                    UseDataBits = false;
                }

                var attStopBits = serialElement.Attribute("StopBits");
                if (attStopBits != null)
                { 
                    StopBits = (int)attStopBits;
                }
                else
                {
                    UseStopBits = false;
                }

                var attTimeoutTxRx = serialElement.Attribute("TimeoutTxRx");
                if (attTimeoutTxRx != null)
                {
                    TimeoutTxRx = ((int)attTimeoutTxRx).GetValidIntValue(max: MaxTimeoutMs, min: 0);
                }
                else 
                {
                    UseDelayTxRx = false;
                }

                var attTimeoutBetweenBytes = serialElement.Attribute("TimeoutBetweenBytes");
                if (attTimeoutBetweenBytes != null)
                {
                    TimeoutBetweenBytes = ((int)attTimeoutBetweenBytes).GetValidIntValue(max: MaxTimeoutMs, min: 0);
                }
                else
                {
                    UseTimeoutBetweenBytes = false;
                }

                var attTimeoutAnswer = serialElement.Attribute("TimeoutAnswer");
                if (attTimeoutAnswer != null)
                {
                    TimeoutAnswer = ((int)attTimeoutAnswer).GetValidIntValue(max: MaxTimeoutMs, min: 0);
                }
                else
                {
                    UseTimeOut = false;
                }
            }       
        }

        #region LoadXMLToModel
        /// <summary>
        /// Builds one agent per "meter" element whose Id matches a supplied device, and applies the
        /// element's attributes to the meter and its CEE. It also returns, per agent, the channel
        /// request that LoadDeviceChannels resolves. Unknown ids are logged and skipped, and the
        /// remaining meters still load.
        /// </summary>
        private void LoadMeters(Controller kp, XElement xMeters, ICollection<InfoDevice> devices, out Dictionary<AgentMeter, ChannelDevice> channelsMeter)
        {
            // Assigned before any early return, so callers always receive a dictionary, empty if
            // there are no meters.
            channelsMeter = new Dictionary<AgentMeter, ChannelDevice>();

            if (xMeters == null || xMeters.IsEmpty)
            {
                return;
            }

            var xDevices = xMeters.Elements("meter");
            foreach (var xDevice in xDevices)
            {
                var attIdCee = xDevice.Attribute("Id");
                if (attIdCee == null)
                {
                    continue;
                }

                var idCee = (int) attIdCee;
                // Devices are matched on their Cee's ID_CEE. A null collection or a device without
                // a Cee simply produces no match.
                var infoDevice = devices?.FirstOrDefault(dev => dev.Cee?.ID_CEE == idCee);  
                if (infoDevice == null)
                {
                    _logger.Error("Неизвестный СЭЭ с ID={0}", idCee);
                    continue;
                }

                // The call with true creates the device in the controller from its template. A
                // result that is not an AgentMeter is skipped, and nothing is registered for it.
                var agent = TemplatesDevice.CreateTemplateDevice(kp, infoDevice, true) as AgentMeter;
                if (agent == null)
                {
                    continue;
                }

                infoDevice.RegistrateAgent(agent);
                var meterAgent = agent.Device as Meter;
                var cee = meterAgent.CEE;
                if (cee == null)
                {
                    continue;
                }

                // The id from the file is written onto the new CEE so that later saves emit the
                // same Id.
                cee.ID_CEE = idCee;

                ChannelDevice channelDevice;
                // Gets the existing link entry for this agent or creates one, so later attributes
                // can fill in IdChannel, overrides and repeats.
                if (!channelsMeter.TryGetValue(agent, out channelDevice))
                    channelsMeter[agent] = channelDevice = new ChannelDevice();

                // Name and address come from the supplied device info, not from this element's
                // Name and Address attributes.
                meterAgent.Name = infoDevice.Cee.Name;
                meterAgent.DeviceAddress = infoDevice.Cee.DeviceAddress;
                
                //заглушка поскольку не пришло
                if (infoDevice.Ied == null)
                {
                    meterAgent.TypeStation = TypeStation.ASCUE;
                }
                

                var attDelivery1 = xDevice.Attribute("Delivery1");
                // Each DeliveryN attribute, which may be null, is passed along with the profile's
                // current value. Save writes the same five names with GetDeliveryString, in the
                // order power 1, power 2, month, day, year.
                cee.DeliveryPowerProfile1 = attDelivery1.GetDeliveryAttribute(cee.DeliveryPowerProfile1);

                var attDelivery2 = xDevice.Attribute("Delivery2");
                cee.DeliveryPowerProfile2 = attDelivery2.GetDeliveryAttribute(cee.DeliveryPowerProfile2);

                var attDelivery3 = xDevice.Attribute("Delivery3");
                cee.DeliveryMonthProfile = attDelivery3.GetDeliveryAttribute(cee.DeliveryMonthProfile);

                var attDelivery4 = xDevice.Attribute("Delivery4");
                cee.DeliveryDayProfile = attDelivery4.GetDeliveryAttribute(cee.DeliveryDayProfile);

                var attDelivery5 = xDevice.Attribute("Delivery5");
                cee.DeliveryYearProfile = attDelivery5.GetDeliveryAttribute(cee.DeliveryYearProfile);

                var attActivity = xDevice.Attribute("Activity");
                byte activity;
                // A missing or non-byte Activity value (for example "300" or "x") leaves
                // UseTelemechanics and UseAccounting as the template set them. A valid byte is
                // split into the two flags, and each is honoured only when the meter supports
                // accounting.
                if (attActivity != null && byte.TryParse(attActivity.Value, out activity))
                {
                    bool isTelemechanicsEnabled;
                    bool isAccountingEnabled;
                    activity.DataToActivity(out isTelemechanicsEnabled, out isAccountingEnabled);

                    //устройствам не обеспечивается работа с учетом данных их использующих, то они будут отключены
                    meterAgent.UseTelemechanics = meterAgent.SupportAccounting && isTelemechanicsEnabled;
                    meterAgent.UseAccounting = meterAgent.SupportAccounting && isAccountingEnabled;
                }

                var attIdChannel = xDevice.Attribute("IdChannel");
                if (attIdChannel != null)
                {
                    // Only the id is stored here; the channel itself is resolved after all
                    // channels are parsed.
                    channelDevice.IdChannel = (int) attIdChannel;
                }

                var xChannel = xDevice.Element("channel");
                if (xChannel != null)
                {
                    var xSerial = xChannel.Element("serial");
                    if (xSerial != null)
                    {
                        // A "serial" child takes precedence. Its attributes become overrides, and
                        // any attribute left out keeps the shared channel's value.
                        channelDevice.OverridedChannel = new ChannelSerial(xSerial);
                    }
                    else
                    {
                        var xTcpOverride = xChannel.Element("tcp");
                        if (xTcpOverride != null)
                        {
                            // A "tcp" child is parsed by the same ChannelSerial constructor. For
                            // LAN agents LoadDeviceChannels reads only its TimeoutAnswer and
                            // TimeoutTxRx flags and values.
                            channelDevice.OverridedChannel = new ChannelSerial(xTcpOverride);
                        }
                    }
                }

                var attProtocolType = xDevice.Attribute("ProtocolType");
                if (attProtocolType != null)
                {
                    // Правила обратной совместимости импорта протоколов
                    var typeProtocolMeter = Convert.ToString(attProtocolType.Value).GetValidProtocolForCEE();
                    // The text goes through GetValidProtocolForCEE before it is stored as the
                    // integer protocol parameter.
                    meterAgent.Properties.TypeProtocolParameter.Set((int)typeProtocolMeter);
                }

                var attSpecificParams = xDevice.Attribute("SpecificParams");
                if (attSpecificParams != null)
                {
                    // Правила обратной совместимости импорта занесенных через AtbTableSpecific параметров
                    meterAgent.Properties.OptionsParameter.Set(attSpecificParams.Value);

                    // SpecificParams is also kept whole in OptionsParameter. The keys read from it
                    // are LAddrSize, AddrLogic (only for the three listed templates) and
                    // SingleBaudrate.
                    var specOpts = new DevOptions(attSpecificParams.Value);

                    var iObjAddrSize = specOpts.GetInteger("LAddrSize");
                    meterAgent.IoaSize = (int)iObjAddrSize.GetLAddrSize();

                    if (meterAgent.IsTemplateIu("СПОДЭС") ||
                        meterAgent.IsTemplateIu("ОТАН_DLMS") ||
                        meterAgent.IsTemplateIu("ДАЛА_DLMS"))
                    {
                        var iLogicalAddress = specOpts.GetInteger("AddrLogic");
                        // For those templates, a missing AddrLogic key sets the logical address to
                        // 1.
                        meterAgent.LogicalDeviceAddress = iLogicalAddress ?? 1;
                    }

                    var strIsSingleBaudrate = specOpts.GetString("SingleBaudrate");
                    if (!string.IsNullOrWhiteSpace(strIsSingleBaudrate))
                    {
                        var rsIu = meterAgent?.Agent?.Channel as ChannelIU_RS;
                        if (rsIu?.Properties.SwitchSpeed != null)
                        {
                            // The flag is inverted: a true SingleBaudrate turns SwitchSpeed off.
                            // The save side writes SwitchSpeed.ToInt(inverse: true), so the value
                            // round-trips. Nothing changes when the RS channel has no SwitchSpeed
                            // property.
                            rsIu.SwitchSpeed = !strIsSingleBaudrate.IsTrue();
                        }
                    }
                }

                var attCenters = xDevice.Attribute("Centers");
                if (attCenters != null)
                { 
                    // Bit n of the byte from StrToHex1 enables ToChannel(n+1). For example, a byte
                    // of 5 (bits 0 and 2) sets ToChannel1 and ToChannel3 and clears the other six.
                    byte centers = ((string)attCenters).StrToHex1();
                    cee.ToChannel1 = (centers & 1) != 0;
                    cee.ToChannel2 = (centers & 2) != 0;
                    cee.ToChannel3 = (centers & 4) != 0;
                    cee.ToChannel4 = (centers & 8) != 0;
                    cee.ToChannel5 = (centers & 16) != 0;
                    cee.ToChannel6 = (centers & 32) != 0;
                    cee.ToChannel7 = (centers & 64) != 0;
                    cee.ToChannel8 = (centers & 128) != 0;
                }

                var attTarifs = xDevice.Attribute("Tarifs");
                if (attTarifs != null)
                {
                    // Tariffs start at bit 1, and bit 0 is not read. A byte of 6 (bits 1 and 2)
                    // enables Tarif1 and Tarif2 only.
                    byte tarifs = ((string)attTarifs).StrToHex1();
                    cee.Tarif1 = (tarifs & 2) != 0;
                    cee.Tarif2 = (tarifs & 4) != 0;
                    cee.Tarif3 = (tarifs & 8) != 0;
                    cee.Tarif4 = (tarifs & 16) != 0;
                }

                var attCorrectTime = xDevice.Attribute("SyncTime");
                if (attCorrectTime != null)
                {
                    // The value is bounded to 0..1 before the cast to IU_SOEV, which matches the
                    // bounds used when SyncTime is written.
                    meterAgent.CorrectTime = (IU_SOEV)((int)attCorrectTime).GetValidIntValue(max: 1, min: 0);
                }
                
                var attLevelAuth = xDevice.Attribute("LevelAuth");
                if (attLevelAuth != null)
                {
                    var cee_access = ((int)attLevelAuth).GetValidLevel();
                    // The level goes through GetValidLevel before being stored as an int in
                    // ModePasswordParameter.
                    meterAgent.Properties.ModePasswordParameter.Set((int)cee_access);
                }
                
                var isHexPass = false;
                var attFPass = xDevice.Attribute("FPass");
                if (attFPass != null)
                {
                    // Only the exact text "HEX" selects hex decoding, and any other FPass value is
                    // treated as plain text.
                    isHexPass = (string)attFPass == "HEX";
                }

                var attPass = xDevice.Attribute("Pass");
                if (attPass != null)
                {
                    if (!isHexPass)
                    {
                        // A plain-text Pass that is empty clears the password. A hex Pass that is
                        // empty leaves the password as the template set it.
                        meterAgent.Password = !attPass.Value.IsNullOrEmpty() ? (string)attPass : string.Empty;
                    }
                    else
                    {
                        if (!attPass.Value.IsNullOrEmpty())
                        {
                            meterAgent.Password = ((string)attPass).HexToString();
                        }
                    }
                }

                var attCanals = xDevice.Attribute("Channels");
                if (attCanals != null)
                {
                    // Значение маски каналов в ПО ЦЭ [1..0xF]
                    // 1 - канал 1
                    // 2 - канал 2
                    // 4 - канал 3
                    // 8 - канал 4
                    int canals = (int)attCanals;
                    // For example, Channels=5 (bits 0 and 2) enables Energy1 and Energy3 and
                    // disables Energy2 and Energy4.
                    cee.Energy1 = (canals & 1) != 0;
                    cee.Energy2 = (canals & 2) != 0;
                    cee.Energy3 = (canals & 4) != 0;
                    cee.Energy4 = (canals & 8) != 0;
                }

                var attUPDUKI = xDevice.Attribute("UseKoefMeter");
                if (attUPDUKI != null && attUPDUKI.Value.IsTrue())
                {
                    // In СУ mode the four coefficient parameters are not touched, and any KI/KU
                    // attributes are ignored.
                    cee.ModeKoeff = CEE_Coef.СУ;
                }
                else
                {
                    var ki_numerator = 1;
                    var ki_denominator = 1;
                    var ku_numerator = 1;
                    var ku_denominator = 1;

                    var attKI_Numerator = xDevice.Attribute("KI_NUMERATOR");
                    if (attKI_Numerator != null)
                    {
                        ki_numerator = (int)attKI_Numerator;
                    }

                    var attKI_Denominator = xDevice.Attribute("KI_DENOMINATOR");
                    if (attKI_Denominator != null)
                    {
                        ki_denominator = (int)attKI_Denominator;
                    }

                    var attKU_Numerator = xDevice.Attribute("KU_NUMERATOR");
                    if (attKU_Numerator != null)
                    {
                        ku_numerator = (int)attKU_Numerator;
                    }

                    var attKU_Denominator = xDevice.Attribute("KU_DENOMINATOR");
                    if (attKU_Denominator != null)
                    {
                        ku_denominator = (int)attKU_Denominator;
                    }

                    // When every part is at most 1, mode СС is chosen and all four parts are reset
                    // to 1, so KI 0/1 is stored as 1/1. Any part above 1, for example KI 100/5,
                    // selects Расчет and stores the values as read. Missing attributes count as 1.
                    if (ki_numerator <= 1 && ki_denominator <= 1 && ku_numerator <= 1 && ku_denominator <= 1)
                    {
                        cee.ModeKoeff = CEE_Coef.СС;
                        ki_numerator = ki_denominator = 1;
                        ku_numerator = ku_denominator = 1;
                    }
                    else
                    {
                        cee.ModeKoeff = CEE_Coef.Расчет;
                    }

                   meterAgent.Properties.KI_NumeratorParameter.Set(ki_numerator);
                   meterAgent.Properties.KI_DenominatorParameter.Set(ki_denominator);
                   meterAgent.Properties.KU_NumeratorParameter.Set(ku_numerator);
                   meterAgent.Properties.KU_DenominatorParameter.Set(ku_denominator);
                }

                // Длительность сеанса связи
                var attDurationOfMeterSessionSec = xDevice.Attribute("duration_of_meter_session_sec");
                if (attDurationOfMeterSessionSec != null)
                {
                    // Stored unbounded here. Saving reads it back with a default of 30 when the
                    // parameter is unset.
                    meterAgent.Properties.SessionDurationParameter.Set((int) attDurationOfMeterSessionSec);
                }

                // Количество повторов при неудачном считывании
                var attCountOfRepeats = xDevice.Attribute("count_of_repeats");
                if (attCountOfRepeats != null)
                {
                    // Kept on the link entry and applied as CommandRepeat once the channel is
                    // resolved.
                    channelDevice.Count_of_repeats = (int)attCountOfRepeats;
                }
                
                var measures = xDevice.Elements("measure");
                var offMeasures = xDevice.Elements("offmeasure");
                var station = xDevice.Attribute("Station")?.Value; 
                // Station changes TypeStation only when it is non-blank and the meter has a
                // TypeStation property. "AIIS", or a device without an Ied, gives ASCUE, and any
                // other value gives ASDU.
                if (!string.IsNullOrWhiteSpace(station) && meterAgent.Properties.TypeStation != null)
                {
                    meterAgent.TypeStation = station == "AIIS" || infoDevice.Ied == null ? 
                        TypeStation.ASCUE : TypeStation.ASDU;
                }
                // Both node kinds go through one reader, which decides active or inactive per
                // node.
                ReadMeasureNodes(meterAgent, measures);
                ReadMeasureNodes(meterAgent, offMeasures);
            }
        }

        /// <summary>
        /// Fills loadedChannels with one Serial or Tcp object per valid "channel" element. A null
        /// list is replaced, and elements missing an acceptable Id or a Device are skipped. A
        /// channel with neither a serial nor a tcp child is dropped.
        /// </summary>
        private void LoadChannels(XElement channelElement, ref List<Channel> loadedChannels)
        {
            if (loadedChannels == null)
            {
                loadedChannels = new List<Channel>();
            }

            if (channelElement == null || channelElement.IsEmpty)
            {
                return;
            }

            var xChannels = channelElement.Elements("channel");
            foreach (var xChannel in xChannels)
            {
                var attId = xChannel.Attribute("Id");
                // The Id must pass InRange(1000, 1). The same check is applied to ComId before a
                // channel is written on save.
                if (attId == null || !((int)attId).InRange(1000, 1))
                {
                    continue;
                }

                var attDev = xChannel.Attribute("Device");
                if (attDev == null)
                {
                    continue;
                }

                var attName = xChannel.Attribute("Name");
                var xComPort = xChannel.Element("serial");
                if (xComPort != null)
                {
                    // xComPort is non-null here, so GetChannelSerial always returns an object.
                    // Device keeps the interface text, for example "RS-485-2", which is decoded
                    // later in LoadDeviceChannels.
                    var comPort = GetChannelSerial(xComPort);
                    comPort.Id = (int)attId;
                    comPort.Device = (string) attDev;

                    if (attName != null)
                    {
                        comPort.Name = (string) attName;
                    }

                    loadedChannels.Add(comPort);
                }
                else
                {
                    var xTcp = xChannel.Element("tcp");
                    var tcp = GetChannelTcp(xTcp);
                    if (tcp == null)
                    {
                        continue;
                    }

                    tcp.Id = (int)attId;

                    // Device is "host:port". For "name:4001", Host is "name" and Port is 4001.
                    // Without a colon or with a non-numeric port, Port stays 0.
                    var strs = ((string)attDev).Split(':');
                    tcp.Host = strs[0].Trim();

                    int iport;
                    if (strs.Length > 1 && int.TryParse(strs[1].Trim(), out iport))
                    {
                        tcp.Port = iport;
                    }

                    if (attName != null)
                    {
                        tcp.Name = (string) attName;
                    }

                    loadedChannels.Add(tcp);
                }
            }
        }

        /// <summary>
        /// For each meter with a link entry, finds the first parsed channel with the requested Id
        /// and copies its settings onto the agent's channel. Serial settings then get the meter's
        /// flagged overrides on top. A meter whose IdChannel matches nothing keeps its template
        /// channel settings.
        /// </summary>
        private void LoadDeviceChannels(IEnumerable<Channel> loadedChannels, IDictionary<AgentMeter, ChannelDevice> channelsDevice)
        {
            if (channelsDevice.IsNullOrEmpty() || loadedChannels.IsNullOrEmpty())
            {
                return;
            }

            foreach (var channel in channelsDevice)
            {
                // If ids are duplicated, FirstOrDefault means the first channel parsed with that
                // id wins.
                var ChannelUchetXml = loadedChannels.FirstOrDefault(c => c.Id == channel.Value.IdChannel);
                if (ChannelUchetXml == null)
                {
                    continue;
                }

                var agent = channel.Key;
                var deviceDB = channel.Value;

                var serialPort = ChannelUchetXml as ChannelSerial;
                if (serialPort != null)
                {
                    if (serialPort.Device.StartsWith("RS-485-"))
                    {
                        // Both RS-485-N and RS-232-N map to RS485 + N; "RS-485-" and "RS-232-" are
                        // both 7 characters, so Substring(7) yields N. A non-numeric suffix makes
                        // int.Parse throw.
                        agent.SelectInterface = KP_Interface.RS485 + int.Parse(serialPort.Device.Substring(7));
                    }
                    else if (serialPort.Device.StartsWith("RS-232-"))
                    {
                        agent.SelectInterface = KP_Interface.RS485 + int.Parse(serialPort.Device.Substring(7));
                    }

                    // All base values are copied whether or not their attribute was present, so a
                    // channel without Baud sets 9600.
                    var rsChannel = agent.Channel as ChannelIU_RS;
                    if (rsChannel != null)
                    {
                        rsChannel.Baudrate = serialPort.Baudrate;
                        rsChannel.Parity = ChannelSerial.ParityToString(serialPort.Parity);
                        rsChannel.DataBits = serialPort.Bits;
                        rsChannel.StopBits = serialPort.StopBits;
                        rsChannel.TimeOut = serialPort.TimeoutAnswer;
                        rsChannel.DelayTxRx = serialPort.TimeoutTxRx;
                        rsChannel.TimeoutBetweenBytes = serialPort.TimeoutBetweenBytes;

                        // Repeats come from the meter's count_of_repeats, or 3, not from the
                        // channel.
                        rsChannel.CommandRepeat = deviceDB.Count_of_repeats;

                        // Overrides apply field by field. With a shared 9600 baud and a meter
                        // override of Baud=19200 and nothing else, the result is 19200 baud with
                        // the shared parity, bits and timeouts.
                        if (deviceDB.OverridedChannel != null)
                        {
                            var overridedPort = deviceDB.OverridedChannel;

                            if (overridedPort.UseBaudRate)
                            {
                                rsChannel.Baudrate = overridedPort.Baudrate;
                            }

                            if (overridedPort.UseParity)
                            {
                                rsChannel.Parity = ChannelSerial.ParityToString(overridedPort.Parity);
                            }

                            if (overridedPort.UseDataBits)
                            {
                                rsChannel.DataBits = overridedPort.Bits;
                            }

                            if (overridedPort.UseStopBits)
                            {
                                rsChannel.StopBits = overridedPort.StopBits;
                            }

                            if (overridedPort.UseTimeOut)
                            {
                                rsChannel.TimeOut = overridedPort.TimeoutAnswer;
                            }

                            if (overridedPort.UseDelayTxRx)
                            {
                                rsChannel.DelayTxRx = overridedPort.TimeoutTxRx;
                            }

                            if (overridedPort.UseTimeoutBetweenBytes)
                            {
                                rsChannel.TimeoutBetweenBytes = overridedPort.TimeoutBetweenBytes;
                            }
                        }
                    }
                }
                else
                {
                    var tcpChannel = ChannelUchetXml as ChannelTcp;
                    if (tcpChannel != null)
                    {
                        // The interface is switched to LAN before the channel is read, since the
                        // cast below depends on the agent's current channel.
                        agent.SelectInterface = KP_Interface.LAN;

                        var lanChannel = agent.Channel as ChannelIU_LAN;
                        if (lanChannel != null)
                        {
                            lanChannel.IpAddress = tcpChannel.Host;
                            lanChannel.Port = tcpChannel.Port;
                            lanChannel.TimeOut = tcpChannel.TimeoutAnswer;
                            lanChannel.DelayTxRx = tcpChannel.TimeoutTxRx;
                            lanChannel.CommandRepeat = channel.Value.Count_of_repeats;

                            // For LAN only the answer and Tx/Rx timeouts can be overridden; the
                            // other override fields are not read.
                            if (deviceDB.OverridedChannel != null)
                            {
                                var overridedPort = deviceDB.OverridedChannel;
                                if (overridedPort.UseTimeOut)
                                {
                                    lanChannel.TimeOut = overridedPort.TimeoutAnswer;
                                }

                                if (overridedPort.UseDelayTxRx)
                                {
                                    lanChannel.DelayTxRx = overridedPort.TimeoutTxRx;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used when the package has no uchet.xml. It removes agents of meters that support
        /// accounting but not IU, keeps meters that also support IU, and returns true.
        /// </summary>
        private bool LoadDefaultSettings(Controller kp)
        {
            //Оставшиеся устройства-счетчики в конфигураторе, которые не встретились при чтении из файла, вычищаем
            foreach (var device in kp.Devices())
            {
                var meter = device as Meter;
                if (meter != null && meter.SupportAccounting && !meter.SupportIU)
                {
                    meter.Agent.Remove();
                }
            }

            return true;
        }
        #endregion

        #region XML from Model
        /// <summary>
        /// Writes the two root-level settings elements with the same bounds ToModel applies when
        /// reading them.
        /// </summary>
        private void SetXMLRootDataFromModel(Controller kp, XElement xRoot)
        {
            if (xRoot == null)
            {
                return;
            }

            // From and To are written as TimeOfDay text, for example "08:30:00", which
            // TimeSpan.Parse in ToModel reads back.
            xRoot.Add(new XElement("timerange",
                    new XAttribute("alarm_correction_time_ms",
                        kp.SOEV.SyncMax.GetValidIntValue(max: 60000, min: 1)),
                    new XAttribute("From",
                        kp.SOEV.TimeSyncZoneBegin.TimeOfDay.ToString()),
                    new XAttribute("To",
                        kp.SOEV.TimeSyncZoneEnd.TimeOfDay.ToString())));

            xRoot.Add(new XElement("JournalConfiguration",
                new XAttribute("Period",
                    kp.Accounting.EventLogQueryPeriod.GetValidIntValue(max: 1440, min: 1))));
        }

        /// <summary>
        /// Fills the meters element, then the channels element, from the model. With accounting
        /// mode NONE both stay empty, but FromModel still adds them to the root.
        /// </summary>
        private void SetXMLDataFromModel(Controller kp, XElement xMeters, XElement xChannels)
        {
            if (kp.Accounting.AccountingMode == CEE_Mode.NONE)
            {
                return;
            }

            var calculatedCoefficients = new Dictionary<InputOutput, double?>();

            int maskCentersCommon = 0;
            // Builds one mask across all centers. UpdateMaskByValue is given each center's
            // NumberSection and whether any of its four queue flags is set.
            foreach (var center in kp.Channels.Centers.ToArray())
            {
                bool hasMaskCenter = center.Queue.CommProfile || center.Queue.TechProfile || center.Queue.DayData || center.Queue.MonthData;
                BitOperations.UpdateMaskByValue(ref maskCentersCommon, center.NumberSection, hasMaskCenter);
            }

            var usedChannels = new HashSet<ChannelIU>();
            // Each meter agent is paired with its reserve agent, where the value can be null. The
            // pairs are ordered by ID_CEE, so meter elements appear in ascending Id order.
            var meterAgentPair = ExtensionsModel.PairAgentReserveChannel(kp.Accounting.AllMeters())
                .OrderBy(x => x.Key.ID_CEE)
                .ToDictionary(x => x.Key, x => x.Value);

            foreach (var agentPair in meterAgentPair)
            {
                SetXMLDataMeter(agentPair, xMeters, usedChannels, calculatedCoefficients, maskCentersCommon);
            }

            // Runs after every meter element exists, because channel overrides are written into
            // those elements.
            SetXMLDataChannels(usedChannels, xChannels, xMeters);
        }

        /// <summary>
        /// Returns true only when the CEE id passes InRange(80000, 1), the IU id passes
        /// InRange(1000, 1) or the meter has no IU support, and the converted template name is at
        /// most 50 characters. The out values are filled even when the result is false, and a null
        /// meter gives 0, 0 and empty strings.
        /// </summary>
        private bool IsValidMeterParameters(Meter meter, out int idCEE, out int idIU, out string name, out string templateName)
        {
            bool isValidCee = meter?.CEE != null;
            idCEE = isValidCee ? meter.CEE.ID_CEE : 0;
            bool isValidIu = meter != null && meter.SupportIU;
            idIU = isValidIu ? meter.IED.ID_IED : 0;
            // The name passes through GetValidString(50), as channel names and devices do on save.
            name = meter == null ? string.Empty : meter.Name.GetValidString(50);

            var strTemplateCsv = meter == null ? string.Empty : meter.TemplateCsv.Trim();
            //для учета остаются шаблоны конфигурации
            templateName = AccountingExtensions.UpdatedTemplateCsvToConfig(strTemplateCsv).Trim();

            // A missing CEE gives idCEE 0, which must fail this range check for the meter to be
            // rejected.
            if (idCEE.InRange(80000, 1))
            {
                if (!isValidIu || (isValidIu && idIU.InRange(1000, 1)))
                {
                    return templateName.Length <= 50;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes one "meter" element unless the agent, the meter parameters or the channel id fail
        /// validation. Only meters that pass add their main and reserve channels to usedChannels,
        /// so unused channels are never written.
        /// </summary>
        private void SetXMLDataMeter(KeyValuePair<AgentMeter, AgentMeter> agentPair, XElement xDestMeters, HashSet<ChannelIU> usedChannels, Dictionary<InputOutput, double?> calculatedCoefficients, int maskCentersCommon)
        {
            Meter meterAgent;
            ChannelIU channel;
            if (!agentPair.Key.IsValidAgentForAccountingTask(out meterAgent, out channel))
            {
                return;
            }

            int idCEE;
            int idIU;
            string name;
            string templateName;
            if (!IsValidMeterParameters(meterAgent, out idCEE, out idIU, out name, out templateName))
            {
                return;
            }

            int idChannel;
            if (!AccountingExtensions.IsValidChannelParameters(channel, out idChannel))
            {
                return;
            }

            Electricity cee = meterAgent.CEE;
            if (cee == null)
                return;

            // Channels are collected as objects, and SetXMLDataChannels later merges those that
            // share a device into one element.
            usedChannels.Add(channel);
            var agentReserveTelemechanics = agentPair.Value;
            if (agentReserveTelemechanics != null)
            {
                var channelReserve = agentReserveTelemechanics.Channel as ChannelIU;
                if (channelReserve != null)
                {
                    usedChannels.Add(channelReserve);
                }
            }

            // A meter is sent only to centers that are both enabled for it and active in the
            // common mask. For example, a common mask 0b011 with a MaskChannel of 0b110 gives
            // Centers 0x2.
            var maskCenters = maskCentersCommon & cee.MaskChannel;

            var maskTarifs = cee.GetMaskTarifs();
            var maskEnergy = cee.GetMaskEnergy();

            if (string.IsNullOrWhiteSpace(meterAgent.Password))
            {
                // An empty password is replaced in the model itself with the property's default,
                // so saving changes the model as well as the file.
                meterAgent.Password = meterAgent.Properties.Password.Definition.DefaultValue as string;
            }

            // Outside Расчет mode all four parts are written as 1. ToModel then sees all values at
            // most 1 and picks СС, unless UseKoefMeter is 1.
            int KI_Numerator = cee.ModeKoeff == CEE_Coef.Расчет ? meterAgent.Properties.KI_NumeratorParameter.Get <int>(1) : 1;
            int KI_Denominator = cee.ModeKoeff == CEE_Coef.Расчет ? meterAgent.Properties.KI_DenominatorParameter.Get <int>(1) : 1;

            int KU_Numerator = cee.ModeKoeff == CEE_Coef.Расчет ? meterAgent.Properties.KU_NumeratorParameter.Get <int>(1) : 1;
            int KU_Denominator = cee.ModeKoeff == CEE_Coef.Расчет ? meterAgent.Properties.KU_DenominatorParameter.Get <int>(1) : 1;

            // Attribute names mirror what LoadMeters and LoadInfoDevices read. In hex mode, Pass
            // is PasswordHex with its dashes removed (for example "31-32" becomes "3132"), and
            // ToModel decodes it with HexToString when FPass is "HEX".
            XElement xMeter = new XElement("meter",
                new XAttribute("Name", name),
                new XAttribute("Id", idCEE),
                new XAttribute("Activity", AccountingExtensions.ActivityToData(meterAgent.UseTelemechanicsCEE(), meterAgent.UseAccounting)),
                new XAttribute("Template", templateName),
                new XAttribute("Type", (int)cee.TypeCEE),
                new XAttribute("Address", meterAgent.DeviceAddress),
                new XAttribute("IdIu", idIU),
                new XAttribute("IdChannel", idChannel),
                new XAttribute("count_of_repeats", channel.CommandRepeat),
                new XAttribute("Centers", "0x" + maskCenters.ToString("X")),
                new XAttribute("Tarifs", "0x" + maskTarifs.ToString("X")),
                new XAttribute("SyncTime", ((int)meterAgent.GetCorrectTimeForAccounting()).GetValidIntValue(max: 1, min: 0)),
                new XAttribute("LevelAuth", (int)meterAgent.Properties.ModePasswordParameter.Get<CEE_Access>(CEE_Access.Harmonized).GetValidLevel()),
                new XAttribute("FPass", meterAgent.AsHexPass ? "HEX" : "ASCII"),
                new XAttribute("Pass", meterAgent.AsHexPass ? meterAgent.PasswordHex.Replace("-", string.Empty) : meterAgent.Password),
                new XAttribute("Channels", maskEnergy),
                new XAttribute("Delivery1", cee.DeliveryPowerProfile1.GetDeliveryString()),
                new XAttribute("Delivery2", cee.DeliveryPowerProfile2.GetDeliveryString()),
                new XAttribute("Delivery3", cee.DeliveryMonthProfile.GetDeliveryString()),
                new XAttribute("Delivery4", cee.DeliveryDayProfile.GetDeliveryString()),
                new XAttribute("Delivery5", cee.DeliveryYearProfile.GetDeliveryString()),
                new XAttribute("UseKoefMeter", (cee.ModeKoeff == CEE_Coef.СУ).ToInt()),
                new XAttribute("KI_NUMERATOR", KI_Numerator),
                new XAttribute("KI_DENOMINATOR", KI_Denominator),
                new XAttribute("KU_NUMERATOR", KU_Numerator),
                new XAttribute("KU_DENOMINATOR", KU_Denominator),
                new XAttribute("duration_of_meter_session_sec", meterAgent.Properties.SessionDurationParameter.Get<int>(30)));

            // Extended attributes come before the measures so that optional attributes sit on the
            // element before its measure children are added.
            SetXMLDataMeterExtendedAttributes(agentPair, xMeter);
            SetXMLDataMeasures(meterAgent, xMeter, calculatedCoefficients);
            
            xDestMeters.Add(xMeter);
        }

        /// <summary>
        /// Adds the optional attributes: Station when the meter has a TypeStation property,
        /// ProtocolType and SpecificParams for the CE303 family, and IdReserveChannel when the
        /// reserve agent's channel is valid.
        /// </summary>
        private void SetXMLDataMeterExtendedAttributes(KeyValuePair<AgentMeter, AgentMeter> agentPair, XElement xDestMeter)
        {
            var meterAgent = agentPair.Key.Device as Meter;
            if (meterAgent == null)
            {
                return;
            }
            var cee = meterAgent.CEE;
            if (cee == null)
            {
                return;
            }

            if (meterAgent.Properties.TypeStation != null)
            {
               
                // ASCUE is written as "AIIS", which LoadMeters maps back to ASCUE. Anything else
                // is written as "ASDU".
                xDestMeter.SetAttributeValue("Station",
                    meterAgent.TypeStation == TypeStation.ASCUE ? "AIIS" : "ASDU");
            }

            // The family is chosen by CEE type or by upper-cased template name. Only these meters
            // get ProtocolType and SpecificParams.
            var isCE303 = cee.TypeCEE == TypeCEE.КОНТАР_303 || 
                          cee.TypeCEE == TypeCEE.НЕВА_303 || 
                          meterAgent.TemplateCsvUpper == "АИИС_CE303" || 
                          meterAgent.TemplateCsvUpper == "АИИС_ЦЭ6850" || 
                          meterAgent.TemplateCsvUpper == "АИИС_ЦЭ6850М";
            if (isCE303)
            {
                if (meterAgent.Properties.TypeProtocolParameter.SourceProperty != null)
                {
                    var specificProtocol = (int)meterAgent.Properties.TypeProtocolParameter.Get<ProtocolMeter>(ProtocolMeter.Auto).GetValidProtocolForCEE();
                    xDestMeter.Add(new XAttribute("ProtocolType", specificProtocol));
                }

                // Options are assembled from scratch, and only the keys whose parameters exist are
                // set, so SpecificParams holds just LAddrSize, AddrLogic and SingleBaudrate when
                // applicable.
                var specOpts = new DevOptions(string.Empty);

                if (meterAgent.Properties.IECObjAddrSizeParameter != null &&
                    meterAgent.Properties.IECObjAddrSizeParameter.SourceProperty != null)
                {
                    specOpts.Set("LAddrSize", (int)meterAgent.IoaSize.GetLAddrSize());
                }

                if (meterAgent.Properties.LogicalDeviceAddressParameter != null &&
                    meterAgent.Properties.LogicalDeviceAddressParameter.SourceProperty != null)
                {
                    specOpts.Set("AddrLogic", meterAgent.LogicalDeviceAddress);
                }

                var rsChannel = meterAgent?.Agent?.Channel as ChannelIU_RS;
                if (rsChannel?.Properties.SwitchSpeed != null)
                {
                    // Written inverted, so a SwitchSpeed of false becomes a SingleBaudrate that
                    // LoadMeters reads as true.
                    specOpts.Set("SingleBaudrate", rsChannel.SwitchSpeed.ToInt(inverse: true));
                }

                if (specOpts.Any())
                {
                   var strSpecificParams = specOpts.GetString();
                   // The assembled string is also stored in the model's OptionsParameter, keeping
                   // the model and the file consistent.
                   meterAgent.Properties.OptionsParameter.Set(strSpecificParams);
                   
                   xDestMeter.Add(new XAttribute("SpecificParams", strSpecificParams));
                }
            }

            var agentReserve = agentPair.Value;
            if (agentReserve != null)
            {
                var channelReserve = agentReserve.Channel as ChannelIU;
                int idReserveChannel;
                if (channelReserve != null && AccountingExtensions.IsValidChannelParameters(channelReserve, out idReserveChannel))
                {
                    xDestMeter.Add(new XAttribute("IdReserveChannel", idReserveChannel));
                }
            }
        }

        /// <summary>
        /// Writes one child per analog input whose PinnumUchet is valid, ordered by that number.
        /// Active inputs become "measure" with Id, and the rest become "offmeasure" with OffN1.
        /// </summary>
        private void SetXMLDataMeasures(Meter device, XElement xDestMeter, Dictionary<InputOutput, double?> calculatedCoefficients)
        {
            if (device == null || xDestMeter == null)
            {
                return;
            }

            var inputOutputs = device.InputOutputs<IuAnalogInput>().OrderBy(m => m.PinnumUchet);
            foreach (var inputOutput in inputOutputs)
            {
                var idIo = inputOutput.PinnumUchet;
                if (!idIo.IsValidUSPDPinnum())
                {
                    continue;
                }

                // An input counts as active only if it is itself active and the meter uses
                // telemechanics. Disabling telemechanics therefore writes every input as
                // "offmeasure".
                var useTelemechanicsMeasure = inputOutput.Activity && device.UseTelemechanicsCEE();

                // The element name and the id attribute change together, matching
                // ReadMeasureNodes, which treats only a "measure" element carrying Id as active.
                XElement xMeasure = new XElement(useTelemechanicsMeasure ? "measure" : "offmeasure",
                    new XAttribute(useTelemechanicsMeasure ? "Id" : "OffN1", (int)idIo),
                    new XAttribute("Name", inputOutput.Name),
                    new XAttribute("SI", inputOutput.MeasureUnit),
                    new XAttribute("Period", inputOutput.PeriodMeasure.GetValidIntValue(max: 86400, min: 1)),
                    new XAttribute("Centers", "0x" + inputOutput.MaskCenters.ToString("X")));

                xDestMeter.Add(xMeasure);
            }          
        }

        /// <summary>
        /// Called for a channel that shares its device string with a channel already written. It
        /// points the owning meter's element at the shared channel and adds a "channel" child
        /// holding only the settings that differ from it.
        /// </summary>
        private void SetXMLDataChannelOverridenOptions(ChannelIU channel, ChannelIU existChannel, XElement xDestMeters)
        {
            if (xDestMeters == null || existChannel == null || channel == null)
            {
                return;
            }

            var agentMeter = channel.Parent as AgentMeter;
            if (agentMeter == null)
            {
                return;
            }

            //Если есть что посередить в настройках канала
            XElement xChannelCommon = null;

            // Each serial field is compared with the shared channel. For example, a shared channel
            // at 9600 and this channel at 19200 with everything else equal produce a serial
            // element with only Baud=19200.
            var rsChannel = existChannel as ChannelIU_RS;
            if (rsChannel != null)
            {
                xChannelCommon = new XElement("serial");

                if (rsChannel.Baudrate != channel.Baudrate)
                {
                    xChannelCommon.SetAttributeValue("Baud", channel.Baudrate);
                }

                if (rsChannel.Parity != channel.Parity)
                {
                    xChannelCommon.SetAttributeValue("Parity", channel.Parity);
                }

                if (rsChannel.DataBits != channel.DataBits)
                {
                    xChannelCommon.SetAttributeValue("Bits", channel.DataBits);
                }

                if (rsChannel.StopBits != channel.StopBits)
                {
                    xChannelCommon.SetAttributeValue("StopBits", channel.StopBits);
                }

                if (rsChannel.DelayTxRx != channel.DelayTxRx)
                {
                    xChannelCommon.SetAttributeValue("TimeoutTxRx", channel.DelayTxRx.GetValidIntValue(max:MaxTimeoutMs, min:0));
                }
                
                if (rsChannel.TimeoutBetweenBytes != channel.TimeoutBetweenBytes)
                {
                    xChannelCommon.SetAttributeValue("TimeoutBetweenBytes", channel.TimeoutBetweenBytes.GetValidIntValue(max:MaxTimeoutMs, min:0));
                }

                if (rsChannel.TimeOut != channel.TimeOut)
                {
                    xChannelCommon.SetAttributeValue("TimeoutAnswer", channel.TimeOut.GetValidIntValue(max:MaxTimeoutMs, min:0));
                }
            }
            else
            {
                // For LAN only TimeoutAnswer is compared, so only it can become an override.
                var lanChannel = existChannel as ChannelIU_LAN;
                if (lanChannel != null)
                {
                    xChannelCommon = new XElement("tcp");

                    if (lanChannel.TimeOut != channel.TimeOut)
                    {
                        xChannelCommon.SetAttributeValue("TimeoutAnswer", channel.TimeOut.GetValidIntValue(max:MaxTimeoutMs, min:0));
                    }
                }
            }

            // Переопределенные параметры в общих узлах каналов
            var xMeters = xDestMeters.Descendants("meter");
            if (xMeters == null || xMeters.Count() < 1)
            {
                return;
            }

            // The meter element is found by its Id text equal to the agent's ID_CEE. If the meter
            // was skipped during generation, nothing is changed.
            var xCurrMeters = xMeters.Where(el => el.Attribute("Id").Value == agentMeter.ID_CEE.ToString());
            if (xCurrMeters == null || xCurrMeters.Count() < 1)
            {
                return;
            }

            var xDestMeter = xCurrMeters.First();
            // IdChannel is redirected to the shared channel even when no setting differs, so every
            // meter refers to a channel element that actually exists.
            xDestMeter.SetAttributeValue("IdChannel", existChannel.ComId);

            // With no differing attribute, no "channel" child is added.
            if (xChannelCommon == null || !xChannelCommon.HasAttributes)
            {
                return;
            }

            var xParentChannel = new XElement("channel");
            xParentChannel.Add(xChannelCommon);
            // Added as the first child, ahead of the measure elements.
            xDestMeter.AddFirst(xParentChannel);
        }

        /// <summary>
        /// Handles one group of channels that EqualitySimpleComparerChannelIU treats as equal. The
        /// group key gives the device string, either "RS-232-n", "RS-485-n" or "ip:port". The first
        /// group to reach a device string defines it in "channels", and later groups with the same
        /// string are written as overrides on their meters.
        /// </summary>
        private void SetXMLDataChannel(IGrouping<ChannelIU, ChannelIU> grpChannel, Dictionary<string, ChannelIU> existChannels, XElement xDestChannels, XElement xDestMeters)
        {
            ChannelIU channel = grpChannel.Key;

            string strDevice = null;
            XElement xChannelCommon = null;

            var rsChannel = channel as ChannelIU_RS;
            if (rsChannel != null)
            {
                // Serial channels on interfaces outside the RS232 and RS485 groups are not
                // written. Their meters keep an IdChannel that no channel element defines.
                switch (rsChannel.SelectInterface.Group())
                {
                    case KP_InterfaceGroup.RS232:
                        strDevice = "RS-232-" + rsChannel.SelectInterface.Number();
                        break;
                    case KP_InterfaceGroup.RS485:
                        strDevice = "RS-485-" + rsChannel.SelectInterface.Number();
                        break;
                    default:
                        return;
                }

                xChannelCommon = new XElement("serial",
                    new XAttribute("Baud", rsChannel.Baudrate),
                    new XAttribute("Parity", rsChannel.Parity),
                    new XAttribute("Bits", rsChannel.DataBits),
                    new XAttribute("StopBits", rsChannel.StopBits),
                    new XAttribute("TimeoutTxRx", rsChannel.DelayTxRx.GetValidIntValue(max:MaxTimeoutMs, min:0)),
                    new XAttribute("TimeoutAnswer", rsChannel.TimeOut.GetValidIntValue(max:MaxTimeoutMs, min:0)));

                // TimeoutBetweenBytes is written only when the channel has that property. When it
                // is absent, the loader keeps the default of 15.
                if (rsChannel.Properties.TimeoutBetweenBytes != null)
                {
                    xChannelCommon.SetAttributeValue("TimeoutBetweenBytes", rsChannel.TimeoutBetweenBytes.GetValidIntValue(max: MaxTimeoutMs, min: 0));
                }
            }
            else
            {
                var lanChannel = channel as ChannelIU_LAN;
                if (lanChannel != null)
                {
                    // The string matches the "host:port" form that LoadChannels splits. The tcp
                    // element carries only TimeoutAnswer, so TimeoutTxRx falls back to 15 on load.
                    strDevice = $"{lanChannel.IpAddress}{':'}{lanChannel.Port}";
                    xChannelCommon = new XElement("tcp",
                        new XAttribute("TimeoutAnswer", lanChannel.TimeOut));
                }
            }

            if (xChannelCommon == null || string.IsNullOrWhiteSpace(strDevice))
            {
                return;
            }

            // First sighting of this device string.
            if (!existChannels.TryGetValue(strDevice, out var existingChannelDevice))
            {
                // A channel whose ComId fails the range check is not written or registered, so a
                // later group with the same device string can still define the channel.
                if (channel.ComId.InRange(1000, 1))
                {
                    var xParentChannel = new XElement("channel",
                        new XAttribute("Id", channel.ComId),
                        new XAttribute("Name", channel.Name.GetValidString(50)),
                        new XAttribute("Device", strDevice.GetValidString(50)));

                    xParentChannel.Add(xChannelCommon);
                    xDestChannels.Add(xParentChannel);
                    existChannels.Add(strDevice, channel);
                }

                return;
            }

            var channels = grpChannel.ToArray();
            if (channels == null && channels.Count() < 1)
            {
                return;
            }
            
            // Every channel in a group that reaches an existing device gets its meter redirected
            // to that channel, with overrides for whatever differs.
            foreach (var ch in channels)
            {
                SetXMLDataChannelOverridenOptions(ch, existingChannelDevice, xDestMeters);
            }

        }

        /// <summary>
        /// Writes the shared channel elements for the collected channels and, where needed,
        /// per-meter overrides. Nothing is done when no channel was collected.
        /// </summary>
        private void SetXMLDataChannels(HashSet<ChannelIU> srcChannels, XElement xDestChannels, XElement xDestMeters)
        {
            if (!srcChannels.Any() || xDestChannels == null || xDestMeters == null)
            {
                return;
            }

            var existChannels = new Dictionary<string, ChannelIU>();

            // Groups are processed from largest to smallest. The most widely shared settings for a
            // device become its channel element, and fewer meters need overrides.
            var groupsChannels = srcChannels.GroupBy(ch => ch, new EqualitySimpleComparerChannelIU()).OrderByDescending(g => g.Count());
            foreach (var grpChannel in groupsChannels)
            {
                SetXMLDataChannel(grpChannel, existChannels, xDestChannels, xDestMeters);
            }
        }

        #endregion

        /// <summary>
        /// Applies measure settings from the file to the meter's existing analog inputs. Nodes
        /// without a usable id, or whose PinnumUchet is invalid or matches no input, are skipped,
        /// and no input is created.
        /// </summary>
        private void ReadMeasureNodes(Meter device, IEnumerable<XElement> measureNodes)
        {
            foreach (var measureNode in measureNodes)
            {
                var isMeasureNode = measureNode.Name.LocalName == "measure";
                var attIdIo = measureNode.Attribute("Id");
                if (attIdIo == null)
                {
                    // A node without Id is read by OffN1 and is always inactive. A "measure" node
                    // counts as active only when it carries Id.
                    isMeasureNode = false;
                    attIdIo = measureNode.Attribute("OffN1");
                    if (attIdIo == null)
                    {
                        continue;
                    }
                }

                var idIo = (PinnumUchet)(int)attIdIo;
                if (!idIo.IsValidUSPDPinnum())
                {
                    continue;
                }

                // Inputs are matched on PinnumUchet, the same value written as Id or OffN1 on
                // save.
                var io = device.InputOutputs<IuAnalogInput>().FirstOrDefault(i => i.PinnumUchet == idIo);
                if (io == null)
                {
                    continue;
                }

                io.Activity = isMeasureNode;

                var attPeriod = measureNode.Attribute("Period");
                if (attPeriod != null)
                {
                    // The 1..86400 bounds match those applied when Period is written.
                    io.PeriodMeasure = ((int)attPeriod).GetValidIntValue(max: 86400, min: 1);
                }

                var attCenters = measureNode.Attribute("Centers");
                if (attCenters != null)
                {
                    // The mask text goes through StrToHex1, the same parser used for the meter's
                    // Centers attribute.
                    io.MaskCenters = ((string)attCenters).StrToHex1();
                }
            }
        }		
    }
}
