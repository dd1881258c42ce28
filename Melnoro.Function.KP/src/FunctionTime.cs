using System;

namespace Melnoro.Function.KP
{
    /// <summary>
    /// Время контроллера: отсчёт UNIX (секунды от 01.01.1970 00:00:00).
    /// </summary>
    public static class FunctionTime
    {
        /// <summary>Начало отсчёта времени UNIX.</summary>
        public static DateTime UnixTimeBegin()
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>Время по числу секунд от начала отсчёта UNIX.</summary>
        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            return UnixTimeBegin().AddSeconds(timestamp);
        }
    }
}
