/*
 * Presents one clock-correction journal record as display strings. The record is treated either as
 * a controller record or as a module record, depending on bit 0x8000 of its address (IsKp).
 * Controller records read the Kp sub-record. Module records read the Cee sub-record and the
 * pointer fields. For controller records, the module-specific time columns show "---". Event type,
 * source and range are unpacked from bit fields inside these sub-records.
 */
using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Journals.Utils;
using System;

namespace Melnoro.CfgFiles.Common.Journals.Wrappers
{
    /// <summary>
    /// Запись журнала корректировки часов для отображения
    /// </summary>
    public class IvkeTdiff
    {
        IvkeCorrTimeItem item;
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="item"></param>
        public IvkeTdiff(IvkeCorrTimeItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// This is the same bit that DeviceType checks with "&gt;= 0x8000". The resulting flag
        /// decides which sub-record every property below may read.
        /// </summary>
        bool IsKp { get { return (item.Address & 0x8000) > 0; } }

        /// <summary>
        /// Устройство
        /// </summary>
        public string Device { get { return DeviceType.DeficeTypeToString((IvkeTypesDevice)item.Address); } }
        /// <summary>
        /// Время
        /// </summary>
        public string Time { get { return TimeX.Parse4b(item.TimeOld).ToString("yyyy.MM.dd HH:mm:ss.fff"); } }
        /// <summary>
        /// Дельта
        /// </summary>
        public string Delta { get { return string.Format("{0}", (TimeX.Parse4b(item.TimeNew) - TimeX.Parse4b(item.TimeOld)).TotalMilliseconds); } }
        /// <summary>
        /// Время в модуле или контроллере
        /// </summary>
        public string TimeCEE { get { return IsKp ? "---" : TimeX.Parse4b(item.Cee.TimeCee).ToString("yyyy.MM.dd HH:mm:ss.fff"); } }
        /// <summary>
        /// Время в контроллере
        /// </summary>
        public string TimeKP { get { return IsKp ? "---" : TimeX.Parse4b(item.Cee.TimeMark).ToString("yyyy.MM.dd HH:mm:ss.fff"); } }
        /// <summary>
        /// Разница по времени контроллер-модуль
        /// </summary>
        public string DeltaKP_CEE { get { return IsKp ? "---" : string.Format("{0}", (TimeX.Parse4b(item.Cee.TimeMark) - TimeX.Parse4b(item.Cee.TimeCee)).TotalMilliseconds); } }
        /// <summary>
        /// Тип события
        /// </summary>
        public string EventType
        {
            get
            {
                // Bits 10 to 13 of TimeOldPtr hold the mode. For example, 0x0C00 >> 10 = 3, which
                // gives "Мягкая корректировка". Values 8 to 15 are shown as "Режим N".
                int eventType = (item.TimeOldPtr >> 10) & 0x0F;
                string[] eventTypes = {"Корректировка", "Установка",
                                          "Корректор хода часов",
                                          "Мягкая корректировка",
                                          "Отложеная корректировка",
                                          "Повторная запись",
                                          "Глобальная корректировка",
                                          "Глобальная установка"};
                string[] formats = {"UnixTime (4 байта)", "UnixTime + мс (1/256)", "СР56Время2а", "мс"};
                if (IsKp)
                {
                    // For controller records, the time format sits in bits 6 and 7 of Chann, so it
                    // can only be 0 to 3.
                    int format = (item.Kp.Chann >> 6) & 0x03;
                    string etype = eventType < 8 ? eventTypes[eventType] : string.Format("Режим {0}", eventType);
                    string fmt = format < 4 ? formats[format] : string.Format("Формат {0}", format);
                    return etype + " " + fmt;
                }
                // Bit 10 of TimeCeePtr selects the destination text: 1 means the hour array, 0
                // means the controller time.
                int toCee = (item.Cee.TimeCeePtr >> 10) & 0x01;
                // Mode 5 is shown alone, without a destination suffix.
                if (eventType == 5)
                    return eventTypes[eventType];
                else
                {
                    string gener = eventType < 8 ? eventTypes[eventType] : string.Format("Режим {0}", eventType);
                    string dest = toCee == 1 ? "к часовому массиву" : "к времени КП";
                    return gener + " " + dest;
                }
            }
        }
        /// <summary>
        /// Источник события
        /// </summary>
        public string EventSource
        {
            get
            {
                if (IsKp)
                {
                    // Bits 0 to 2 of Chann hold the channel the record came from, and bits 3 to 5
                    // hold the active channel. For example, Chann = 0x09 gives 1 and 1, so the
                    // text is "Основной".
                    int thisChan = item.Kp.Chann & 0x07;
                    int activeChan = (item.Kp.Chann >> 3) & 0x07;
                    // Sources 0x4001 to 0x7008 are channels and are printed in hex. Other values
                    // go through the fixed table below, and unknown codes are also printed in hex.
                    if (item.Kp.Source >= 0x4001 && item.Kp.Source <= 0x7008)
                    {
                        string chan = (thisChan == activeChan) ? "Основной" : "Резервный";
                        return chan + string.Format(" канал #К{0} [{1}]", thisChan, item.Kp.Source.ToString("X"));
                    }
                    switch (item.Kp.Source)
                    {
                        case 0x2000: return "Неизвестный источник";
                        case 0x2001: return "Клавиатура УСПД";
                        case 0x2002: return "Самокоррекция во включенном состоянии";
                        case 0x2003: return "Самокоррекция после выключения";
                        case 0x2004: return "Конфигуратор";
                        case 0x2005: return "Горячее резервирование";
                        case 0x3001: return "Радиочасы";
                        case 0x8001: return "NTP клиент";
                        default: return "Неизвестный источник " + item.Kp.Source.ToString("X");
                    }
                }
                // For modules, bits 10 to 13 of TimeNewPtr index the sources table. Values 6 to 15
                // are shown as "Источник N".
                int source = (item.TimeNewPtr >> 10) & 0x0F;
                string[] sources = { "Текущая", "Из журнала", "Из центра", "Тестирование", "С клавиатуры", "GPS приемник" };
                if(source >= 6)
                    return string.Format("Источник {0}", source);
                return sources[source];
            }
        }
        /// <summary>
        /// Диапазон
        /// </summary>
        public string Range
            {
                get
                {
                    // Controller records show only SyncEventDelta in milliseconds.
                    if (IsKp)
                        return string.Format("{0} мс.", item.Kp.SyncEventDelta);
                    // CorrPtr packs the allowed window as follows: bits 0-4 hold the start hour,
                    // 5-10 the start minute, 11-15 the end hour and 16-21 the end minute. For
                    // example, 9154 = 2 | 30<<5 | 4<<11, which gives "2:30:00 - 4:0:00". Minutes
                    // are not zero-padded.
                    uint minH = item.Cee.CorrPtr & 0x1F;
                    uint minM = (item.Cee.CorrPtr >> 5) & 0x3F;
                    uint maxH = (item.Cee.CorrPtr >> 11) & 0x1F;
                    uint maxM = (item.Cee.CorrPtr >> 16) & 0x3F;
                    return string.Format("{0}:{1}:00 - {2}:{3}:00", minH, minM, maxH, maxM);
                }
            }
    }
}
