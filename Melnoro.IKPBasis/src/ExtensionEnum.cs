using System;
using System.ComponentModel;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Класс расширения для чтения атрибутов Description перечислений
    /// </summary>
    public static class ExtensionEnum
    {
        /// <summary>
        /// Расширение для чтения атрибутов Description перечислений 
        /// </summary>
        /// <param name="enumObj">Перечисление</param>
        /// <returns>Описание</returns>
        public static string DescriptionEnum(this Enum enumObj)
        {
            // A combined flags value such as "A, B", or a number with no named member, has no
            // matching field, so the result is an empty string.
            var fi = enumObj.GetType().GetField(enumObj.ToString());
            if (fi == null) return string.Empty;
            var attributes = fi.GetCustomAttributes(typeof (DescriptionAttribute), false);
            // A member without a Description attribute falls back to its own name.
            if (attributes.Length == 0) return enumObj.ToString();

            var description = attributes[0] as DescriptionAttribute;
            return description != null ? description.Description : string.Empty;
        }
    }
}
