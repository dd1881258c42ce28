using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Melnoro.IKPBasis.CEE;
using Melnoro.Model.KP.Channels;

namespace Melnoro.CfgFiles.RAY.UchetXml
{
    /// <summary>
    /// Преобразования значений модели учета в атрибуты uchet.xml и обратно (UchetXml).
    /// </summary>
    public static class AccountingExtensions
    {
        /// <summary> Бит активности телемеханики в атрибуте Activity </summary>
        private const byte ActivityTelemechanics = 1;

        /// <summary> Бит активности учета в атрибуте Activity </summary>
        private const byte ActivityAccounting = 2;

        /// <summary> Имя шаблона в файле - то же имя шаблона конфигурации без пробелов по краям </summary>
        public static string UpdatedTemplateCsvFromConfig(string templateConfig)
        {
            return (templateConfig ?? string.Empty).Trim();
        }

        /// <summary> Имя шаблона конфигурации для файла: в верхнем регистре, как шаблоны ищутся при загрузке </summary>
        public static string UpdatedTemplateCsvToConfig(string templateCsv)
        {
            return (templateCsv ?? string.Empty).Trim().ToUpperInvariant();
        }

        /// <summary> Номер канала учета (ComId) в пределах 1..1000 </summary>
        public static bool IsValidChannelParameters(ChannelIU channel, out int idChannel)
        {
            idChannel = channel?.ComId ?? 0;
            return channel != null && idChannel.InRange(1000, 1);
        }

        /// <summary> Атрибут Activity: бит 0 - телемеханика, бит 1 - учет </summary>
        public static byte ActivityToData(bool isTelemechanicsEnabled, bool isAccountingEnabled)
        {
            return (byte)((isTelemechanicsEnabled ? ActivityTelemechanics : 0) | (isAccountingEnabled ? ActivityAccounting : 0));
        }

        public static void DataToActivity(this byte activity, out bool isTelemechanicsEnabled, out bool isAccountingEnabled)
        {
            isTelemechanicsEnabled = (activity & ActivityTelemechanics) != 0;
            isAccountingEnabled = (activity & ActivityAccounting) != 0;
        }

        /// <summary> Значение, приведенное к пределам min..max </summary>
        public static int GetValidIntValue(this int value, int max, int min)
        {
            return value > max ? max : (value < min ? min : value);
        }

        /// <summary> Значение в пределах min..max включительно </summary>
        public static bool InRange(this int value, int max, int min)
        {
            return value >= min && value <= max;
        }

        /// <summary> Строка, обрезанная до maxLength символов (null - пустая строка) </summary>
        public static string GetValidString(this string value, int maxLength)
        {
            value = value ?? string.Empty;
            return value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }

        /// <summary> Байт из шестнадцатеричной записи ("0x05" или "05"); пустая - 0 </summary>
        public static byte StrToHex1(this string hexValue)
        {
            var value = (hexValue ?? string.Empty).Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(2);
            return !string.IsNullOrWhiteSpace(value) ? byte.Parse(value, NumberStyles.HexNumber) : (byte)0;
        }

        /// <summary>
        /// Пароль в шестнадцатеричном виде модели (Meter.PasswordHex: байты через '-') из записи файла без разделителей:
        /// "3132" - "31-32"
        /// </summary>
        public static string HexToString(this string hexValue)
        {
            var hex = (hexValue ?? string.Empty).Replace("-", string.Empty).Trim().ToUpperInvariant();
            return string.Join("-", Enumerable.Range(0, (hex.Length + 1) / 2).Select(i => hex.Substring(i * 2, Math.Min(2, hex.Length - i * 2))));
        }

        /// <summary> Атрибут DeliveryN: маска CEE_Delivery числом </summary>
        public static string GetDeliveryString(this CEE_Delivery delivery)
        {
            return ((int)delivery).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary> Маска CEE_Delivery из атрибута; без атрибута или с нечисловым значением - текущее значение </summary>
        public static CEE_Delivery GetDeliveryAttribute(this XAttribute attribute, CEE_Delivery current)
        {
            int value;
            return attribute != null && int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? (CEE_Delivery)value
                : current;
        }
    }
}
