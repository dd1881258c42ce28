/*
 * Classifies meter template codes read from configuration. Each method upper-cases the code and
 * matches it against fixed string lists, yielding a meter type, a numeric subtype, an IU device
 * type or a yes/no property. IsHexPassword builds on TypeCeeByTemplateCsv, so adding a code there
 * can change the password format used for it. The methods share no state and can be called in any
 * order. Only the two type lookups and the address check guard against null or blank input.
 */
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Класс методов расширения для ВИМ
    /// </summary>
    public static class ExtensionCee
    {
        /// <summary>
        /// определение что пароль соответствует шестнадцатеричному формату
        /// </summary>
        /// <param name="templateCsv">код шаблона счетчика из ЦБД</param>
        /// <returns>признак, пароль в шестнадцатеричном формате</returns>
        public static bool IsHexPassword(this string templateCsv)
        {
            // The code only counts as hex when the type lookup maps it to one of the listed types.
            // For example, "Меркурий_230" upper-cases to "МЕРКУРИЙ_230", maps to Merkury and
            // yields true, while "МИР_С07" maps to ValneviaC123 and yields false.
            switch (TypeCeeByTemplateCsv(templateCsv))
            {
                case TypeCEE.EuroAlpha:
                case TypeCEE.Alpha:
                case TypeCEE.Merkury:
                case TypeCEE.AlphaPlus:
                case TypeCEE.A1700:
                case TypeCEE.A1140:
                case TypeCEE.CE102:
                case TypeCEE.GAMA300: return true;
                default: return false;
            }
        }

        /// <summary>
        /// наличие адреса устройства в счетчике
        /// </summary>
        /// <param name="templateCsv">имя шаблона</param>
        /// <returns>признак адрес устройства</returns>
        public static bool ThereIsLogicalAddressDevice(this string templateCsv)
        {
            // A blank or null code reports no address instead of throwing. Only three exact codes
            // qualify, and they map to DLMS or Saiman_DLMS in the type lookup; other DLMS codes
            // such as "МИР_С04" still return false here.
            if (string.IsNullOrWhiteSpace(templateCsv))
                return false;
            var ut = templateCsv.ToUpper();
            if (ut == "СПОДЭС" || ut == "ОТАН_DLMS" || ut == "ДАЛА_DLMS")
                return true;
            return false;
        }

        /// <summary>
        /// Чтение типа счетчика по коду шаблона
        /// </summary>
        /// <param name="templateCsv">код шаблона</param>
        public static TypeCEE TypeCeeByTemplateCsv(this string templateCsv)
        {
            if (string.IsNullOrWhiteSpace(templateCsv))
                return TypeCEE.Unknown;
            var ut = templateCsv.ToUpper();
            // Matching is exact on the whole upper-cased code, so a code with extra spaces or a
            // suffix falls through to the prefix check in the default branch.
            switch (ut)
            {
                case "АИИС_МЕРКУРИЙ_230_ART":
                case "АИИС_МЕРКУРИЙ_233_ART":
                case "АИИС_МЕРКУРИЙ_230_AR":
                case "МЕРКУРИЙ_230": return TypeCEE.Merkury;
                case "АИИС_МИР_С07":
                case "МИР_С01":
                case "МИР_С02":
                case "МИР_С03":
                case "МИР_С07": return TypeCEE.ValneviaC123;
                case "DLMS_МИР_С07":
                case "МИР_С04":
                case "МИР_С05":
                case "СПОДЭС": return TypeCEE.DLMS;
                case "ОТАН_DLMS":
                case "ДАЛА_DLMS": return TypeCEE.Saiman_DLMS;
                    
                case "СЭТ4_ТМ_03":
                case "ПСЧ4_ТМ_05":
                case "СЧЕТЧИК_СЭТ4_ТМ_03": return TypeCEE.SET4TM;
                default:
                {
                    // The prefix test runs on the original string, not the upper-cased copy, and
                    // is case-sensitive. So "КПР_01_МЭК104" maps to TaskIU, while "кпр_01" returns
                    // Unknown.
                    if (templateCsv.StartsWith("КПР_01") || templateCsv.StartsWith("КПР_01МА"))
                        return TypeCEE.TaskIU;
                    return TypeCEE.Unknown;
                }
            }
        }

        /// <summary>
        /// Returns true only when both codes belong to the same alias pair,
        /// "АИИС_МИР_С07"/"МИР_С07" or "СЧЕТЧИК_СЭТ4_ТМ_03"/"СЭТ4_ТМ_03", ignoring case. Any other
        /// first code returns false, even when both codes are equal. Neither argument is checked,
        /// so null input throws on ToUpper.
        /// </summary>
        public static bool CompatibleTemplateCsv(this string templateCsvFirst, string templateCsvSecond)
        {
            var utf = templateCsvFirst.ToUpper();
            var uts = templateCsvSecond.ToUpper();
            switch (utf)
            {
                case "АИИС_МИР_С07":
                case "МИР_С07":
                    if (uts == "АИИС_МИР_С07" || uts == "МИР_С07")
                        return true;
                    break;
                case "СЧЕТЧИК_СЭТ4_ТМ_03":
                case "СЭТ4_ТМ_03":
                    if (uts == "СЧЕТЧИК_СЭТ4_ТМ_03" || uts == "СЭТ4_ТМ_03")
                        return true;
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Чтение подтипа счетчика по коду шаблона
        /// </summary>
        /// <param name="templateCsv">код шаблона</param>
        /// <returns>подтип счетчика</returns>
        public static int SubTypeCeeByTemplateCsv(this string templateCsv)
        {
            // There is no blank check here, so null throws. Any unlisted code, including "МИР_С02"
            // and "СЧЕТЧИК_СЭТ4_ТМ_03", yields -1. The two codes of the МИР_С07 alias pair both
            // give 6.
            var ut = templateCsv.ToUpper();
            switch (ut)
            {
                case "АИИС_МЕРКУРИЙ_230_ART":
                case "МЕРКУРИЙ_230":
                case "СПОДЭС":
                case "ОТАН_DLMS":
                case "МИР_С01":
                    return 0;
                case "КПР_01":
                case "ДАЛА_DLMS":
                case "КПР_01_МЭК104":
                case "КПР_01МА_МЭК101":
                case "КПР_01МА_МЭК104":
                case "АИИС_МЕРКУРИЙ_230_AR": return 1;
                case "АИИС_МЕРКУРИЙ_233_ART":
                case "МИР_С03": return 2;
                case "МИР_С04": return 4;
                case "МИР_С05": return 5;
                case "АИИС_МИР_С07":
                case "МИР_С07": return 6;
                case "DLMS_МИР_С07": return 7;
                case "СЭТ4_ТМ_03": return 8;
                default: return -1;
            }
        }

        /// <summary>
        /// Получить тип УСПД по коду шаблона счетчика
        /// </summary>
        public static TypeIU TypeIuByTemplateCsv(string templateCsv)
        {
            // This is not an extension method, so it is called as
            // ExtensionCee.TypeIuByTemplateCsv(code). Its list is separate from the type lookup:
            // "КПР_01МА" gives ModbusRTU here, while TypeCeeByTemplateCsv maps the same code to
            // TaskIU.
            if (string.IsNullOrWhiteSpace(templateCsv))
                return TypeIU.Unknown;
            var ut = templateCsv.ToUpper();
            switch (ut)
            {
                case "МИР_С01":
                case "МИР_С02":
                case "МИР_С03":
                case "МИР_С07":
                case "АИИС_МИР_С07": return TypeIU.ValneviaC123;
                case "МЕРКУРИЙ_230": return TypeIU.Mercury;
                case "КПР_01_МЭК104":
                case "КПР_01МА_МЭК104": return TypeIU.KPR01_104;
                case "КПР_01МА_МЭК101":
                case "КПР_01": return TypeIU.KPR01;
                case "КПР_01МА_TCP":
                case "КПР_01МА":
                case "МВ_01_TCP":
                case "МВ_01": return TypeIU.ModbusRTU;
                case "СЭТ4_ТМ_03": return TypeIU.SetTM;
                default: return TypeIU.Unknown;
            }
        }
    }
}
