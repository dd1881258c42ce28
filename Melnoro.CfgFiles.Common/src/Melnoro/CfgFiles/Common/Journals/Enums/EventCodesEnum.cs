/*
 * Turns numeric codes from controller journals into Russian description strings by indexing fixed
 * string tables. Every lookup checks bounds and returns an empty string for codes outside its
 * table. Self-diagnostic codes are first matched against code ranges: peripheral errors, files not
 * created and files not found. Within those ranges, one code per range formats its text from a
 * packed additional value. The Get methods convert raw integers to the enum types and fall back to
 * an undefined member when the number is not a defined enum value.
 */
using System.Linq;
using Melnoro.CfgFiles.Common.Journals.Strings;

namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    /// <summary>
    /// расширение для EventCodes
    /// </summary>
    public static class EventCodesExtensions
    {
        #region Functions

        /// <summary>
        /// Преобразование кода протокола
        /// </summary>
        /// <param name="code">код</param>
        /// <returns>строковое описание протокола</returns>
        public static string ToString(proto code)
        {
            // Indexes ProtoStr directly, so the enum number must equal the position in that
            // 3-entry table.
            int codeToInt = (int)code;

            // Negative or too-large values give an empty string rather than an exception.
            if (codeToInt < 0 || codeToInt >= ProtoStr.Length)
                return string.Empty;

            return ProtoStr[codeToInt];
        }

        /// <summary>
        /// описание события ТУ
        /// </summary>
        public static string ToString(EventKPTUCodes code)
        {
            int codeToInt = (int)code;
            // KpEventTUStr has 8 entries. Codes 0–7 map straight to their position, and index 7
            // (the last entry) is also used for code 200.
            int indKpTu = KpEventTUStr.Length;
            int indTuMan = KpEventTUStr.Length - 1;

            if (codeToInt >= 0 && codeToInt < indKpTu)
                return KpEventTUStr[codeToInt];

            // Code 200 lies outside the direct range but reuses the final "command executed
            // successfully" text.
            if (codeToInt == 200)
                return KpEventTUStr[indTuMan];


            return string.Empty;
        }

        /// <summary>
        /// Описание событий с расширением ЕВ65
        /// @(Клав2_Расшир) @(Клав3_Расшир)
        /// </summary>
        public static string ToString(EventKPTUSourceEvent code)
        {
            int codeToInt = (int)code;

            // Codes 0–9 cover the eight ИВК communication channels, then the configurator and the
            // controller.
            if (codeToInt >= 0 && codeToInt < EventKPTUSourceEventStr.Length)
                return EventKPTUSourceEventStr[codeToInt];

            return string.Empty;
        }

        /// <summary>
        /// расширенное описание события
        /// </summary>
        public static string ToString(EventKPCodes code)
        {
            // Shares the KpEventStr table with the EventCodes and self-diagnostic overloads, so
            // the enum values must line up with its positions.
            int codeToInt = (int)code;

            if (codeToInt >= 0 && codeToInt < KpEventStr.Length)
                return KpEventStr[codeToInt];

            return string.Empty;
        }

        /// <summary>
        /// расширенное описание события
        /// </summary>
        public static string ToString(EventSelfDiagCodes code, int additionalValue)
        {
            int codeToInt = (int)code;
            // Only codes 264 and 266 take the peripheral table, at offset code − 256.
            bool isUsartTu = codeToInt == 264 || codeToInt == 266;

            if (isUsartTu)
            {
                // For example, 264 gives offset 8 and 266 gives offset 10, both inside the
                // 15-entry str_peripheral_code.
                int offset = codeToInt - 256;

                if (offset < str_peripheral_code.Length)
                    return str_peripheral_code[offset];
            }

            // Codes 1088–1093 map to offsets 0–5 in str_notcreate_code.
            if (codeToInt >= 1088 && codeToInt < 1094)
            {
                int offset = codeToInt - 1088;

                if (code == EventSelfDiagCodes.err_notcreate_events)
                {
                    // The additional value is packed. Bits above the low four, plus one, fill {0},
                    // and the low four bits fill {1}. For example, 0x25 gives 3 and 5.
                    int journalInd = (additionalValue >> 4) + 1;
                    int channel = additionalValue & 0x0F;

                    return string.Format(str_notcreate_code[offset], journalInd, channel);
                }

                // With 7 entries and offsets 0–5, this holds across the whole range. The last,
                // generic "{0}" template is never returned directly.
                if (offset + 1 < str_notcreate_code.Length)
                    return str_notcreate_code[offset];

                string.Format(str_notcreate_code.Last(), codeToInt);
            }

            // Codes 1024–1028 map to offsets 0–4 in the 6-entry str_notfound_code.
            if (codeToInt >= 1024 && codeToInt < 1029)
            {
                int offset = codeToInt - 1024;

                if (code == EventSelfDiagCodes.err_notfound_events)
                {
                    // Same packing as the not-created branch. For example, additional value 0x10
                    // gives 2 and 0.
                    int journalInd = (additionalValue >> 4) + 1;
                    int channel = additionalValue & 0x0F;

                    return string.Format(str_notfound_code[offset], journalInd, channel);
                }

                // The final "{0}" template is left out of direct lookup here too.
                if (offset + 1 < str_notfound_code.Length)
                    return str_notfound_code[offset];

                string.Format(str_notfound_code.Last(), codeToInt);
            }

            // Self-diagnostic codes not matched by a range above fall back to the general event
            // table.
            if (codeToInt >= 0 && codeToInt < KpEventStr.Length)
                return KpEventStr[codeToInt];

            return string.Empty;
        }

        /// <summary>
        /// расширенное описание события
        /// </summary>
        public static string ToString(EventCodes code)
        {
            int codeToInt = (int)code;

            if (codeToInt >= 0 && codeToInt < KpEventStr.Length)
                return KpEventStr[codeToInt];

            return string.Empty;
        }

        /// <summary>
        /// Преобразует код события в тип EventCodes
        /// </summary>
        /// <returns>EventCodes</returns>
        public static EventCodes GetCommonEventCodes(int code)
        {
            // Only 0–74 are accepted, the positions of the 75-entry KpEventStr. Anything else is
            // ev_Undefined, even when it is a defined member.
            if (code >= 0 && code < 75)
                return GetEventCode(code);
            return EventCodes.ev_Undefined;
        }

        /// <summary>
        /// Преобразует код события в тип EventCodes, только из общих ЕВ
        /// </summary>
        /// <returns>EventCodes</returns>
        public static EventCodes GetEventCode(int code)
        {
            // Enum.IsDefined rejects numbers with no named member, so an unnamed value is never
            // cast.
            if (!System.Enum.IsDefined(typeof(EventCodes), code))
                return EventCodes.ev_Undefined;
            return (EventCodes)code;
        }

        /// <summary>
        /// Преобразует код события в тип EventKPTUCodes
        /// </summary>
        /// <returns>EventKPTUCodes</returns>
        public static EventKPTUCodes GetEventKPTUCode(int code)
        {
            // Same rule for TU event codes; the result matches
            // EventKPTUCodesExtensions.GetEventCode.
            if (!System.Enum.IsDefined(typeof(EventKPTUCodes), code))
                return EventKPTUCodes.ev_Undefined;
            return (EventKPTUCodes)code;
        }

        /// <summary>
        /// Преобразует код события в тип EventKPCodes
        /// </summary>
        /// <returns>EventKPCodes</returns>
        public static EventKPCodes GetEventKPCode(int code)
        {
            if (!System.Enum.IsDefined(typeof(EventKPCodes), code))
                return EventKPCodes.ev_Undefined;
            return (EventKPCodes)code;
        }

        /// <summary>
        /// Преобразует код события в тип EventSelfDiagCodes
        /// </summary>
        /// <returns>EventSelfDiagCodes</returns>
        public static EventSelfDiagCodes GetEventSelfDiagCode(int code)
        {
            // Defined numbers are returned as they are. Only 1024 gets special handling below.
            if (System.Enum.IsDefined(typeof(EventSelfDiagCodes), code))
                return (EventSelfDiagCodes)code;

            // 1024 maps to err_notfound_events even when it is not a named member. ToString then
            // formats that code with channel and priority from the additional value.
            if (code == 1024)
                return EventSelfDiagCodes.err_notfound_events;

            return EventSelfDiagCodes.ev_Undefined;
        }

        #endregion // Functions

        #region Таблица переводов

        #region Table

        /// <summary>
        /// Расшифровка протоколов
        /// </summary>
        /// <returns>расшифровка протоколов</returns>
        private static readonly string[] ProtoStr = new string[] { "МЭК-60870-101/104", "Modbus RTU/TCP", "DLMS/COSEM" };

        /// <summary>
        /// Событие ЕВ65 Клав2_Расшир и ЕВ65 Клав3_Расшир
        /// </summary>
        /// <returns>Расшифровка события 65</returns>
        private static readonly string[] EventKPTUSourceEventStr = new string[] {
                     "Канал связи ИВК-1",
                     "Канал связи ИВК-2",
                     "Канал связи ИВК-3",
                     "Канал связи ИВК-4",
                     "Канал связи ИВК-5",
                     "Канал связи ИВК-6",
                     "Канал связи ИВК-7",
                     "Канал связи ИВК-8",
                     "Конфигуратор", "Контроллер"};

        /// <summary>
        /// Таблица описания событий ТУ
        /// </summary>
        /// <returns>описание события</returns>
        private static readonly string[] KpEventTUStr = new string[] {"Команда выполнения ТУ/ДТУ",
                            "Результат выполнения ТУ/ДТУ",
                            "Неизвестный идентификатор типа команды ТУ/ДТУ",
                            "Неизвестная причина передачи команды ТУ/ДТУ",
                            "Ошибка преобразования из DCO в SCO для команды ДТУ",
                            "Неизвестный адрес объекта информации команды ТУ/ДТУ",
                            "Ошибка выполнения команды ТУ/ДТУ",
                            "Команда выполнена успешно" };

        /// <summary>
        /// Таблица описания событий
        /// </summary>
        /// <returns>описание события</returns>
        private static readonly string[] KpEventStr = new string[] {"Включение устройства",
                            "Отключение устройства",
                            "Изменение уставок",
                            "Удаление уставок",
                            "ГР: Вход в сервисный режим",
                            "Мало ОЗУ",
                            "Мало NAND",
                            "Сброс журнала",
                            "Сброс очередей нормального приоритета",
                            "Сброс очередей высшего приоритета",
                            "Сброс показаний",
                            "Время сброса показаний и профилей мощности",
                            "Сброс показаний и профилей мощности",
                            "Резерв 1",
                            "Аппаратный перезапуск",
                            "Перезапуск по команде",
                            "Корректировка времени более 5 секунд",
                            "Открытие клеммной крышки",
                            "Закрытие клеммной крышки",
                            "Несанкционированный доступ",
                            "Отключение фазы А",
                            "Включение фазы А",
                            "Отключение фазы B",
                            "Включение фазы B",
                            "Отключение фазы C",
                            "Включение фазы C",
                            "Переход на резервное питание",
                            "Переход на основное питание",
                            "Cамодиагностика прошла успешно",
                            "Общая ошибка при самодиагностике",
                            "Изменение даты",
                            "Изменение пароля",
                            "Модификация программы",
                            "Замена версии ПО",
                            "Ошибка калибровочных коэффициентов",
                            "Не сошлась CRC калибровочных коэффициентов",
                            "Не сошлась CRC серийного кода и MAC-адреса",
                            "Батарея часов разряжена",
                            "Батарейка часов в норме",
                            "Перезагрузка из-за множественного падения процесса",
                            "Перезапуск при длительном отсутствии связи",
                            "Ошибка в файле уставок",
                            "Переход в режим поверки",
                            "Ошибка замены версии ПО",
                            "Пропадание питания",
                            "Наличие тока при состоянии выключателя «отключено»",
                            "Наличие тока при отсутствии напряжения",
                            "Вызов программного перезапуска",
                            "ГР: Выход из сервисного режима",
                            "Ошибка загрузки файла уставок",
                            "Ошибка сохранения файла уставок",
                            "Обновление ПО",
                            "Обновление ядра",
                            "Команда \"Выключить ТУ1\"",
                            "Команда \"Включить ТУ1\"",
                            "Команда \"Выключить ТУ2\"",
                            "Команда \"Включить ТУ2\"",
                            "Переинициализация - мало памяти",
                            "Программный перезапуск",
                            "Начало периода перерыва основного питания",
                            "Окончание периода перерыва основного питания",
                            "Некорректное время при старте контроллера",
                            "Перезапуск основной программы",
                            "Пропуск данных, большой объем данных измерений",
                            "ГР: Старт задачи",
                            "ГР: Переключение в состояние Работа",
                            "ГР: Переключение к Основной роли",
                            "ГР: Переключение к Резервной роли",
                            "ГР: Восстановление связи между МП по LAN",
                            "ГР: Потеря связи между МП по LAN",
                            "ГР: Восстановление связи между МП по RS-232",
                            "ГР: Потеря связи между МП по RS-232",
                            "ГР: Перезагрузка по потере связи между МП по LAN",
                            "ГР: Перезагрузка по потере связи между МП по RS-232",
                            "ГР: Перенастройка сетевого окружения"};

        /// <summary>
        /// Таблица ошибок создания файлов
        /// </summary>
        /// <returns>описание ошибки</returns>
        private static readonly string[] str_notcreate_code = new string[] { "Не создается файл событий, канал {0}, приоритет {1}",
                                      "Не создается файл показаний",
                                      "Не создается файл конфигурации",
                                      "Не создается файл журнала",
                                      "Не создается файл архивов",
                                      "Не создается файл последней энергии",
                                      "Не создается файл {0}" };

        /// <summary>
        /// Таблица отсутствующих файлов
        /// </summary>
        /// <returns>описание ошибки</returns>
        private static readonly string[] str_notfound_code = new string[] { "Отсутствует файл событий, канал {0}, приоритет {1}",
                                      "Отсутствует файл показаний",
                                      "Отсутствует файл конфигурации",
                                      "Отсутствует файл журнала СОЕВ",
                                      "Отсутствует файл журнала событий",
                                      "Отсутствует файл {0}" };

        /// <summary>
        /// Таблица всех подсистем
        /// </summary>
        /// <returns>описание подсистемы</returns>
        private static readonly string[] str_peripheral_code = new string[] { "Ошибка обмена по I2C с ADE7878",
                                         "Восстановление обмена по I2C с ADE7878",
                                         "Нет данных по интерфейсу SSP (через DMA)",
                                         "Восстановление обмена по интерфейсу SSP (через DMA)",
                                         "Ошибка обмена по CAN-1",
                                         "Восстановление обмена по CAN-1",
                                         "Ошибка обмена по CAN-2",
                                         "Восстановление обмена по CAN-2",
                                         "Ошибка модуля ТСТУ",
                                         "Восстановление обмена по внутр. 232 (связь с модулем ТС/ТУ)",
                                         "Переинициализация модуля ТС/ТУ (непредвиденный сброс модуля)",
                                         "Переинициализация вычислителя ade7878, ошибка при копировании через DMA",
                                        "Сбой семафора на NVRAM","Сбой семафора на i2c","Сбой семафора на список ad78"};

        /// <summary>
        /// Таблица всех типов потоков
        /// </summary>
        /// <returns>описание потока</returns>
        private static readonly string[] str_thread_code = new string[] {
                     "сбор данных",
                     "события",
                     "журнал",
                     "архивы",
                     "осциллограммы",
                     "каналы связи",
                     "уставки",
                     "модуль ТС/ТУ",
                     "модуль CAN",
                     "тестовый режим",
                     "сетевое кольцо",
                     "ОББ",
                     "ИУ",
                     "МЭК 61850",
                     "NTP-клиент",
                     "Modbus",
                     "ASU",
                     "DIO",
                     "autodetect"
            };

        #endregion // Table

        #endregion // Таблица переводов
    }

    /// <summary>
    /// Класс расширения для событий ТУ
    /// </summary>
    public static class EventKPTUCodesExtensions
    {
        /// <summary>
        /// Преобразует код события в тип EventKPTUCodes
        /// </summary>
        /// <returns>EventKPTUCodes</returns>
        public static EventKPTUCodes GetEventCode(int code)
        {
            // Duplicates EventCodesExtensions.GetEventKPTUCode: undefined numbers become
            // ev_Undefined.
            if (!System.Enum.IsDefined(typeof(EventKPTUCodes), code))
                return EventKPTUCodes.ev_Undefined;
            return (EventKPTUCodes)code;
        }
    }

    /// <summary>
    /// расширение для IvkeEventCodes
    /// </summary>
    public static class IvkeEventCodesExtensions
    {
        /// <summary>
        /// Extension on int, so a raw code can be written as code.GetEventCode(). Undefined numbers
        /// become EvNone.
        /// </summary>
        public static IvkeEventCodes GetEventCode(this int code)
        {
            if (!System.Enum.IsDefined(typeof(IvkeEventCodes), code))
                return IvkeEventCodes.EvNone;
            return (IvkeEventCodes)code;
        }
    }
}
