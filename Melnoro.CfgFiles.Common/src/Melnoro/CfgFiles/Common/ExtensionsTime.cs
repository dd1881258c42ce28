using System;
using System.Globalization;
using Melnoro.Function.KP;

namespace Melnoro.CfgFiles.Common
{
    /// <summary>
    /// Расширения для работы с датой и временем
    /// </summary>
    public static class ExtensionsTime
    {
        /// <summary>
        /// Возможные строковые представления времени - позволяет восстановить время в любом контроллере
        /// </summary>
        private static readonly string[] TimestampFormats =
        {
            "dd/MM/yyyy H:mm:ss.fff",
            "dd/MM/yy H:mm:ss.fff",
            "dd/MM/yyyy H:mm:ss",
            "dd/MM/yy H:mm:ss",
            "dd/MM/yyyy",
            "dd/MM/yy",

            "dd.MM.yyyy H:mm:ss.fff",
            "dd.MM.yy H:mm:ss.fff",
            "dd.MM.yyyy H:mm:ss",
            "dd.MM.yy H:mm:ss",
            "dd.MM.yyyy",
            "dd.MM.yy",
        };
        public static int SecondsInMinute = 60;
        public static int MinutesInHour = 60;
        public static int HoursInDay = 24;
        /// <summary>
        /// These are mutable public statics; SecondsInHour and SecondsInDay are computed once at
        /// type load (3600 and 86400) and do not follow later changes.
        /// </summary>
        public static int SecondsInHour = SecondsInMinute*MinutesInHour;
        public static int SecondsInDay = SecondsInHour*HoursInDay;
        // в формате 09/12/15 00:00:00.000
        public static DateTime ParseDateTime(this string dateTime)
        {
            // Only the listed day-first formats are accepted, with '/' or '.'; anything else,
            // including null, gives DateTime.MinValue.
            DateTime ret;
            if (!DateTime.TryParseExact(dateTime, TimestampFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out ret))
                ret = DateTime.MinValue;
            return ret;
        }
        /// <summary>
        /// Проверка, находится ли время в определенном диапазоне
        /// </summary>
        /// <param name="time">время</param>
        /// <param name="start">начало диапазона</param>
        /// <param name="end">конец диапазона</param>
        /// <returns>true если время time в диапазоне [start, end]</returns>
        public static bool InRange(this DateTime time, DateTime start, DateTime end)
        {
            // Both ends are inclusive.
            if (time > end || time < start) return false;
            return true;
        }
        /// <summary>
        /// перевод в время Unix, начинается с 1 января 1970 года
        /// </summary>
        /// <returns></returns>
        public static int ToUnixTime(this DateTime time)
        {
            // Seconds are truncated toward zero and cast to int, so times past 2038-01-19 overflow
            // the int range.
            return (int)(time - FunctionTime.UnixTimeBegin()).TotalSeconds;
        }
        /// <summary>
        /// конвертация из 32-битного числа в DateTime
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static DateTime FromUnixTime(this int seconds)
        {
            // Negative seconds give times before the Unix epoch.
            return FunctionTime.UnixTimeBegin().AddSeconds(seconds);
        }
        /// <summary>
        /// конвертация из 32-битного числа в DateTime
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static DateTime FromUnixTime(this uint seconds)
        {
            // The uint overload covers the full 32-bit unsigned range, up to year 2106.
            return FunctionTime.UnixTimeBegin().AddSeconds(seconds);
        }
   
   }
}
