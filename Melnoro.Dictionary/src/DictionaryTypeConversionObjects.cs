using System.Collections.Generic;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Способ конвертации объекта
    /// </summary>
    public enum DictionaryTypeConversionObjects
    {
        /// <summary>
        /// Прямое преобразование
        /// </summary>
        Direct = 0,

        /// <summary>
        /// Время из минут в секунды
        /// </summary>
        MinToSeconds = 1,
    }
}
