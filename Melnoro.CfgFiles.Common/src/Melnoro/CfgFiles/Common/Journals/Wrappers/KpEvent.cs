using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Journals.Strings;
using Melnoro.CfgFiles.Common.Journals.Utils;

namespace Melnoro.CfgFiles.Common.Journals.Wrappers
{
    /// <summary>
    /// Запись журнала событий (для отображения)
    /// </summary>
    public class KpEvent
    {
        /// <summary>
        /// The time comes from TimeRecord via Parse4ms, and the event text comes from Val read as
        /// an unsigned code.
        /// </summary>
        KpItem item;
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="item"></param>
        public KpEvent(KpItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// Время события
        /// </summary>
        public string Time { get { return TimeX.Parse4ms(item.TimeRecord).ToString("yyyy.MM.dd HH:mm:ss.fff"); } }
        /// <summary>
        /// Событие
        /// </summary>
        public string Event { get { return EventCode.KpEventCodeToString((uint)item.Val); } }
    }
}
