/*
 * Keeps the program's project settings in one static table of typed parameters keyed by
 * SettingName, and exposes each one as a typed property. Property setters pass through range
 * helpers that wrap, clamp or ignore a value, and then call SetValue, which updates the table
 * entry and raises NotifyChanged with the entry name. Load fills the table from an XML file of
 * setting elements without those helpers and without events. Save writes every entry back with its
 * raw stored value. The table is static, so all instances share the values, but the timeout
 * scaling flag belongs to each instance.
 */
using Melnoro.IKPBasis.MelnoroProject;
using Melnoro.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Melnoro.IKPBasis;
using System.IO;
using NLog;

namespace Melnoro.CfgFiles.Common.Wrappers.MelnoroProject
{
    /// <summary>
    /// Обертка над классом настроек ИП Феникс.
    /// </summary>
    public class ConfigurationProject
    {
        #region Constants

        /// <summary>
        /// Defaults for the OPC channel endpoint. The table and SetDefaultValue both use these
        /// constants, so a first read and a reset give the same values.
        /// </summary>
        private const int AppConfig_OPCChannelV5_PortNumber_Default = 7081;
        private const string AppConfig_OPCChannelV5_Host_Default = "localhost";

        /// <summary>
        /// Attribute and element names used in the file. Save writes them exactly as given. Load
        /// lowers the names it finds before comparing, so a file that uses SETTING or Name still
        /// loads.
        /// </summary>
        private const string AttributeName = "name";
        private const string AttributeValue = "value";
        private const string ElementConfiguration = "configuration";
        private const string ElementSetting = "setting";
        /// <summary>
        /// NLog format string used when Save fails: {0} receives the exception message and {1} its
        /// stack trace.
        /// </summary>
        private const string SaveConfigurationError = "Сбой при сохранении файла Melnoro.system.xml: {0}, \r\n{1}";
        #endregion
        #region Fieds



        /// <summary>
        /// Built once at type initialisation from the machine's shared Documents folder. It must
        /// stay above _dic_parameters, because static field initialisers run in text order; placed
        /// below, the table would take null as its default. The const defaults can sit anywhere
        /// because they need no runtime initialisation.
        /// </summary>
        private static readonly string AppConfig_OscillogramPathDefault = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"VALNEVIA\Melnoro\Osc");

        /// <summary>
        /// Single store for every setting value. Because it is static, all instances read and
        /// change the same ConfigurationParameter objects. Each entry pairs its key with the name
        /// that is written to and matched in the file, a value type that decides how Save and Load
        /// convert it, and a start value.
        /// </summary>
        private static readonly Dictionary<SettingName, ConfigurationParameter> _dic_parameters = new Dictionary<SettingName, ConfigurationParameter>
        {
            {SettingName.WritePrdataIni,  new ConfigurationParameter("WritePrdataIni",           ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteRducfgIni,  new ConfigurationParameter("WriteRducfgIni",           ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteInoutCsv,   new ConfigurationParameter("WriteInoutCsv",            ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteAddrconvIni,   new ConfigurationParameter("WriteAddrconvIni",      ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteAccsrvIni,   new ConfigurationParameter("WriteAccsrvIni",          ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteLinkIni,   new ConfigurationParameter("WriteLinkIni",              ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteEventsIni,  new ConfigurationParameter("WriteEventsIni",           ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteArchIni,   new ConfigurationParameter("WriteArchIni",              ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteGodblessIni, new ConfigurationParameter("WriteGodblessIni",        ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteSysinit,    new ConfigurationParameter("WriteSysinit",             ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteHardwareIni,new ConfigurationParameter("WriteHardwareIni",         ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.WriteHotserverIni,new ConfigurationParameter("WriteHotserverIni",        ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.OrderByValueRducfg, new ConfigurationParameter("OrderByValueRducfg",    ConfigurationTypeValue.Bool,  TrueDefault)},

            {SettingName.AppConfig_Language,  new ConfigurationParameter("AppConfig_Language",    ConfigurationTypeValue.Int32,   LanguageTypeDefault)},
            {SettingName.AppConfig_LogAddressSpace, new ConfigurationParameter("AppConfig_LogAddressSpace",ConfigurationTypeValue.Bool,   TrueDefault)},
            
            {SettingName.AppConfig_IU,  new ConfigurationParameter("AppConfig_IU",                ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.AppConfig_CEE, new ConfigurationParameter("AppConfig_CEE",               ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.AppConfig_Teplo,new ConfigurationParameter("AppConfig_Teplo",            ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.AppConfig_TM,  new ConfigurationParameter("AppConfig_TM",                ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.AppConfig_Other ,new ConfigurationParameter("AppConfig_Other",           ConfigurationTypeValue.Bool,   TrueDefault)},
            {SettingName.AppConfig_TuClearEvents ,new ConfigurationParameter("AppConfig_TuClearEvents", ConfigurationTypeValue.Bool,  FalseDefault)},
            {SettingName.AppConfig_Diagnostic, new ConfigurationParameter("AppConfig_Diagnostic", ConfigurationTypeValue.Bool, TrueDefault)},
            {SettingName.AppConfig_SeparateInternalAddresses, new ConfigurationParameter("AppConfig_SeparateInternalAddresses", ConfigurationTypeValue.Bool, TrueDefault)},
            {SettingName.AppConfig_DebugCurrentData, new ConfigurationParameter("AppConfig_DebugCurrentData", ConfigurationTypeValue.Bool, FalseDefault)},

            {SettingName.AppConfig_OscillogramPath, new ConfigurationParameter("AppConfig_OscillogramPath", ConfigurationTypeValue.String, AppConfig_OscillogramPathDefault)},

            {SettingName.AppConfig_Protocol_IEC60870_T0_MS, new ConfigurationParameter("AppConfig_Protocol_IEC60870_T0_MS", ConfigurationTypeValue.Int32, AppConfig_Protocol_IEC60870_T0_MS_Default)},
            {SettingName.AppConfig_Protocol_IEC60870_T1_MS, new ConfigurationParameter("AppConfig_Protocol_IEC60870_T1_MS", ConfigurationTypeValue.Int32, AppConfig_Protocol_IEC60870_T1_MS_Default)},
            {SettingName.AppConfig_Protocol_IEC60870_T2_MS, new ConfigurationParameter("AppConfig_Protocol_IEC60870_T2_MS", ConfigurationTypeValue.Int32, AppConfig_Protocol_IEC60870_T2_MS_Default)},
            {SettingName.AppConfig_Protocol_IEC60870_T3_MS, new ConfigurationParameter("AppConfig_Protocol_IEC60870_T3_MS", ConfigurationTypeValue.Int32, AppConfig_Protocol_IEC60870_T3_MS_Default)},

            {SettingName.AppConfig_Protocol_IEC60870_NumberK, new ConfigurationParameter("AppConfig_Protocol_IEC60870_NumberK", ConfigurationTypeValue.Int32, AppConfig_Protocol_IEC60870_NumberK_Default)},
            {SettingName.AppConfig_Protocol_IEC60870_NumberW, new ConfigurationParameter("AppConfig_Protocol_IEC60870_NumberW", ConfigurationTypeValue.Int32, AppConfig_Protocol_IEC60870_NumberW_Default)},
            {SettingName.AppConfig_Protocol_FTP_PortNumber, new ConfigurationParameter("AppConfig_Protocol_FTP_PortNumber", ConfigurationTypeValue.Int32, AppConfig_Protocol_FTP_PortNumber_Default)},
            {SettingName.AppConfig_Protocol_Telnet_PortNumber, new ConfigurationParameter("AppConfig_Protocol_Telnet_PortNumber", ConfigurationTypeValue.Int32, AppConfig_Protocol_Telnet_PortNumber_Default)},
            {SettingName.AppConfig_Protocol_TCP_Timeout_MS, new ConfigurationParameter("AppConfig_Protocol_TCP_Timeout_MS", ConfigurationTypeValue.Int32, AppConfig_Protocol_TCP_Timeout_MS_Default)},

            {SettingName.AppConfig_LogIEC60870Level,    new ConfigurationParameter("AppConfig_LogIEC60870Level", ConfigurationTypeValue.Int32,  AppConfig_LogIEC60870Level_Default)},

            {SettingName.AppConfig_OPCChannelV5_Host,      new ConfigurationParameter("AppConfig_OPCChannelV5_Host", ConfigurationTypeValue.String, AppConfig_OPCChannelV5_Host_Default)},
            {SettingName.AppConfig_OPCChannelV5_PortNumber,new ConfigurationParameter("AppConfig_OPCChannelV5_PortNumber", ConfigurationTypeValue.Int32, AppConfig_OPCChannelV5_PortNumber_Default)},
        };

        /// <summary>
        /// Per-instance flag read by GetIncreaseConnectionTimeoutValue. It changes only what the
        /// millisecond properties report and accept; the stored numbers and the saved file never
        /// see it.
        /// </summary>
        private bool UsedExtendedConnectionTimeout = false;
        /// <summary>
        /// Factor of 3 in extended mode, 1 otherwise. A stored 30000 reads as 90000 in extended
        /// mode, and writing 90000 stores 30000 again. Writing 20000 stores 6666 because of integer
        /// division, and that reads back as 19998.
        /// </summary>
        private const int IncreaseInTimeout = 3;
        private const int IncreaseInTimeoutDefault = 1;

        /// <summary>
        /// Lower bound for the stored TCP timeout. Smaller values are raised to it, and there is no
        /// upper bound.
        /// </summary>
        private const int MinTCPTimeoutMS = 1000;
        /// <summary>
        /// Bounds for stored IEC timeouts, applied by wrapping rather than clamping: a value under
        /// 1000 becomes 255000, and one over 255000 becomes 1000.
        /// </summary>
        private const int MinIECTimeoutMS = 1000;
        private const int MaxIECTimeoutMS = 255000;

        /// <summary>
        /// Bounds for the K and W counts, with the same wrap rule: 0 becomes 32767, and 40000
        /// becomes 1.
        /// </summary>
        private const int MinKWParamValue = 1;
        private const int MaxKWParamValue = 32767;

        private const bool TrueDefault = true;
        private const bool FalseDefault = false;
        private const int LanguageTypeDefault = 0;

        /// <summary>
        /// Start and reset values of the IEC timeouts, kept raw in milliseconds. T1 (15000) is
        /// above T2 (10000), which is the order the T1 and T2 setters enforce.
        /// </summary>
        private const int AppConfig_Protocol_IEC60870_T0_MS_Default = 30000;
        private const int AppConfig_Protocol_IEC60870_T1_MS_Default = 15000;
        private const int AppConfig_Protocol_IEC60870_T2_MS_Default = 10000;
        private const int AppConfig_Protocol_IEC60870_T3_MS_Default = 20000;
        private const int AppConfig_Protocol_IEC60870_NumberK_Default = 12;
        private const int AppConfig_Protocol_IEC60870_NumberW_Default = 8;

        /// <summary>
        /// Raw start values for the TCP group. 30000 is well above the 1000 floor that
        /// SetTimeoutTCPMSValue applies.
        /// </summary>
        private const int AppConfig_Protocol_TCP_Timeout_MS_Default = 30000;
        private const int AppConfig_Protocol_FTP_PortNumber_Default = 21;
        private const int AppConfig_Protocol_Telnet_PortNumber_Default = 23;

        private const int AppConfig_LogIEC60870Level_Default = 1;
        #endregion

        #region bool MelnoroProject.Melnoro_system value

        public bool WritePrdataIni
        {
            // Each flag property reads its table entry and writes it through SetValue with no
            // validation. Writing one raises NotifyChanged with the entry name, here
            // WritePrdataIni.
            get { return GetBoolValue(SettingName.WritePrdataIni); }
            set { SetValue(SettingName.WritePrdataIni, value); }
        }

        public bool WriteInoutCsv
        {
            get { return GetBoolValue(SettingName.WriteInoutCsv); }
            set { SetValue(SettingName.WriteInoutCsv, value); }
        }

        public bool WriteRducfgIni
        {
            get { return GetBoolValue(SettingName.WriteRducfgIni); }
            set { SetValue(SettingName.WriteRducfgIni, value); }
        }

        public bool WriteHotserverIni
        {
            get { return GetBoolValue(SettingName.WriteHotserverIni); }
            set { SetValue(SettingName.WriteHotserverIni, value); }
        }

        public bool WriteEventsIni
        {
            get { return GetBoolValue(SettingName.WriteEventsIni); }
            set { SetValue(SettingName.WriteEventsIni, value); }
        }

        public bool WriteArchIni
        {
            get { return GetBoolValue(SettingName.WriteArchIni); }
            set { SetValue(SettingName.WriteArchIni, value); }
        }

        public bool WriteAccsrvIni
        {
            get { return GetBoolValue(SettingName.WriteAccsrvIni); }
            set { SetValue(SettingName.WriteAccsrvIni, value); }
        }

        public bool WriteLinkIni
        {
            get { return GetBoolValue(SettingName.WriteLinkIni); }
            set { SetValue(SettingName.WriteLinkIni, value); }
        }

        public bool WriteGodblessIni
        {
            get { return GetBoolValue(SettingName.WriteGodblessIni); }
            set { SetValue(SettingName.WriteGodblessIni, value); }
        }

        public bool WriteSysinit
        {
            get { return GetBoolValue(SettingName.WriteSysinit); }
            set { SetValue(SettingName.WriteSysinit, value); }
        }

        public bool WriteHardwareIni
        {
            get { return GetBoolValue(SettingName.WriteHardwareIni); }
            set { SetValue(SettingName.WriteHardwareIni, value); }
        }

        public bool OrderByValueRducfg
        {
            get { return GetBoolValue(SettingName.OrderByValueRducfg); }
            set { SetValue(SettingName.OrderByValueRducfg, value); }
        }
        public bool WriteAddrconvIni
        {
            get { return GetBoolValue(SettingName.WriteAddrconvIni); }
            set { SetValue(SettingName.WriteAddrconvIni, value); }
        }
        

        /// <summary>
        /// Язык интерфейса
        /// </summary>
        public LanguageType AppConfig_Language
        {
            // The stored integer is mapped to LanguageType by LanguageTypeExtensions.ToEnumValue
            // on every read, so a number loaded from the file is interpreted only when this
            // property is read.
            get { return LanguageTypeExtensions.ToEnumValue(GetIntValue(SettingName.AppConfig_Language)); }
            set { SetValue(SettingName.AppConfig_Language, value); }
        }

        /// <summary>
        /// Типы ИУ
        /// </summary>
        public bool AppConfig_IU
        {
            get { return GetBoolValue(SettingName.AppConfig_IU); }
            set { SetValue(SettingName.AppConfig_IU, value); }
        }

        /// <summary>
        /// Типы ЦЭЭ
        /// </summary>
        public bool AppConfig_CEE
        {
            get { return GetBoolValue(SettingName.AppConfig_CEE); }
            set { SetValue(SettingName.AppConfig_CEE, value); }
        }

        /// <summary>
        /// Типы Тепло
        /// </summary>
        public bool AppConfig_Teplo
        {
            get { return GetBoolValue(SettingName.AppConfig_Teplo); }
            set { SetValue(SettingName.AppConfig_Teplo, value); }
        }

        /// <summary>
        /// Типы ТМ
        /// </summary>
        public bool AppConfig_TM
        {
            get { return GetBoolValue(SettingName.AppConfig_TM); }
            set { SetValue(SettingName.AppConfig_TM, value); }
        }

        /// <summary>
        /// Типы РЗиА
        /// </summary>
        public bool AppConfig_Other
        {
            get { return GetBoolValue(SettingName.AppConfig_Other); }
            set { SetValue(SettingName.AppConfig_Other, value); }
        }

        /// <summary>
        /// Подтверждение события приводит к сквитированию.
        /// </summary>
        public bool AppConfig_TuClearEvents
        {
            get { return GetBoolValue(SettingName.AppConfig_TuClearEvents); }
            set { SetValue(SettingName.AppConfig_TuClearEvents, value); }
        }

        /// <summary>
        /// Вести журнал пространства адресов
        /// </summary>
        public bool AppConfig_LogAddressSpace
        {
            get { return GetBoolValue(SettingName.AppConfig_LogAddressSpace); }
            set { SetValue(SettingName.AppConfig_LogAddressSpace, value); }
        }

        /// <summary>
        /// Вести диагностику переменных
        /// </summary>
        public bool AppConfig_Diagnostic
        {
            get { return GetBoolValue(SettingName.AppConfig_Diagnostic); }
            set { SetValue(SettingName.AppConfig_Diagnostic, value); }
        }

        /// <summary>
        /// Разделить внутренние адреса установок и терминалов
        /// </summary>
        public bool AppConfig_SeparateInternalAddresses
        {
            get { return GetBoolValue(SettingName.AppConfig_SeparateInternalAddresses); }
            set { SetValue(SettingName.AppConfig_SeparateInternalAddresses, value); }
        }

        #endregion

        #region string AppConfig_ field value

        public string AppConfig_OscillogramPath
        {
            // Returns the stored text as it is. Load sets it to an empty string when a matching
            // setting element has no value attribute.
            get { return GetStringValue(SettingName.AppConfig_OscillogramPath); }
            set { SetValue(SettingName.AppConfig_OscillogramPath, value); }
        }

        public string AppConfig_OPCChannelV5_Host
        {
            get { return GetStringValue(SettingName.AppConfig_OPCChannelV5_Host); }
            set { SetValue(SettingName.AppConfig_OPCChannelV5_Host, value); }
        }
        #endregion

        #region int AppConfig_ field value


        public int AppConfig_OPCChannelV5_PortNumber
        {
            get { return GetIntValue(SettingName.AppConfig_OPCChannelV5_PortNumber); }
            // Ports go through SetTCPPortValue. A value that IsValidTCPPort rejects is dropped
            // with no notice and no event, so the old port stays.
            set { SetTCPPortValue(SettingName.AppConfig_OPCChannelV5_PortNumber, value); }
        }

        /// <summary>
        /// IEC60870: Параметр K (протокола IEC60870-5-103), число принятых пакетов без подтверждения, после которого ИП прекращает прием сообщений
        /// </summary>
        public int AppConfig_Protocol_IEC60870_NumberK
        {
            get { return GetIntValue(SettingName.AppConfig_Protocol_IEC60870_NumberK); }
            // K follows the 1..32767 wrap rule, so setting 0 stores 32767, not 1.
            set { SetIECKWParamValue(SettingName.AppConfig_Protocol_IEC60870_NumberK, value); }
        }

        /// <summary>
        /// IEC60870: Параметр W (протокола IEC60870-5-103), число принятых пакетов без подтверждения, после которого ИП отправит пакет подтверждения
        /// </summary>
        public int AppConfig_Protocol_IEC60870_NumberW
        {
            get { return GetIntValue(SettingName.AppConfig_Protocol_IEC60870_NumberW); }
            // W uses the same wrap rule as K. The two are stored independently; no check ties W to
            // K.
            set { SetIECKWParamValue(SettingName.AppConfig_Protocol_IEC60870_NumberW, value); }
        }

        /// <summary>
        /// Параметры протокола IEC60870 в секундах
        /// </summary>
        public int AppConfig_Protocol_IEC60870_T0_S
        {
            // Seconds come from the scaled millisecond value, rounded up: 19998 ms reads as 20 s,
            // and 1 ms reads as 1 s.
            get { return (int)Math.Ceiling((double)AppConfig_Protocol_IEC60870_T0_MS / 1000); }
            // The setter passes value * 1000 to the millisecond setter, which divides by the
            // extended factor. In extended mode, setting 30 s stores 10000 and reads back as 30 s.
            // Values above int.MaxValue / 1000 overflow before the range check runs.
            set { AppConfig_Protocol_IEC60870_T0_MS = value * 1000; }
        }
        public int AppConfig_Protocol_IEC60870_T0_MS
        {
            // Reads multiply the raw stored value by the mode factor, and writes divide by it
            // before the 1000..255000 wrap rule. In extended mode a request of 2999 ms stores 999,
            // which wraps to 255000 and then reads as 765000.
            get { return GetIncreaseConnectionTimeoutValue() * GetIntValue(SettingName.AppConfig_Protocol_IEC60870_T0_MS); }
            set { SetIECTimeoutMSValue(SettingName.AppConfig_Protocol_IEC60870_T0_MS, value / GetIncreaseConnectionTimeoutValue()); }
        }

        /// <summary>
        /// Параметры протокола IEC60870 в секундах
        /// </summary>
        public int AppConfig_Protocol_IEC60870_T1_S
        {
            get { return (int)Math.Ceiling((double)AppConfig_Protocol_IEC60870_T1_MS / 1000); }
            // In extended mode, setting 16 s passes 16000, which the T1 setter turns into 5333
            // before comparing it with the stored T2.
            set { AppConfig_Protocol_IEC60870_T1_MS = value * 1000; }
        }
        public int AppConfig_Protocol_IEC60870_T1_MS
        {
            get { return GetIncreaseConnectionTimeoutValue() * GetIntValue(SettingName.AppConfig_Protocol_IEC60870_T1_MS); }
            set
            {
                // T1 is kept strictly above the stored T2. Both sides are raw stored values (the request
                // divided by the extended factor). With T2 = 10000, a request of 8000 becomes 11000.
                // The result then still goes through the 1000..255000 wrap rule.
                var newTimeoutValue = value / GetIncreaseConnectionTimeoutValue();
                int compareValue = GetIntValue(SettingName.AppConfig_Protocol_IEC60870_T2_MS);
                if (compareValue >= newTimeoutValue)
                {
                    newTimeoutValue = compareValue + 1000;
                }
                // Writing T1 never moves T2; only the new T1 value is adjusted to keep the order.
                SetIECTimeoutMSValue(SettingName.AppConfig_Protocol_IEC60870_T1_MS, newTimeoutValue);
            }
        }


        /// <summary>
        /// Параметры протокола IEC60870 в секундах
        /// </summary>
        public int AppConfig_Protocol_IEC60870_T2_S
        {
            get { return (int)Math.Ceiling((double)AppConfig_Protocol_IEC60870_T2_MS / 1000); }
            set { AppConfig_Protocol_IEC60870_T2_MS = value * 1000; }
        }
        public int AppConfig_Protocol_IEC60870_T2_MS
        {
            get { return GetIncreaseConnectionTimeoutValue() * GetIntValue(SettingName.AppConfig_Protocol_IEC60870_T2_MS); }
            set
            {
                // T2 is kept strictly below the raw stored T1, again comparing raw values. With T1
                // = 15000, a request of 20000 becomes 14000, and a request of 9000 is kept.
                var newTimeoutValue = value / GetIncreaseConnectionTimeoutValue();
                int compareValue = GetIntValue(SettingName.AppConfig_Protocol_IEC60870_T1_MS);
                if (newTimeoutValue >= compareValue)
                {
                    // When the stored T1 is under 1000 there is no room beneath it, so 0 is passed
                    // on. SetIECTimeoutMSValue turns any value under 1000 into 255000.
                    if (compareValue >= MinIECTimeoutMS)
                        newTimeoutValue = compareValue - 1000;
                    else
                        newTimeoutValue = 0;
                }
                SetIECTimeoutMSValue(SettingName.AppConfig_Protocol_IEC60870_T2_MS, newTimeoutValue);
            }
        }

        /// <summary>
        /// Параметры протокола IEC60870 в секундах
        /// </summary>
        public int AppConfig_Protocol_IEC60870_T3_S
        {
            get { return (int)Math.Ceiling((double)AppConfig_Protocol_IEC60870_T3_MS / 1000); }
            set { AppConfig_Protocol_IEC60870_T3_MS = value * 1000; }
        }
        public int AppConfig_Protocol_IEC60870_T3_MS
        {
            get { return GetIncreaseConnectionTimeoutValue() * GetIntValue(SettingName.AppConfig_Protocol_IEC60870_T3_MS); }
            // T3 has no ordering link to the other timeouts; only scaling and the wrap rule apply.
            set { SetIECTimeoutMSValue(SettingName.AppConfig_Protocol_IEC60870_T3_MS, value / GetIncreaseConnectionTimeoutValue()); }
        }

        /// <summary>
        /// TCP/IP: Таймаут по выполнению пакетов кода функции по FTP, Telnet протоколам в секундах
        /// </summary>
        public int AppConfig_Protocol_TCP_Timeout_S
        {
            // Same rounding up as the IEC seconds properties. In extended mode a stored 10000
            // reads as 30 s.
            get { return (int)Math.Ceiling((double)AppConfig_Protocol_TCP_Timeout_MS / 1000); }
            set { AppConfig_Protocol_TCP_Timeout_MS = value * 1000; }
        }
        public int AppConfig_Protocol_TCP_Timeout_MS
        {
            get { return GetIncreaseConnectionTimeoutValue() * GetIntValue(SettingName.AppConfig_Protocol_TCP_Timeout_MS); }
            // Uses the same scaling as the IEC timeouts but clamps instead of wrapping. In
            // extended mode a request of 2000 ms stores 666, which is raised to 1000 and reads
            // back as 3000.
            set { SetTimeoutTCPMSValue(SettingName.AppConfig_Protocol_TCP_Timeout_MS, value / GetIncreaseConnectionTimeoutValue()); }
        }
        
        public int AppConfig_Protocol_FTP_PortNumber
        {
            get { return GetIntValue(SettingName.AppConfig_Protocol_FTP_PortNumber); }
            // Starts at 21. An invalid port request leaves the current value in place.
            set { SetTCPPortValue(SettingName.AppConfig_Protocol_FTP_PortNumber, value); }
        }

        public int AppConfig_Protocol_Telnet_PortNumber
        {
            get { return GetIntValue(SettingName.AppConfig_Protocol_Telnet_PortNumber); }
            set { SetTCPPortValue(SettingName.AppConfig_Protocol_Telnet_PortNumber, value); }
        }

        /// <summary>
        /// Switches the factor to 3 for this instance only. Stored values and the file are
        /// untouched and no NotifyChanged is raised, so a stored T0 of 30000 reads as 90000 ms, or
        /// 90 s, right after the call. Anything showing timeouts has to read them again after
        /// switching.
        /// </summary>
        public void SetExtendedConnectionTimeout()
        {
            UsedExtendedConnectionTimeout = true;
        }
        /// <summary>
        /// Returns to factor 1. A timeout written in extended mode keeps its divided raw value, so
        /// a 20000 ms write stored as 6666 now reads as 6666.
        /// </summary>
        public void SetDefaultConnectionTimeout()
        {
            UsedExtendedConnectionTimeout = false;
        }


        /// <summary>
        /// Отладка текущих данных
        /// </summary>
        public bool AppConfig_DebugCurrentData
        {
            get { return GetBoolValue(SettingName.AppConfig_DebugCurrentData); }
            set { SetValue(SettingName.AppConfig_DebugCurrentData, value); }
        }

        /// <summary>
        /// Уровень вывода отладочных сообщений
        /// </summary>
        public LogIEC60870Level AppConfig_LogIEC60870Level
        {
            get { return LogIEC60870LevelExtensions.ToEnumValue(GetIntValue(SettingName.AppConfig_LogIEC60870Level)); }
            // The level is stored as an int, and the getter maps it back through
            // LogIEC60870LevelExtensions.ToEnumValue.
            set { SetValue(SettingName.AppConfig_LogIEC60870Level, (int)value); }
        }

        #endregion

        #region public

        public delegate void ConfigProjectUpdateHandler(string nameParam);
        /// <summary>
        /// Raised from SetValue with the table entry name, not the property name. A change through
        /// T1_S therefore reports AppConfig_Protocol_IEC60870_T1_MS. Load never raises it.
        /// </summary>
        public event ConfigProjectUpdateHandler NotifyChanged;
        public void RaisePropertyChanged(string name)
        {
            if (NotifyChanged != null)
            {
                NotifyChanged(name);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the file is missing, cannot be parsed, or has no
        /// root element; every parse exception is swallowed. On success, only settings found in the
        /// file change. All others keep their current values, which are shared by all instances.
        /// </summary>
        public bool Load(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            var document = new XmlDocument();
            try
            {
                document.Load(path);
            }
            catch
            {
                return false;
            }

            if (document.DocumentElement == null)
            {
                return false;
            }

            // The root element's own name is not checked; only its direct children named setting
            // are read.
            ReadNodes(document.DocumentElement);

            return true;
        }

        /// <summary>
        /// Writes one setting element per table entry under a configuration root, in the
        /// dictionary's enumeration order. Raw stored values are written, so extended-mode scaling
        /// never reaches the file. Bools are written as True or False, which bool.TryParse in
        /// GetRecord reads back.
        /// </summary>
        public bool Save(string path)
        {
            var element = new XElement(ElementConfiguration);
            foreach (KeyValuePair<SettingName, ConfigurationParameter> param_kwp in _dic_parameters)
            {
                var xsetting = GetSettingElement(param_kwp.Value);
                if (xsetting != null)
                {
                    element.Add(xsetting);
                }
            }

            var document = new XDocument(element);

            try
            {
                // XDocument.Save overwrites an existing file at the path.
                document.Save(path);
            }
            catch (Exception ex)
            {
                // A write failure is logged through NLog and reported as false. The values in
                // memory stay as they are.
                LogManager.GetCurrentClassLogger().Error(SaveConfigurationError, ex.Message, ex.StackTrace);

                return false;
            }

            return true;
        }
        #endregion

        #region Set to Default
        /// <summary>
        /// Each reset goes through SetDefaultValue. Every listed entry raises NotifyChanged once,
        /// and its value is written raw without the property setters' checks or scaling.
        /// </summary>
        public void SetMainSettingsToDefault()
        {
            SetDefaultValue(SettingName.AppConfig_IU);
            SetDefaultValue(SettingName.AppConfig_CEE);
            SetDefaultValue(SettingName.AppConfig_Teplo);
            SetDefaultValue(SettingName.AppConfig_TM);
            SetDefaultValue(SettingName.AppConfig_Other);
            SetDefaultValue(SettingName.AppConfig_TuClearEvents);
            SetDefaultValue(SettingName.AppConfig_Language);
            SetDefaultValue(SettingName.AppConfig_Diagnostic);
            SetDefaultValue(SettingName.AppConfig_SeparateInternalAddresses);
        }

        public void SetOPC5ChannelToDefault()
        {
            SetDefaultValue(SettingName.AppConfig_OPCChannelV5_Host);
            SetDefaultValue(SettingName.AppConfig_OPCChannelV5_PortNumber);
        }

        public void SetProtocolTCPToDefault()
        {
            SetDefaultValue(SettingName.AppConfig_Protocol_TCP_Timeout_MS);
            SetDefaultValue(SettingName.AppConfig_Protocol_FTP_PortNumber);
            SetDefaultValue(SettingName.AppConfig_Protocol_Telnet_PortNumber);
        }
        
        /// <summary>
        /// T1 and T2 are written raw in this order, skipping their setters' ordering rules. The
        /// defaults 15000 and 10000 already keep T1 above T2. In extended mode the reset T0 reads
        /// as 90000 ms.
        /// </summary>
        public void SetProtocolIEC60870ToDefault()
        {
            SetDefaultValue(SettingName.AppConfig_Protocol_IEC60870_T0_MS);
            SetDefaultValue(SettingName.AppConfig_Protocol_IEC60870_T1_MS);
            SetDefaultValue(SettingName.AppConfig_Protocol_IEC60870_T2_MS);
            SetDefaultValue(SettingName.AppConfig_Protocol_IEC60870_T3_MS);
            SetDefaultValue(SettingName.AppConfig_Protocol_IEC60870_NumberK);
            SetDefaultValue(SettingName.AppConfig_Protocol_IEC60870_NumberW);
        }

        /// <summary>
        /// Resets the two debug flags and the log level in turn, raising three NotifyChanged
        /// events.
        /// </summary>
        public void SetDebugToDefault()
        {
            SetDefaultValue(SettingName.AppConfig_LogAddressSpace);
            SetDefaultValue(SettingName.AppConfig_DebugCurrentData);
            SetDefaultValue(SettingName.AppConfig_LogIEC60870Level);
        }
        #endregion

        #region private

        #region Element settings value

        /// <summary>
        /// Builds one setting element with a name attribute and a value attribute. It returns null
        /// for a null parameter or a type outside the three handled, and Save skips such entries.
        /// </summary>
        private XElement GetSettingElement(ConfigurationParameter parameter)
        {
            if (parameter == null)
            {
                return null;
            }

            XAttribute xvalue = null;
            switch (parameter.Type)
            {
                case ConfigurationTypeValue.Bool:
                    xvalue = new XAttribute(AttributeValue, parameter.ValueAsBool.ToString());
                    break;
                case ConfigurationTypeValue.Int32:
                    // Passing the int as an object lets XAttribute convert it with XmlConvert,
                    // which gives culture-independent digits that int.TryParse in GetRecord reads
                    // back.
                    xvalue = new XAttribute(AttributeValue, parameter.ValueAsInt);
                    break;
                case ConfigurationTypeValue.String:
                    xvalue = new XAttribute(AttributeValue, parameter.ValueAsString);
                    break;
            }

            if (xvalue == null)
                return null;

            var xsetting = new XElement(ElementSetting,
                new XAttribute(AttributeName, parameter.Name),
                xvalue);

            return xsetting;
        }
        #endregion

        #region set value
        /// <summary>
        /// Wraps K or W into 1..32767 before storing. The checks run in order, and a value already
        /// wrapped to 32767 cannot trigger the second branch.
        /// </summary>
        private void SetIECKWParamValue(SettingName paramID, int paramValue)
        {
            if (paramValue < MinKWParamValue)
            {
                paramValue = MaxKWParamValue;
            }
            if (paramValue > MaxKWParamValue)
            {
                paramValue = MinKWParamValue;
            }
            SetValue(paramID, paramValue);
        }

        /// <summary>
        /// Wraps rather than clamps: 500 becomes 255000, and 300000 becomes 1000. The bounds 1000
        /// and 255000 themselves are kept.
        /// </summary>
        private void SetIECTimeoutMSValue(SettingName paramID, int timeoutValue)
        {
            if (timeoutValue < MinIECTimeoutMS)
            {
                timeoutValue = MaxIECTimeoutMS;
            }
            if (timeoutValue > MaxIECTimeoutMS)
            {
                timeoutValue = MinIECTimeoutMS;
            }
            SetValue(paramID, timeoutValue);
        }

        /// <summary>
        /// Clamps only from below: 500 is stored as 1000, and 500000 is stored unchanged.
        /// </summary>
        private void SetTimeoutTCPMSValue(SettingName paramID, int timeoutValue)
        {
            if (timeoutValue < MinTCPTimeoutMS)
            {
                timeoutValue = MinTCPTimeoutMS;
            }
            SetValue(paramID, timeoutValue);
        }

        /// <summary>
        /// Validity is decided entirely by the IsValidTCPPort extension. A rejected port causes no
        /// store and no event.
        /// </summary>
        private void SetTCPPortValue(SettingName paramID, int tcpPort)
        {
            if (!tcpPort.IsValidTCPPort())
                return;
            SetValue(paramID, tcpPort);
        }

        /// <summary>
        /// Common end point of every property setter and of SetDefaultValue. It stores through
        /// ConfigurationParameter.SetValue and then raises NotifyChanged with the entry name. A key
        /// missing from the table is ignored silently, with no event.
        /// </summary>
        private void SetValue(SettingName paramID, object value)
        {
            ConfigurationParameter configParam;
            if (_dic_parameters.TryGetValue(paramID, out configParam))
            {
                configParam.SetValue(value);
                RaisePropertyChanged(configParam.Name);
            }
        }

        /// <summary>
        /// The fallbacks here, the empty string at 680 and 0 at 691, are returned only for a key
        /// with no table entry. Every key used by the properties has one.
        /// </summary>
        private bool GetBoolValue(SettingName paramID)
        {
            ConfigurationParameter configParam;
            if (_dic_parameters.TryGetValue(paramID, out configParam))
            {
                return configParam.ValueAsBool;
            }
            return false;
        }

        private string GetStringValue(SettingName paramID)
        {
            ConfigurationParameter configParam;
            if (_dic_parameters.TryGetValue(paramID, out configParam))
            {
                return configParam.ValueAsString;
            }
            return string.Empty;
        }


        private int GetIntValue(SettingName paramID)
        {
            ConfigurationParameter configParam;
            if (_dic_parameters.TryGetValue(paramID, out configParam))
            {
                return configParam.ValueAsInt;
            }
            return 0;
        }

        #endregion

        #region load value

        /// <summary>
        /// Only direct children of the root are scanned, so nested setting elements are not
        /// reached. Settings are applied in document order, so for a repeated name the last element
        /// wins.
        /// </summary>
        private void ReadNodes(XmlNode document)
        {
            var nodes = document.ChildNodes.OfType<XmlNode>().Where(IsSettingNode);
            foreach (XmlNode node in nodes)
                GetRecord(node);
        }

        private bool IsSettingNode(XmlNode node)
        {
            // Compares after ToLower, so Setting or SETTING match as well.
            return !string.IsNullOrWhiteSpace(node.Name) && node.Name.ToLower() == ElementSetting;
        }

        /// <summary>
        /// Applies one setting element straight to its table entry, bypassing the property setters.
        /// Loaded values therefore skip wrapping, clamping, T1/T2 ordering and port checks, and
        /// raise no NotifyChanged.
        /// </summary>
        private void GetRecord(XmlNode node)
        {
            if (node.Attributes == null)
                return;

            string paramname = null;
            // These start values decide what a missing value attribute means: a Bool entry becomes
            // true, an Int32 entry keeps its current value, and a String entry becomes empty.
            var boolvalue = true;
            int intvalue = -1;
            string stringvalue = String.Empty;

            foreach (var attribute in node.Attributes.OfType<XmlAttribute>().Where(att => !string.IsNullOrWhiteSpace(att.Name)))
            {
                switch (attribute.Name.ToLower())
                {
                    case AttributeName:
                        paramname = attribute.InnerText;
                        break;
                    case AttributeValue:
                        stringvalue = attribute.InnerText;
                        // int.TryParse writes 0 when it fails, so the reset to -1 keeps a
                        // non-numeric value from loading as 0. Text such as -5 parses to a
                        // negative number and is skipped later.
                        if (!int.TryParse(stringvalue, out intvalue)) intvalue = -1;
                        // bool.TryParse writes false when it fails. The reset makes any text other
                        // than true or false, in any case, load as true for Bool entries, so 1 or
                        // yes loads as true.
                        if (!bool.TryParse(stringvalue, out boolvalue)) boolvalue = true;
                        break;
                }
            }

            var param_name = SettingName.Undefined;
            // Enum.TryParse here is case-sensitive and also accepts numeric text. A lower-case
            // name such as writeprdataini is dropped, while a number matching a key in the table
            // is accepted. A missing name attribute leaves paramname null, which TryParse rejects.
            if ((!Enum.TryParse(paramname, out param_name))
                 || (param_name == SettingName.Undefined))
            {
                return;
            }
            ConfigurationParameter configParam;
            // Names that parse to a SettingName with no table entry are ignored.
            if (!_dic_parameters.TryGetValue(param_name, out configParam))
            {
                return;
            }

            switch (configParam.Type)
            {
                case ConfigurationTypeValue.Bool:
                    configParam.SetValue(boolvalue);
                    break;
                case ConfigurationTypeValue.Int32:
                    // Negative values, including the -1 marker, leave the Int32 entry unchanged.
                    // Zero and any other non-negative number are stored as they are, even outside
                    // the ranges the setters enforce.
                    if (intvalue >= 0)
                        configParam.SetValue(intvalue);
                    break;
                case ConfigurationTypeValue.String:
                    configParam.SetValue(stringvalue);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns the factor the millisecond properties apply: they multiply by it on read and
        /// integer-divide by it on write.
        /// </summary>
        private int GetIncreaseConnectionTimeoutValue()
        {
            if (!UsedExtendedConnectionTimeout)
            {
                return IncreaseInTimeoutDefault;
            }
            else
                return IncreaseInTimeout;

        }

        /// <summary>
        /// Writes a key's start value through SetValue, so the entry raises NotifyChanged but skips
        /// range checks and scaling. A key that is not listed, such as Undefined, is left
        /// unchanged. The constants are shared with the table, but the true or false choice per
        /// flag is written separately here and in the table, so a flag's default has to be changed
        /// in both places.
        /// </summary>
        private void SetDefaultValue(SettingName paramID)
        {
            switch (paramID)
            {
                case SettingName.WritePrdataIni:
                case SettingName.WriteInoutCsv:
                case SettingName.WriteRducfgIni:
                case SettingName.WriteHotserverIni:
                case SettingName.WriteEventsIni:
                case SettingName.WriteArchIni:
                case SettingName.WriteAccsrvIni:
                case SettingName.WriteLinkIni:
                case SettingName.WriteGodblessIni:
                case SettingName.WriteSysinit:
                case SettingName.WriteHardwareIni:
                case SettingName.OrderByValueRducfg:
                case SettingName.WriteAddrconvIni:
                case SettingName.AppConfig_IU:
                case SettingName.AppConfig_CEE:
                case SettingName.AppConfig_Teplo:
                case SettingName.AppConfig_TM:
                case SettingName.AppConfig_Other:
                case SettingName.AppConfig_LogAddressSpace:
                case SettingName.AppConfig_Diagnostic:
                case SettingName.AppConfig_SeparateInternalAddresses:
                    SetValue(paramID, TrueDefault);
                    break;
                case SettingName.AppConfig_TuClearEvents:
                case SettingName.AppConfig_DebugCurrentData:
                    SetValue(paramID, FalseDefault);
                    break;
                case SettingName.AppConfig_Language:
                    // LanguageTypeDefault is stored as the int 0. The getter maps it through
                    // LanguageTypeExtensions.ToEnumValue.
                    SetValue(paramID, LanguageTypeDefault);
                    break;
                case SettingName.AppConfig_OscillogramPath:
                    // The path default was computed once at type initialisation, so a reset always
                    // gives the same text for the life of the process.
                    SetValue(paramID, AppConfig_OscillogramPathDefault);
                    break;
                case SettingName.AppConfig_Protocol_IEC60870_T0_MS:
                    SetValue(paramID, AppConfig_Protocol_IEC60870_T0_MS_Default);
                    break;
                case SettingName.AppConfig_Protocol_IEC60870_T1_MS:
                    SetValue(paramID, AppConfig_Protocol_IEC60870_T1_MS_Default);
                    break;
                case SettingName.AppConfig_Protocol_IEC60870_T2_MS:
                    SetValue(paramID, AppConfig_Protocol_IEC60870_T2_MS_Default);
                    break;
                case SettingName.AppConfig_Protocol_IEC60870_T3_MS:
                    SetValue(paramID, AppConfig_Protocol_IEC60870_T3_MS_Default);
                    break;
                case SettingName.AppConfig_Protocol_IEC60870_NumberK:
                    SetValue(paramID, AppConfig_Protocol_IEC60870_NumberK_Default);
                    break;
                case SettingName.AppConfig_Protocol_IEC60870_NumberW:
                    SetValue(paramID, AppConfig_Protocol_IEC60870_NumberW_Default);
                    break;
                case SettingName.AppConfig_Protocol_TCP_Timeout_MS:
                    SetValue(paramID, AppConfig_Protocol_TCP_Timeout_MS_Default);
                    break;
                case SettingName.AppConfig_Protocol_FTP_PortNumber:
                    SetValue(paramID, AppConfig_Protocol_FTP_PortNumber_Default);
                    break;
                case SettingName.AppConfig_Protocol_Telnet_PortNumber:
                    SetValue(paramID, AppConfig_Protocol_Telnet_PortNumber_Default);
                    break;
                case SettingName.AppConfig_LogIEC60870Level:
                    // The level default 1 is stored as an int, matching the cast in the
                    // AppConfig_LogIEC60870Level setter.
                    SetValue(paramID, AppConfig_LogIEC60870Level_Default);
                    break;
                case SettingName.AppConfig_OPCChannelV5_Host:
                    SetValue(paramID, AppConfig_OPCChannelV5_Host_Default);
                    break;
                case SettingName.AppConfig_OPCChannelV5_PortNumber:
                    // Written raw, bypassing IsValidTCPPort, so a reset always succeeds.
                    SetValue(paramID, AppConfig_OPCChannelV5_PortNumber_Default);
                    break;

            }
        }
        #endregion
    }
}
