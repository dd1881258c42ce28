/*
 * Formats a millisecond count as days, hours, minutes, seconds and milliseconds, taking each unit
 * off the remainder in turn and listing only the non-zero parts.
 */
using System;
using System.Collections.Generic;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.IKPBasis.CommonExtensions
{
    /// <summary>
    /// Расширение функционала преобразования милисекунд
    /// </summary>
    public static class MillisecondsExtensions
    {
        /// <summary>
        /// Преобразовать миллисекунды во временное представление дней, часов, минут, секунд, милисекунд
        /// </summary>
        /// <param name="ms">милисекунды</param>
        /// <returns>формат [Д Ч М С мс] с ненулевым значением</returns>
        public static string GetInHumanRepresentationFromMs(this long ms)
        {
            var interval = ms;

            // A unit is taken only when the magnitude is strictly over one unit, so exactly
            // 86400000 ms prints as 24 ч and exactly 1000 ms as 1000 мс; division truncates toward
            // zero, so a negative input keeps its sign on the first unit taken and Math.Abs makes
            // the later remainders positive.
            var days   = Math.Abs(interval) > 1000L * 60L * 60L * 24L ? interval / (1000L * 60L * 60L * 24L) : 0L;
            interval   = Math.Abs(interval) > 1000L * 60L * 60L * 24L ? Math.Abs(interval % (1000L * 60L * 60L * 24L)) : interval;

            var hours  = Math.Abs(interval) > 1000L * 60L * 60L ? interval / (1000L * 60L * 60L) : 0L;
            interval   = Math.Abs(interval) > 1000L * 60L * 60L ? Math.Abs(interval % (1000L * 60L * 60L)) : interval;

            var minutes = Math.Abs(interval) > 1000L * 60L ? interval / (1000L * 60L) : 0L;
            interval    = Math.Abs(interval) > 1000L * 60L ? Math.Abs(interval % (1000L * 60L)) : interval;

            var seconds = Math.Abs(interval) > 1000L ? interval / 1000L : 0L;
            // Example: 90061001 ms gives 1 д, 1 ч, 1 м, 1 с and 1 мс.
            interval    = Math.Abs(interval) > 1000L ? Math.Abs(interval % (1000L)) : interval;

            var strings = new List<string>();

            if (days != 0)
            {
                strings.Add($"{days} д");
            }

            if (hours != 0)
            {
                strings.Add($"{hours} ч");
            }

            if (minutes != 0)
            {
                strings.Add($"{minutes} м");
            }

            if (seconds != 0)
            {
                strings.Add($"{seconds} с");
            }

            if (interval != 0)
            {
                strings.Add($"{interval} мс");
            }

            // Parts are joined with a space then a comma, as in 1 д ,1 ч; with no parts, as for 0,
            // the text is 0 мс.
            return !strings.IsNullOrEmpty() 
                ? string.Join(" ,",strings) 
                : "0 мс";
        }
    }
}
