/*
 * Converts the device's two time formats to DateTime: Unix seconds plus milliseconds, and calendar
 * fields with a year counted from 2000.
 */
using System;
using Valnevia.Melnoro.Journals;

namespace Melnoro.CfgFiles.Common.Journals.Utils
{
    public class TimeX
    {
        public static DateTime Parse4ms(Time4ms time)
        {
            var now = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            now = now.AddSeconds(time.Ut).AddMilliseconds(time.Ms);
            if (time.IsLocal)
            {
                // The UTC result is shifted to machine local time only when the value is flagged
                // local.
                now = now.ToLocalTime();
            }
            return now;
        }

        public static DateTime Parse4b(Valnevia.Melnoro.Journals.Time4b time)
        {
            return new DateTime((int)time.Year + 2000, (int)time.Mounth, (int)time.Day, (int)time.Hour, (int)time.Minutes, (int)time.Seconds);
        }
    }
}
