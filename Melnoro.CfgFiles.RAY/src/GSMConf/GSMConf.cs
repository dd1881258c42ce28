/*
 * Converts the GSM modem settings of a KPR controller model to and from a key=value configuration
 * file under the device directory, and reads the modem's runtime state from a second file.
 * FromModel rebuilds the config from scratch: defaults first, then only the values the model marks
 * as in use, so unused settings are left out of the file. ToModel runs two loads, LoadGSMConf and
 * LoadGSMState. Each falls back to a reset of its part of the model when its file cannot be
 * loaded. Both directions need a controller that passes IsKPRControllerType and SupportGSMModule,
 * and they share the key constants and the IsValidIP and GetTransparentMode helpers.
 */
using System.Collections.Generic;

using Melnoro.Model.KP;
using Melnoro.IKPBasis.Routing;
using Melnoro.IKPBasis.GSM;

using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Strings;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.CfgFiles.RAY.GSMConf
{
    /// <summary>
    /// Has no fields with state, so one instance can serve repeated saves and loads. Every method
    /// works on the controller passed in and on a local IniLinesWrapper.
    /// </summary>
    public class GSMConf
    {
        // Имена параметров.
        // КПРА.
        // Состояние модема.
        private const string GSMEnable = "GSM_ENABLE";
        // Интервал неактивности, после которого рвётся соединение (с) [0-2.5 ч].
        private const string PPPInactiveTime = "PPP_INACTIVE_TIME";

        // Настройки APN.
        // APN первой СИМ карты.
        private const string APN0 = "APN0";
        // Имя пользователя первой сим-карты.
        private const string PPPUserName0 = "PPP_USER_NAME0";
        // Пароль первой сим-карты.
        private const string PPPUserPassword0 = "PPP_USER_PASSWORD0";
        // APN второй СИМ карты.
        private const string APN1 = "APN1";
        // Имя пользователя второй сим-карты.
        private const string PPPUserName1 = "PPP_USER_NAME1";
        // Пароль второй сим-карты.
        private const string PPPUserPassword1 = "PPP_USER_PASSWORD1";

        // Состояние модема.
        private const string SignalLevel = "SIGLEVEL";
        /// <summary>
        /// Runtime-state key, read only from the state file by LoadGSMState.
        /// </summary>
        private const string IMEI = "IMEI";
        // Версия ПО модема.
        private const string Version = "VER";
        // Используемая СИМ карта (1;2).
        private const string SIM = "SIM";
        // IP адрес, полученный модемом.
        private const string IPLocal = "IPLOCAL";

        // Настройки сервера.
        private const string SRVFilterIP1 = "SRV_FILTER_IP1";
        /// <summary>
        /// Filter keys 1 to 8 are written only in Limited server mode. On load, any one holding a
        /// valid address switches the mode to Limited.
        /// </summary>
        private const string SRVFilterIP2 = "SRV_FILTER_IP2";
        private const string SRVFilterIP3 = "SRV_FILTER_IP3";
        private const string SRVFilterIP4 = "SRV_FILTER_IP4";
        private const string SRVFilterIP5 = "SRV_FILTER_IP5";
        private const string SRVFilterIP6 = "SRV_FILTER_IP6";
        private const string SRVFilterIP7 = "SRV_FILTER_IP7";
        private const string SRVFilterIP8 = "SRV_FILTER_IP8";

        /// <summary>
        /// Up to four listening ports. A port of 0 means unused: it is not written, and an all-zero
        /// set loads as ServerMode.Disabled.
        /// </summary>
        private const string SRVPort1 = "SRV_PORT1";
        private const string SRVPort2 = "SRV_PORT2";
        private const string SRVPort3 = "SRV_PORT3";
        private const string SRVPort4 = "SRV_PORT4";

        // Настройки клиента1.
        private const string CLIP1 = "CL_IP1";
        /// <summary>
        /// Each client pair is written only for a client that is not Disabled. On load, the pair
        /// alone decides whether the client is enabled.
        /// </summary>
        private const string CLPORT1 = "CL_PORT1";
        // Настройки клиента2.
        private const string CLIP2 = "CL_IP2";
        /// <summary>
        /// Same rule as client 1.
        /// </summary>
        private const string CLPORT2 = "CL_PORT2";
        // Настройки клиента3.
        private const string CLIP3 = "CL_IP3";
        /// <summary>
        /// Same rule as client 1.
        /// </summary>
        private const string CLPORT3 = "CL_PORT3";
        // Настройки клиента4.
        private const string CLIP4 = "CL_IP4";
        /// <summary>
        /// Same rule as client 1.
        /// </summary>
        private const string CLPORT4 = "CL_PORT4";

        // Транзитные каналы маршрутизации.
        // Тракт 1, слой ПД.
        private const string THCH1SRV = "TCH1_SRV";
        // Тракт 1, слой КД.
        private const string THCH1DEV = "TCH1_DEV";
        // Тракт 2, слой ПД.
        private const string THCH2SRV = "TCH2_SRV";
        // Тракт 2, слой КД.
        private const string THCH2DEV = "TCH2_DEV";

        // Интервал простоя отдельного соединения, по прошествии которого оно будет принудительно переустановлено (с).
        private const string SOCAT_TIMEOUT = "SOCAT_TIMEOUT";

        /// <summary>
        /// Written with a fixed default on every save and never read back into the model.
        /// </summary>
        private const string InitTimeout = "INIT_TIMEOUT";
        /// <summary>
        /// Written with a fixed default on every save and never read back into the model.
        /// </summary>
        private const string SecondSimTimeout = "SECOND_SIM_TIMEOUT";

        // Значения по умолчанию.
        private const uint DefaultInitTimeout = 30;
        /// <summary>
        /// Default for SECOND_SIM_TIMEOUT; it reaches the file only through SaveDefaultValues.
        /// </summary>
        private const uint DefaultSecondSimTimeout = 1200;

        // Пороговый уровень напряжения на внешней GSM антенне.
        private const int DefaultSiglevelThresholdDbm = -90;

        /// <summary>
        /// Converts between model minutes and file seconds for the PPP inactivity interval. A model
        /// value of 5 is saved as 300, and a file value of 90 loads as 1 because integer division
        /// drops the remainder.
        /// </summary>
        private const int SecMin = 60;
        /// <summary>
        /// Marks an address as unset. IsValidIP treats it the same as an empty string, and it is
        /// the fallback when an address key is missing.
        /// </summary>
        private const string defaultIP = "0.0.0.0";
        /// <summary>
        /// Idle-restart interval used both as the read fallback and as the value that FromModel
        /// leaves out of the file, so a model value of 60 produces no SOCAT_TIMEOUT line.
        /// </summary>
        private const int defaultIdleRestart = 60;

        #region FromModel

        /// <summary>
        /// Сохранить в формате КПРА.
        /// </summary>
        /// <param name="kp">Модель КП.</param>
        /// <param name="dir">Путь к устройству.</param>
        /// <returns>Список изменённых файлов.</returns>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            // Filled by IsKPRControllerType. It is used only when that check succeeds.
            ControllerKPR01M CtrlModelKPR;
            // Controllers of another type, or ones without GSM support, get no file. The existing
            // gsm.conf on the device is not touched.
            if (!kp.IsKPRControllerType(out CtrlModelKPR) || !CtrlModelKPR.SupportGSMModule())
            {
                // An empty list tells the caller that nothing was changed.
                return new List<string>();
            }

            // Starts empty. Only the keys written below end up in the saved file.
            IniLinesWrapper iniFile = new IniLinesWrapper();

            // Сохранить параметры по умолчанию.
            SaveDefaultValues(iniFile);

            // Model section that every modem value below is read from.
            var GsmLine = CtrlModelKPR.GSMModule;

            // Включить использование коммуникационного модуля КПВ.
            iniFile.WriteValue(GSMEnable, GsmLine.Active.ToInt());
            // Интервал неактивности, после которого рвётся соединение (с).
            iniFile.WriteValue(PPPInactiveTime, GsmLine.TimeoutIdleRestart * SecMin);

            // Настройки APN первой СИМ карты.
            if (!string.IsNullOrWhiteSpace(GsmLine.SIM1.APN))
                iniFile.WriteValue(APN0, "\"" + GsmLine.SIM1.APN + "\"");

            // Имя пользователя/пароль первой СИМ карты.
            if (!string.IsNullOrWhiteSpace(GsmLine.SIM1.UserName)
                && !string.IsNullOrWhiteSpace(GsmLine.SIM1.Password))
            {
                // The user name is quoted like the APN; the password is written as given. Neither
                // is written unless both are non-blank.
                iniFile.WriteValue(PPPUserName0, "\"" + GsmLine.SIM1.UserName + "\"");
                iniFile.WriteValue(PPPUserPassword0, GsmLine.SIM1.Password);
            }

            // Настройки APN второй СИМ карты.
            if (!string.IsNullOrWhiteSpace(GsmLine.SIM2.APN))
                iniFile.WriteValue(APN1, "\"" + GsmLine.SIM2.APN + "\"");

            // Имя пользователя/пароль второй СИМ карты.
            if (!string.IsNullOrWhiteSpace(GsmLine.SIM2.UserName)
                && !string.IsNullOrWhiteSpace(GsmLine.SIM2.Password))
            {
                // Second-SIM credentials, written under the same both-non-blank rule as the first
                // SIM.
                iniFile.WriteValue(PPPUserName1, "\"" + GsmLine.SIM2.UserName + "\"");
                iniFile.WriteValue(PPPUserPassword1, GsmLine.SIM2.Password);
            }

            // Address filtering applies only in Limited mode. In Enabled mode the ports are still
            // written without filters, which makes the load step read that file back as Enabled.
            if (GsmLine.Server.Mode == ServerMode.Limited)
            {
                // Unset filter slots are skipped rather than written as the placeholder address.
                if (IsValidIP(GsmLine.Server.IPAddress))
                    iniFile.WriteValue(SRVFilterIP1, GsmLine.Server.IPAddress);
                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress2))
                    iniFile.WriteValue(SRVFilterIP2, GsmLine.Server.IPAddress2);
                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress3))
                    iniFile.WriteValue(SRVFilterIP3, GsmLine.Server.IPAddress3);
                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress4))
                    iniFile.WriteValue(SRVFilterIP4, GsmLine.Server.IPAddress4);

                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress5))
                    iniFile.WriteValue(SRVFilterIP5, GsmLine.Server.IPAddress5);
                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress6))
                    iniFile.WriteValue(SRVFilterIP6, GsmLine.Server.IPAddress6);
                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress7))
                    iniFile.WriteValue(SRVFilterIP7, GsmLine.Server.IPAddress7);
                // Same skip rule as filter 1.
                if (IsValidIP(GsmLine.Server.IPAddress8))
                    iniFile.WriteValue(SRVFilterIP8, GsmLine.Server.IPAddress8);
            }

            // Covers both Enabled and Limited modes. A Disabled server writes no ports, so it
            // loads back as Disabled.
            if (GsmLine.Server.Mode != ServerMode.Disabled)
            {
                // Zero ports are skipped, matching the load rule that treats 0 as unused.
                if (GsmLine.Server.TCPIPPort != 0)
                    iniFile.WriteValue(SRVPort1, GsmLine.Server.TCPIPPort);
                // Same zero-port skip as port 1.
                if (GsmLine.Server.TCPIPPort2 != 0)
                    iniFile.WriteValue(SRVPort2, GsmLine.Server.TCPIPPort2);
                // Same zero-port skip as port 1.
                if (GsmLine.Server.TCPIPPort3 != 0)
                    iniFile.WriteValue(SRVPort3, GsmLine.Server.TCPIPPort3);
                // Same zero-port skip as port 1.
                if (GsmLine.Server.TCPIPPort4 != 0)
                    iniFile.WriteValue(SRVPort4, GsmLine.Server.TCPIPPort4);
            }

            // Настройки клиента1.
            if (GsmLine.Client1.Mode != ClientMode.Disabled)
            {
                // Address and port are written independently, so a client with only one valid
                // value saves that value. On load, such a client comes back Disabled.
                if (IsValidIP(GsmLine.Client1.IPAddress))
                    iniFile.WriteValue(CLIP1, GsmLine.Client1.IPAddress);
                // Port 0 is treated as unset and left out.
                if (GsmLine.Client1.TCPIPPort != 0)
                    iniFile.WriteValue(CLPORT1, GsmLine.Client1.TCPIPPort);
            }

            // Настройки клиента2.
            if (GsmLine.Client2.Mode != ClientMode.Disabled)
            {
                // Same per-value rules as client 1.
                if (IsValidIP(GsmLine.Client2.IPAddress))
                    iniFile.WriteValue(CLIP2, GsmLine.Client2.IPAddress);
                // Same zero-port skip as client 1.
                if (GsmLine.Client2.TCPIPPort != 0)
                    iniFile.WriteValue(CLPORT2, GsmLine.Client2.TCPIPPort);
            }

            // Настройки клиента3.
            if (GsmLine.Client3.Mode != ClientMode.Disabled)
            {
                // Same per-value rules as client 1.
                if (IsValidIP(GsmLine.Client3.IPAddress))
                    iniFile.WriteValue(CLIP3, GsmLine.Client3.IPAddress);
                // Same zero-port skip as client 1.
                if (GsmLine.Client3.TCPIPPort != 0)
                    iniFile.WriteValue(CLPORT3, GsmLine.Client3.TCPIPPort);
            }

            // Настройки клиента4.
            if (GsmLine.Client4.Mode != ClientMode.Disabled)
            {
                // Same per-value rules as client 1.
                if (IsValidIP(GsmLine.Client4.IPAddress))
                    iniFile.WriteValue(CLIP4, GsmLine.Client4.IPAddress);
                // Same zero-port skip as client 1.
                if (GsmLine.Client4.TCPIPPort != 0)
                    iniFile.WriteValue(CLPORT4, GsmLine.Client4.TCPIPPort);
            }

            // Transit routing settings are kept in the same file as the modem settings.
            var RouteLine = CtrlModelKPR.Routing;

            // Тракт 1.
            bool isHaveTrans = false;
            // A tract is saved only when both of its sides are enabled. If one side is Disabled,
            // the whole tract is dropped and loads back with both sides Disabled.
            if ((RouteLine.TransparentMode1.ServerInterface != TranspModeCenterInterface.Disabled)
                && (RouteLine.TransparentMode1.DeviceInterface != TranspModeCenterInterface.Disabled))
            {
                // Records that at least one tract is in use, which decides below whether
                // SOCAT_TIMEOUT is worth writing.
                isHaveTrans = true;

                // Converts the model enum to its file token through the string-returning overload.
                string transMode = GetTransparentMode(RouteLine.TransparentMode1.ServerInterface);
                iniFile.WriteValue(THCH1SRV, transMode);

                // Device side of tract 1, converted the same way as the server side.
                transMode = GetTransparentMode(RouteLine.TransparentMode1.DeviceInterface);
                // Stores the device-side token under the tract 1 device key.
                iniFile.WriteValue(THCH1DEV, transMode);
            }

            // Тракт 2.
            if ((RouteLine.TransparentMode2.ServerInterface != TranspModeCenterInterface.Disabled)
                && (RouteLine.TransparentMode2.DeviceInterface != TranspModeCenterInterface.Disabled))
            {
                // Tract 2 also enables the idle-timeout write, independently of tract 1.
                isHaveTrans = true;

                // Server side of tract 2, converted with the same mapping.
                string transMode = GetTransparentMode(RouteLine.TransparentMode2.ServerInterface);
                // Stores the server-side token under the tract 2 server key.
                iniFile.WriteValue(THCH2SRV, transMode);

                // Device side of tract 2, converted with the same mapping.
                transMode = GetTransparentMode(RouteLine.TransparentMode2.DeviceInterface);
                // Stores the device-side token under the tract 2 device key.
                iniFile.WriteValue(THCH2DEV, transMode);
            }

            // Если используется, чтоит сохранить интервал простоя.
            if (isHaveTrans && (RouteLine.PeriodIdleRestart != defaultIdleRestart))
                iniFile.WriteValue(SOCAT_TIMEOUT, RouteLine.PeriodIdleRestart);

            // Путь к конфигурации.
            string pathConfig = dir.CombineWin(@"/KPR/BASE/CFG/gsm.conf");

            // Writes the rebuilt content to the file path built from dir.
            iniFile.SaveFile(pathConfig);

            // Returns the path relative to the device directory, not the combined absolute path.
            return new string[] { @"/KPR/BASE/CFG/gsm.conf" };
        }
        #endregion

        #region ToModel
        /// <summary>
        /// Загрузить из формата КПРА.
        /// </summary>
        /// <param name="kp">Модель КП.</param>
        /// <param name="dir">Путь к устройству.</param>
        /// <returns>Результат загрузки.</returns>
        public bool ToModel(Controller kp, string dir)
        {
            // Filled by IsKPRControllerType. It is used only when that check succeeds.
            ControllerKPR01M CtrlModelKPR;
            // Same controller check as FromModel. On failure the model is left untouched and false
            // is returned.
            if (!kp.IsKPRControllerType(out CtrlModelKPR) || !CtrlModelKPR.SupportGSMModule())
            {
                // Signals that this controller has no GSM settings to load.
                return false;
            }

            // Загрузка конфигурации gsm.conf.
            bool loadConfig = LoadGSMConf(CtrlModelKPR, dir);

            // Загрузка параметров gsm.state.
            bool loadState = LoadGSMState(CtrlModelKPR, dir);

            // Both loads have already run before this test, so a failed config load does not skip
            // the state load.
            return loadConfig && loadState;
        }

        /// <summary>
        /// Сохранить некоторые значения по умолчанию.
        /// </summary>
        private void SaveDefaultValues(IniLinesWrapper iniFile)
        {
            // Writes the init timeout default ahead of the model-driven keys.
            iniFile.WriteValue(InitTimeout, DefaultInitTimeout);
            // Writes the second-SIM timeout default ahead of the model-driven keys.
            iniFile.WriteValue(SecondSimTimeout, DefaultSecondSimTimeout);
            // Uses the same SIGLEVEL key name that LoadGSMState reads from the runtime-state file;
            // here it carries the threshold default.
            iniFile.WriteValue(SignalLevel, DefaultSiglevelThresholdDbm);
        }

        #region gsm.conf

        /// <summary>
        /// Загрузить настройки по умолчанию gsm.conf.
        /// </summary>
        /// <param name="controllerKPR"></param>
        /// <returns></returns>
        private bool LoadDefaultGSMConf(ControllerKPR01M controllerKPR)
        {
            // Only ArgumentNullException is caught and turned into false; any other exception
            // reaches the caller.
            try
            {
                // Section whose every modem setting is reset below.
                var gsmLine = controllerKPR.GSMModule;

                // Reset to values that FromModel would mostly leave out of the file: module off,
                // empty strings, placeholder addresses, zero ports, Disabled modes.
                gsmLine.Active = false;
                // Zero minutes, which FromModel would save as 0 seconds.
                gsmLine.TimeoutIdleRestart = 0;

                // Blank APN and credentials are skipped by FromModel.
                gsmLine.SIM1.APN = string.Empty;
                gsmLine.SIM1.UserName = string.Empty;
                gsmLine.SIM1.Password = string.Empty;

                // Second SIM gets the same blank reset as the first.
                gsmLine.SIM2.APN = string.Empty;
                gsmLine.SIM2.UserName = string.Empty;
                gsmLine.SIM2.Password = string.Empty;

                // All eight filter slots are set to the placeholder, so IsValidIP reports none of
                // them.
                gsmLine.Server.IPAddress = defaultIP;
                gsmLine.Server.IPAddress2 = defaultIP;
                gsmLine.Server.IPAddress3 = defaultIP;
                gsmLine.Server.IPAddress4 = defaultIP;
                gsmLine.Server.IPAddress5 = defaultIP;
                gsmLine.Server.IPAddress6 = defaultIP;
                gsmLine.Server.IPAddress7 = defaultIP;
                gsmLine.Server.IPAddress8 = defaultIP;

                // Zero ports are treated as unused throughout this class.
                gsmLine.Server.TCPIPPort = 0;
                gsmLine.Server.TCPIPPort2 = 0;
                gsmLine.Server.TCPIPPort3 = 0;
                gsmLine.Server.TCPIPPort4 = 0;

                // Matches what LoadGSMConf would derive from all-zero ports.
                gsmLine.Server.Mode = ServerMode.Disabled;

                // Each client is reset to placeholder address, port 0 and Disabled, the same state
                // LoadGSMConf derives for a missing pair.
                gsmLine.Client1.IPAddress = defaultIP;
                gsmLine.Client1.TCPIPPort = 0;
                gsmLine.Client1.Mode = ClientMode.Disabled;

                // Same client reset as client 1.
                gsmLine.Client2.IPAddress = defaultIP;
                gsmLine.Client2.TCPIPPort = 0;
                gsmLine.Client2.Mode = ClientMode.Disabled;

                // Same client reset as client 1.
                gsmLine.Client3.IPAddress = defaultIP;
                gsmLine.Client3.TCPIPPort = 0;
                gsmLine.Client3.Mode = ClientMode.Disabled;

                // Same client reset as client 1.
                gsmLine.Client4.IPAddress = defaultIP;
                gsmLine.Client4.TCPIPPort = 0;
                gsmLine.Client4.Mode = ClientMode.Disabled;

                // Routing section whose transit tracts are reset below.
                var routeLine = controllerKPR.Routing;

                // Транзит.
                routeLine.TransparentMode1.ServerInterface = TranspModeCenterInterface.Disabled;
                // Device side of tract 1 is disabled along with its server side.
                routeLine.TransparentMode1.DeviceInterface = TranspModeCenterInterface.Disabled;

                // Tract 2 is reset on both sides the same way.
                routeLine.TransparentMode2.ServerInterface = TranspModeCenterInterface.Disabled;
                // Device side of tract 2 is disabled along with its server side.
                routeLine.TransparentMode2.DeviceInterface = TranspModeCenterInterface.Disabled;

                // Same value LoadGSMConf uses when SOCAT_TIMEOUT is missing.
                routeLine.PeriodIdleRestart = defaultIdleRestart;

            }
            catch (System.ArgumentNullException)
            {
                // A null encountered while resetting makes the load report failure.
                return false;
            }

            // Reached after a full reset; ToModel sees a successful load.
            return true;
        }

        /// <summary>
        /// Загрузить настройки из gsm.conf.
        /// </summary>
        /// <param name="controllerKPR"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private bool LoadGSMConf(ControllerKPR01M controllerKPR, string dir)
        {
            // Путь к конфигурационному файлу.
            string pathConfig = dir.CombineWin(@"/KPR/BASE/CFG/gsm.conf");

            // A fresh wrapper that holds only what LoadFile reads.
            var iniFile = new IniLinesWrapper();
            // A false result means the file could not be loaded.
            bool loadFile = iniFile.LoadFile(pathConfig);
            // Without a readable file the model is reset, so values from an earlier load do not
            // linger.
            if (!loadFile)
            {
                // По умолчанию всё не используется.
                return LoadDefaultGSMConf(controllerKPR);
            }

            // The GSM section is filled in place from the file values below.
            var gsmLine = controllerKPR.GSMModule;

            // Использование коммуникационного модуля КПВ.
            int gsmEnable = iniFile.ReadValue(GSMEnable, 0);
            // Интервал неактивности после которого обрывать PPP.
            int ppIdleRestart = iniFile.ReadValue(PPPInactiveTime, 0);

            // Через какое время, переподключать ip.
            gsmLine.Active = gsmEnable == 1;
            // Seconds in the file become whole minutes in the model; see SecMin for the rounding.
            gsmLine.TimeoutIdleRestart = ppIdleRestart / SecMin;

            // Настройки APN первой СИМ карты.
            gsmLine.SIM1.APN = iniFile.ReadValue(APN0, string.Empty);
            // Values are stored exactly as read, including any quotes the reader leaves in place.
            gsmLine.SIM1.UserName = iniFile.ReadValue(PPPUserName0, string.Empty);
            gsmLine.SIM1.Password = iniFile.ReadValue(PPPUserPassword0, string.Empty);

            // Настройки APN второй СИМ карты.
            gsmLine.SIM2.APN = iniFile.ReadValue(APN1, string.Empty);
            // Second-SIM credentials are read the same way.
            gsmLine.SIM2.UserName = iniFile.ReadValue(PPPUserName1, string.Empty);
            gsmLine.SIM2.Password = iniFile.ReadValue(PPPUserPassword1, string.Empty);

            // Missing filter keys fall back to the placeholder, which the mode test below treats
            // as absent.
            gsmLine.Server.IPAddress = iniFile.ReadValue(SRVFilterIP1, defaultIP);
            gsmLine.Server.IPAddress2 = iniFile.ReadValue(SRVFilterIP2, defaultIP);
            gsmLine.Server.IPAddress3 = iniFile.ReadValue(SRVFilterIP3, defaultIP);
            gsmLine.Server.IPAddress4 = iniFile.ReadValue(SRVFilterIP4, defaultIP);

            // Filters 5 to 8 follow the same fallback as 1 to 4.
            gsmLine.Server.IPAddress5 = iniFile.ReadValue(SRVFilterIP5, defaultIP);
            gsmLine.Server.IPAddress6 = iniFile.ReadValue(SRVFilterIP6, defaultIP);
            gsmLine.Server.IPAddress7 = iniFile.ReadValue(SRVFilterIP7, defaultIP);
            gsmLine.Server.IPAddress8 = iniFile.ReadValue(SRVFilterIP8, defaultIP);

            // Ports are read as unsigned integers with 0 as the missing value.
            gsmLine.Server.TCPIPPort = iniFile.ReadValue<uint>(SRVPort1, 0);
            gsmLine.Server.TCPIPPort2 = iniFile.ReadValue<uint>(SRVPort2, 0);
            gsmLine.Server.TCPIPPort3 = iniFile.ReadValue<uint>(SRVPort3, 0);
            gsmLine.Server.TCPIPPort4 = iniFile.ReadValue<uint>(SRVPort4, 0);

            // Server mode is derived, not stored. With all ports 0 it is Disabled whatever the
            // filters hold.
            bool isExistServerPorts = ((gsmLine.Server.TCPIPPort != 0) ||
                                       (gsmLine.Server.TCPIPPort2 != 0) ||
                                       (gsmLine.Server.TCPIPPort3 != 0) ||
                                       (gsmLine.Server.TCPIPPort4 != 0));

            // Если указаны IP в конфигурации, то нужен доступ только с этих IP адресов.
            bool isExistIP = (IsValidIP(gsmLine.Server.IPAddress) ||
                              IsValidIP(gsmLine.Server.IPAddress2) ||
                              IsValidIP(gsmLine.Server.IPAddress3) ||
                              IsValidIP(gsmLine.Server.IPAddress4) ||
                              IsValidIP(gsmLine.Server.IPAddress5) ||
                              IsValidIP(gsmLine.Server.IPAddress6) ||
                              IsValidIP(gsmLine.Server.IPAddress7) ||
                              IsValidIP(gsmLine.Server.IPAddress8));

            // Written through controllerKPR.GSMModule, the same section that gsmLine points to.
            controllerKPR.GSMModule.Server.Mode = isExistServerPorts ?
                                                      (isExistIP ?
                                                          ServerMode.Limited : ServerMode.Enabled) :
                                                   ServerMode.Disabled;

            // Настройки клиентов.
            gsmLine.Client1.IPAddress = iniFile.ReadValue(CLIP1, defaultIP);
            // Client port, read as unsigned with 0 as the missing value.
            gsmLine.Client1.TCPIPPort = iniFile.ReadValue<uint>(CLPORT1, 0);
            // Выключен, если IP = 0.0.0.0 или Port = 0/
            gsmLine.Client1.Mode = ((gsmLine.Client1.TCPIPPort != 0) && IsValidIP(gsmLine.Client1.IPAddress))
                                        ? ClientMode.ToCommutationServer1
                                        : ClientMode.Disabled;

            // Client 2 uses the same read and mode rule as client 1.
            gsmLine.Client2.IPAddress = iniFile.ReadValue(CLIP2, defaultIP);
            // Client 2 port, read with 0 as the missing value.
            gsmLine.Client2.TCPIPPort = iniFile.ReadValue<uint>(CLPORT2, 0);
            // Enabled only when the port is non-zero and the address valid, as for client 1.
            gsmLine.Client2.Mode = ((gsmLine.Client2.TCPIPPort != 0) && IsValidIP(gsmLine.Client2.IPAddress))
                                        ? ClientMode.ToCommutationServer1
                                        : ClientMode.Disabled; ;

            // Client 3 uses the same read and mode rule as client 1.
            gsmLine.Client3.IPAddress = iniFile.ReadValue(CLIP3, defaultIP);
            // Client 3 port, read with 0 as the missing value.
            gsmLine.Client3.TCPIPPort =  iniFile.ReadValue<uint>(CLPORT3, 0);
            // Enabled only when the port is non-zero and the address valid, as for client 1.
            gsmLine.Client3.Mode = ((gsmLine.Client3.TCPIPPort != 0) && IsValidIP(gsmLine.Client3.IPAddress))
                                        ? ClientMode.ToCommutationServer1
                                        : ClientMode.Disabled;

            // Client 4 uses the same read and mode rule as client 1.
            gsmLine.Client4.IPAddress = iniFile.ReadValue(CLIP4, defaultIP);
            // Client 4 port, read with 0 as the missing value.
            gsmLine.Client4.TCPIPPort = iniFile.ReadValue<uint>(CLPORT4, 0);
            // Enabled only when the port is non-zero and the address valid, as for client 1.
            gsmLine.Client4.Mode = ((gsmLine.Client4.TCPIPPort != 0) && IsValidIP(gsmLine.Client4.IPAddress))
                                        ? ClientMode.ToCommutationServer1
                                        : ClientMode.Disabled;

            // Transit tracts and their idle interval are loaded into the routing section.
            var routeLine = controllerKPR.Routing;

            // Транзит.
            string mode = iniFile.ReadValue(THCH1SRV, string.Empty);
            // Unknown tokens also become Disabled rather than raising an error.
            routeLine.TransparentMode1.ServerInterface = GetTransparentMode(mode);

            // Device side of tract 1, parsed on its own.
            mode = iniFile.ReadValue(THCH1DEV, string.Empty);
            // Missing or unknown device token gives Disabled.
            routeLine.TransparentMode1.DeviceInterface = GetTransparentMode(mode);

            // Server side of tract 2.
            mode = iniFile.ReadValue(THCH2SRV, string.Empty);
            // Missing or unknown server token gives Disabled.
            routeLine.TransparentMode2.ServerInterface = GetTransparentMode(mode);

            // Device side of tract 2.
            mode = iniFile.ReadValue(THCH2DEV, string.Empty);
            // Missing or unknown device token gives Disabled.
            routeLine.TransparentMode2.DeviceInterface = GetTransparentMode(mode);

            // Интервал простоя отдельного соединения.
            int idleRestart = iniFile.ReadValue(SOCAT_TIMEOUT, defaultIdleRestart);
            // Stored as read, in seconds.
            routeLine.PeriodIdleRestart = idleRestart;

            // Success once the file was read; individual missing keys fall back to defaults.
            return true;
        }

        /// <summary>
        /// Перевод из конфигурационного значения в модель.
        /// </summary>
        /// <param name="transparentMode"></param>
        /// <returns></returns>
        private TranspModeCenterInterface GetTransparentMode(string transparentMode)
        {
            // Exact, case-sensitive match of the file token. It is the inverse of the
            // enum-to-string overload below.
            switch (transparentMode)
            {
                // Server-side Ethernet tokens map to the EthernetClient values.
                case "NET_S1":
                    return TranspModeCenterInterface.EthernetClientS1;
                case "NET_S2":
                    return TranspModeCenterInterface.EthernetClientS2;
                case "NET_S3":
                    return TranspModeCenterInterface.EthernetClientS3;
                case "NET_S4":
                    return TranspModeCenterInterface.EthernetClientS4;
                // Client-side network tokens map to the NetSocketClient values.
                case "NET_C1":
                    return TranspModeCenterInterface.NetSocketClient1;
                case "NET_C2":
                    return TranspModeCenterInterface.NetSocketClient2;
                case "NET_C3":
                    return TranspModeCenterInterface.NetSocketClient3;
                case "NET_C4":
                    return TranspModeCenterInterface.NetSocketClient4;
                // Serial line tokens map to the SerialPortClient values.
                case "RS485-1":
                    return TranspModeCenterInterface.SerialPortClient1;
                case "RS485-2":
                    return TranspModeCenterInterface.SerialPortClient2;
                case "RS485-3":
                    return TranspModeCenterInterface.SerialPortClient3;
                // Empty, missing or unknown tokens all map to Disabled.
                default:
                    // Disabled is what the tract check in FromModel tests against.
                    return TranspModeCenterInterface.Disabled;
            }
        }

        /// <summary>
        /// Перевод из модели в конфигурационное значение.
        /// </summary>
        /// <param name="transparentMode"></param>
        /// <returns></returns>
        private string GetTransparentMode(TranspModeCenterInterface transparentMode)
        {
            // Covers the same eleven values as the string overload, so any of them round-trips
            // through the file unchanged.
            switch (transparentMode)
            {
                // Ethernet values map back to the NET_S tokens.
                case TranspModeCenterInterface.EthernetClientS1:
                    return "NET_S1";
                case TranspModeCenterInterface.EthernetClientS2:
                    return "NET_S2";
                case TranspModeCenterInterface.EthernetClientS3:
                    return "NET_S3";
                case TranspModeCenterInterface.EthernetClientS4:
                    return "NET_S4";
                // Socket client values map back to the NET_C tokens.
                case TranspModeCenterInterface.NetSocketClient1:
                    return "NET_C1";
                case TranspModeCenterInterface.NetSocketClient2:
                    return "NET_C2";
                case TranspModeCenterInterface.NetSocketClient3:
                    return "NET_C3";
                case TranspModeCenterInterface.NetSocketClient4:
                    return "NET_C4";
                // Serial values map back to the RS485 tokens.
                case TranspModeCenterInterface.SerialPortClient1:
                    return "RS485-1";
                case TranspModeCenterInterface.SerialPortClient2:
                    return "RS485-2";
                case TranspModeCenterInterface.SerialPortClient3:
                    return "RS485-3";
                // Disabled and any value not listed map to an empty string.
                default:
                    // FromModel never writes this result, because it calls this overload only for
                    // sides that are not Disabled.
                    return string.Empty;
            }
        }

        #endregion

        #region gsm.state

        /// <summary>
        /// Загрузить состояние по умолчанию.
        /// </summary>
        /// <param name="controllerKPR"></param>
        /// <returns></returns>
        private bool LoadDefaultGSMState(ControllerKPR01M controllerKPR)
        {
            // Only ArgumentNullException is caught and turned into false; any other exception
            // reaches the caller.
            try
            {
                // State values are cleared so that readings from an earlier load are not shown.
                controllerKPR.GSMModule.SignalLevel = 0;
                // IMEI is cleared to an empty string.
                controllerKPR.GSMModule.IMEI = string.Empty;
                // Modem software version is cleared to an empty string.
                controllerKPR.GSMModule.SoftwareVersion = string.Empty;
                // Modem IP address is cleared to an empty string.
                controllerKPR.GSMModule.IPAddressSIM = string.Empty;
                // SIM number 0 stands for no SIM reported.
                controllerKPR.GSMModule.NumberSIM = 0;
            }
            catch (System.ArgumentNullException)
            {
                // A null encountered while resetting makes the load report failure.
                return false;
            }

            // Reached after a full reset of the state values.
            return true;
        }

        /// <summary>
        /// Загрузить состояние gsm.state.
        /// </summary>
        /// <param name="controllerKPR"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private bool LoadGSMState(ControllerKPR01M controllerKPR, string dir)
        {
            // Путь к конфигурационному файлу.
            string pathConfig = dir.CombineWin(@"/var/run/ppp_info");

            // A fresh wrapper that holds only what LoadFile reads from the state file.
            var iniFile = new IniLinesWrapper();
            // The state is read from /var/run/ppp_info under dir, not from gsm.conf.
            bool loadFile = iniFile.LoadFile(pathConfig);
            // A missing or unreadable state file is treated as no state.
            if (!loadFile)
            {
                // Resets the state fields to zero and empty values and returns their result.
                return LoadDefaultGSMState(controllerKPR);
            }

            // Сигнал.
            controllerKPR.GSMModule.SignalLevel = iniFile.ReadValue(SignalLevel, 0);
            // Missing keys fall back to empty strings or 0, the same values the default reset
            // uses.
            controllerKPR.GSMModule.IMEI = iniFile.ReadValue(IMEI, string.Empty);
            controllerKPR.GSMModule.SoftwareVersion = iniFile.ReadValue(Version, string.Empty);
            controllerKPR.GSMModule.IPAddressSIM = iniFile.ReadValue(IPLocal, string.Empty);
            // Read as an integer, with 0 when the key is missing.
            controllerKPR.GSMModule.NumberSIM = iniFile.ReadValue(SIM, 0);

            // Success once the file was read; individual missing keys fall back to defaults.
            return true;
        }

        #endregion

        /// <summary>
        /// Accepts any string that is not empty and not the placeholder, without parsing it as an
        /// address.
        /// </summary>
        private bool IsValidIP(string ipAddr)
        {
            // Null and empty strings count as invalid, and so does the placeholder address.
            return !string.IsNullOrEmpty(ipAddr) && (ipAddr != defaultIP);
        }

        #endregion
    }
}
