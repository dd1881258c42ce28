using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Расширения для адаптера словаря
    /// </summary>
    public static class ExtensionDicAdapter
    {
        /// <summary>
        /// Получить диапазоны значений свойства
        /// </summary>
        /// <param name="dictionary">Адаптер словаря</param>
        /// <param name="valueRangeString">Строка свойства Range</param>
        /// <returns>Диапазоны значений свойства</returns>
        public static IEnumerable<ValueRange> GetRangesFrom(this DictionaryMelnoro dictionary, string valueRangeString)
        {
            // Returns null rather than an empty sequence when there is no dictionary or adapter,
            // so callers must check for null before enumerating.
            if (dictionary == null || dictionary.Adapter == null)
            {
                return null;
            }

            return dictionary.Adapter.GetRangesFrom(valueRangeString);
        }
    }
}
