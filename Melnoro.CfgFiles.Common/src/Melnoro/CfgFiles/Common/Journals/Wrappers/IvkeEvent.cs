/*
 * Wraps one raw event journal item and exposes three display strings. The time comes from
 * TimeX.Parse4b on the item's 4-byte time, formatted down to milliseconds. The source label comes
 * from DeviceType.DeficeTypeToString on the item address. The event text is looked up by error
 * code.
 */
using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Journals.Strings;
using Melnoro.CfgFiles.Common.Journals.Utils;

namespace Melnoro.CfgFiles.Common.Journals.Wrappers
{
    /// <summary>
    /// Запись журнала событий (для отображения)
    /// </summary>
    public class IvkeEvent
    {
        /// <summary>
        /// Every property reads this item on each access, so nothing is cached.
        /// </summary>
        IvkeItem item;
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="item"></param>
        public IvkeEvent(IvkeItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// Время события
        /// </summary>
        public string Time { get { return TimeX.Parse4b(item.Time4b).ToString("yyyy.MM.dd HH:mm:ss.fff"); } }
        /// <summary>
        /// Источник
        /// </summary>
        public string Source { get { return DeviceType.DeficeTypeToString((IvkeTypesDevice)item.Address); } }
        /// <summary>
        /// Событие
        /// </summary>
        public string Event
        {
            get
            {
                string val;
                // Codes with no entry in IvkeErrorCodes yield the fixed "no description" text
                // instead of the number.
                if (!IvkeErrorCodes.TryGetName((IvkeEventCodes)item.ErrorCode, out val))
                    return "Отсутствует описание";
                return val;
            }
        }
    }
}
