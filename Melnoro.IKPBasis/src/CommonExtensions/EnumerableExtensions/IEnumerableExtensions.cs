/*
 * A null-or-empty test for any sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions
{
    /// <summary>
    /// Расширение функционала перечисления
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Проверка перечисления на null или пустое значение
        /// </summary>
        /// <typeparam name="T">тип перечисления</typeparam>
        /// <param name="items">перечисление</param>
        /// <returns>нулевое или пустое перечисление</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            // The null check runs first so Any is not called on null; Any stops at the first
            // element, but it still starts enumerating a lazy sequence.
            return (items == null || items.Any() == false);
        }
    }
}
