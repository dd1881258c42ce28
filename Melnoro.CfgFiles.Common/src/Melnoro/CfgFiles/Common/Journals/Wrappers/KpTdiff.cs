/*
 * Presents one controller clock-correction record as display strings. Time is parsed from
 * TimeRecord with TimeX.Parse4ms. The source code is looked up in SourceCodesStrings. The delta is
 * rendered in human form from milliseconds, using ValExt when the item is a KpItemExtended and Val
 * otherwise.
 */
using Valnevia.Melnoro.Journals;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Journals.Strings;
using Melnoro.CfgFiles.Common.Journals.Entries;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.CfgFiles.Common.Journals.Utils;

namespace Melnoro.CfgFiles.Common.Journals.Wrappers
{
    /// <summary>
    /// Запись журнала корректировки часов для отображения
    /// </summary>
    public class KpTdiff
    {
        KpItem item;
        /// <summary>
        /// This is null for a plain KpItem, which makes Delta fall back to item.Val.
        /// </summary>
        KpItemExtended itemExt { get { var ext = item as KpItemExtended; return ext != null ? ext : null; } }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="item"></param>
        public KpTdiff(KpItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// Время
        /// </summary>
        public string Time { get { return TimeX.Parse4ms(item.TimeRecord).ToString("yyyy.MM.dd HH:mm:ss.fff"); } }
        /// <summary>
        /// Источник
        /// </summary>
        public string Source
        {
            get
            {
                string val;
                // Codes missing from the table are shown with their numeric value appended.
                if (!SourceCodesStrings.Str.TryGetValue((SourceCodes)item.SourceCode, out val))
                    return "Неизвестный источник: " + item.SourceCode;
                return val;
            }
        }
        /// <summary>
        /// Дельта
        /// </summary>
        public string Delta { get { return (itemExt != null ? itemExt.ValExt : item.Val).GetInHumanRepresentationFromMs(); } }
    }
}
