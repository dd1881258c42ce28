/*
 * Turns a 32-bit device event value into display text. The low 16 bits select the event code,
 * which is matched against string tables by numeric range and offset into each. The high 16 bits
 * add detail only for the missing events-file message. Codes outside every range fall back to the
 * enum name.
 */
using System;
using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Journals.Enums;

namespace Melnoro.CfgFiles.Common.Journals.Utils
{
    public class EventCode
    {
        ///<summary>
        /// 1. превращает код событий жизненного цикла прибора в строку
        /// 2. несёт информацию о недоступности файла
        ///</summary>
        /// <param name="val">Код события</param>
        public static string KpEventCodeToString(UInt32 val)
        {
            // Low 16 bits are the code: 0x00350400 gives 0x400.
            var u16 = (EventCodes)(val & 0xFFFF);
            // High 16 bits: 0x00350400 gives 0x35.
            var u8 = (UInt16)(val >> 16);

            // The length checks let codes beyond a shorter table fall through instead of throwing.
            if ((int)u16 < 75 && (int)u16 < Strings.CommonEvents.Str.Length) { return Strings.CommonEvents.Str[(UInt16)u16]; }

            // The range start is subtracted to get a zero-based index: 0x103 reads entry 3.
            if ((int)u16 >= 0x100 && (int)u16 <= 0x10F && (int)u16 - 0x100 < Strings.PeripheralCodes.Str.Length) { return Strings.PeripheralCodes.Str[(int)u16 - 0x100]; }

            if ((int)u16 >= 0x500 && (int)u16 <= 0x513 && (int)u16 - 0x500 < Strings.ThreadCodes.Str.Length) { return "Перезапуск процесса " + Strings.ThreadCodes.Str[(int)u16 - 0x500]; }

            if ((int)u16 >= 0x520 && (int)u16 <= 0x533 && (int)u16 - 0x520 < Strings.ThreadCodes.Str.Length) { return "Команда закрыть процесс " + Strings.ThreadCodes.Str[(int)u16 - 0x520]; }

            if ((int)u16 >= 0x300 && (int)u16 <= 0x307 && (int)u16 - 0x300 < Strings.Names.Str.Length) { return Strings.Names.Str[(int)u16 - 0x300] + ": ошибка CRC"; }

            if ((int)u16 >= 0x400 && (int)u16 <= 0x405)
            {
                switch (u16)
                {
                    case EventCodes.err_notfound_events:
                        // The high nibble is the channel counted from 1 and the low nibble is the
                        // priority: 0x35 gives channel 4, priority 5.
                        return string.Format("Отсутствует файл событий, канал {0}, приоритет {1}", (1 + (u8 >> 4)), (0xF & u8));
                    case EventCodes.err_notfound_energy:
                        return "показаний";
                    case EventCodes.err_notfound_conf:
                        return "Отсутствует файл конфигурации";
                    case EventCodes.err_notfound_jrn_soev:
                        return "Отсутствует файл журнала СОЕВ";
                    case EventCodes.err_notfound_jrn_events:
                        return "Отсутствует файл журнала событий";
                    default:
                        return "Отсутствует файл " + u16.ToString();
                }
            }

            return u16.ToString();
        }
    }
}
