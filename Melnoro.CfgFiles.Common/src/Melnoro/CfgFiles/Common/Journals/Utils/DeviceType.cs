/*
 * Turns a numeric device code into a display label by checking ranges in order. Codes from 0x8000
 * up are controller-side. Codes below 8000 are meters. Codes from 8000, 9000 and 10000 each get
 * their own label with a number taken relative to the range start. Anything else falls back to a
 * generic label.
 */
using Melnoro.CfgFiles.Common.Journals.Enums;

namespace Melnoro.CfgFiles.Common.Journals.Utils
{
    /// <summary>
    /// Вспомогательные методы для работы с типом устройства
    /// </summary>
    public class DeviceType
    {
        /// <summary>
        /// Конвертация кода устройства
        /// </summary>
        public static string DeficeTypeToString(IvkeTypesDevice address)
        {
            // Codes at 0x8000 (32768) and above are matched first, so the decimal ranges below
            // never see them.
            if ((int)address >= 0x8000)
            {
                // Both bounds are exclusive, so only 33025 to 33039 give the NTP client label.
                if ((int)address > 33024 && (int)address < 33040)
                    return "NTP клиент";
                return "Контроллер";
            }
            if ((int)address < 8000)
                return string.Format("СЭЭ {0}", address);
            if ((int)address < 9000)
                return string.Format("ИУ {0}", (int)address - 8000);
            if ((int)address < 10000)
            {
                // The offset encodes the kind as hundreds and the number as the remainder. For
                // example, 9305 gives x = 305, so types[3] is used with number 5.
                int x = (int)address - 9000;
                string[] types = { "Контроллер", "Субблок ТС3", "Модуль УСО", "Модуль ТС", "Модуль ТУ", "Модуль ТИТ", "Субблок ТИИ", "Субблок ТИ", "Модуль тип 8", "Модуль тип 9" };
                return string.Format("{0} {1}", types[x / 100], x % 100);
            }
            if ((int)address < 11000)
                return string.Format("Тепловычислитель {0}", (int)address - 10000);
            // Codes from 11000 to 32767 land here; formatting an enum value prints its name when
            // one is defined.
            return string.Format("Устройство {0}", address);
        }
    }
}
