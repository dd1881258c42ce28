/*
 * Writes and reads TM/hotserver.ini, the hot-reserve settings held in the controller's
 * HotReserveConfig. Both directions first ask HotReserveAvailable for that config; without it,
 * FromModel produces no file and ToModel returns false. The LOG, MAIN and TIMERS sections carry
 * the log levels, the two LAN addresses, the serial port, ControlPU and the channel detect
 * timeout. Per-center PrioCH keys store each center's MonitorConnection by section number.
 */
using System.Collections.Generic;
using System.Linq;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.HotserverIni
{
    public class HotserverIni
    {
        #region Задание файла конфигурации резервирования  hotserver.ini
        private const string Hotserver = "Hotserver";
        private const string State = "State";
        private const string ControlPU = "ControlPU";
        private const string RS232_PORT = "RS232_PORT";
        private const string ChannelsDetect = "ChannelsDetect";
        private const string LAN_IP_MP1 = "LAN_IP_MP1";
        private const string LAN_IP_MP2 = "LAN_IP_MP2";
        private const string SectionLog = "LOG";
        private const string SectionMain = "MAIN";
        private const string SectionTimers = "TIMERS";
        /// <summary>
        /// Выбираем по настройке какой канал первый
        /// </summary>
        private const string PriorityChannel = "PrioCH";
        /// <summary>
        /// Only section numbers 0 to 7 get a PrioCH key, and the same bound is checked when writing
        /// and when reading.
        /// </summary>
        private const int PriorityChannelCount = 8;
        #endregion


        /// <summary>
        /// Заполнение данными
        /// </summary>
        /// <returns>список файлов с данными(ini/cfg)</returns>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            HotReserveConfig config;
            // The config comes out of this check, so nothing below runs for a controller without
            // hot reserve.
            if (kp.HotReserveAvailable(out config))
            {
                NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл /TM/hotserver.ini");
                IniWrapper ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/hotserver.ini"), IniWrapper.TypeSort.None);
                //заполняем
                ini.WriteValue(SectionLog, "Path", kp.Log.Path);
                //уровни сох. логов
                ini.WriteValue(SectionLog, "Manager", config.LogHotserver);
                // Manager and Hotserver both take LogHotserver, and the four LAN/RS client and
                // server keys share LogHotserverChans.
                ini.WriteValue(SectionLog, Hotserver, config.LogHotserver);
                ini.WriteValue(SectionLog, State, config.LogState);
                ini.WriteValue(SectionLog, "LANclient", config.LogHotserverChans);
                ini.WriteValue(SectionLog, "LANserver", config.LogHotserverChans);
                ini.WriteValue(SectionLog, "RSclient", config.LogHotserverChans);
                ini.WriteValue(SectionLog, "RSserver", config.LogHotserverChans);
                ini.WriteValue(SectionLog, "Receive", config.LogHotserverRecieve);
                ini.WriteValue(SectionLog, "Sender", config.LogHotserverMsg);
                ini.WriteValue(SectionMain, LAN_IP_MP1, config.IP_MP1);
                ini.WriteValue(SectionMain, LAN_IP_MP2, config.IP_MP2);
                ini.WriteValue(SectionMain, RS232_PORT, config.RS232.Number());
                ini.WriteValue(SectionMain, ControlPU, config.ControlPU, true);
                // The model keeps the timeout in whole units and the file in thousandths: 5 is
                // written as 5000. ToModel divides by 1000 with integer truncation, so 1500 reads
                // back as 1.
                ini.WriteValue(SectionTimers, ChannelsDetect, (config.TimeoutChannelsDetect * 1000));
                //опрашиваем каждый ПУ-SectionMain поле PriorityChannel  с номером секции
                //PriorityChannel0,PriorityChannel1...
                var channelspu = kp.Channels.Centers;
                foreach (var channel in channelspu)
                {
                    if (channel.NumberSection < PriorityChannelCount && channel.NumberSection >= 0)
                    {
                        // The key name is PrioCH plus the section number; for example, section 3
                        // writes PrioCH3 with that channel's MonitorConnection.
                        ini.WriteValue(SectionMain, PriorityChannel + channel.NumberSection, channel.MonitorConnection);
                    }
                }
                ini.SaveFile();
                return new[] { "/TM/hotserver.ini" };
            }
            // Without hot reserve there is no file, so the caller gets an empty list.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Заполнение основной модели из файлов конфигурации
        /// </summary>
        /// <returns>получилось\нет заполнить</returns>
        public bool ToModel(Controller kp, string dir)
        {
            HotReserveConfig config;
            // Without hot reserve there is no config to fill, so nothing is read.
            if (!kp.HotReserveAvailable(out config))
            {
                return false;
            }
            IniWrapper ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/hotserver.ini"), IniWrapper.TypeSort.None);
            if (!ini.LoadFile())
            {
                return false;//неудача чтения файла буфера и т.д.
            }
            // Of the LOG keys, only Hotserver and State are read back; the other log levels
            // written by FromModel keep their current config values.
            config.LogHotserver = ini.ReadValue(SectionLog, Hotserver, 500);
            config.LogState = ini.ReadValue(SectionLog, State, 500);
            config.IP_MP1 = ini.ReadValue(SectionMain, LAN_IP_MP1, "10.12.0.1");
            config.IP_MP2 = ini.ReadValue(SectionMain, LAN_IP_MP2, "10.12.0.2");
            // The file stores a plain port number, and the enum value is that number plus 200: a
            // missing key gives 1, which becomes 201.
            config.RS232 = (KP_Interface)(200 + ini.ReadValue(SectionMain, RS232_PORT, 1));
            config.ControlPU = ini.ReadValue(SectionMain, ControlPU, true);
            config.TimeoutChannelsDetect = ini.ReadValue(SectionTimers, ChannelsDetect, 1000) / 1000;
            var channelspu = kp.Channels.Centers;
            foreach (var channel in channelspu)
            {
                if (channel.NumberSection < PriorityChannelCount && channel.NumberSection >= 0)
                {
                    // Only the value 1 sets monitoring; 0, a missing key or any other number
                    // clears it. Centers outside sections 0 to 7 are left unchanged.
                    channel.MonitorConnection = ini.ReadValue(SectionMain, PriorityChannel + channel.NumberSection, 0) == 1;
                }
            }
            return true;
        }
    }
}
