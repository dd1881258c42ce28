/*
 * Converts time-synchronisation journal values into display text: the source of a time correction
 * and the time-zone offset.
 */
using Melnoro.CfgFiles.Common.TdiffTbl;

namespace Melnoro.Model.Services.Journals
{
    public static class SyncTimeControllerJournal
    {
        /// <summary>
        /// Each of the four channel groups covers channels 1 to 8. The channel number is the
        /// member's offset from its group's Ch1 member plus one, so Src56Ch1 gives "#K1" and
        /// Src4Ch1 gives "#K1". Values not listed are shown with their numeric value in
        /// hexadecimal.
        /// </summary>
        public static string GetSourceName(TimeSources sourceTime)
        {
            switch (sourceTime)
            {
                case TimeSources.SrcUnkn:
                    return "Неизвестный источник";
                case TimeSources.SrcLCD:
                    return "Клавиатура УСПД";
                case TimeSources.SrcPwrOn:
                    return "Самокоррекция во включенном состоянии";
                case TimeSources.SrcPwrOff:
                    return "Самокоррекция после выключения";
                case TimeSources.SrcKKM:
                    return "Конфигуратор";
                case TimeSources.SrcRCH:
                    return "Радиочасы";
                case TimeSources.Src4Ch1:
                case TimeSources.Src4Ch2:
                case TimeSources.Src4Ch3:
                case TimeSources.Src4Ch4:
                case TimeSources.Src4Ch5:
                case TimeSources.Src4Ch6:
                case TimeSources.Src4Ch7:
                case TimeSources.Src4Ch8:
                    return "4-байтовое время канала #K" + ((int)sourceTime - (int)TimeSources.Src4Ch1 + 1);
                case TimeSources.Src5Ch1:
                case TimeSources.Src5Ch2:
                case TimeSources.Src5Ch3:
                case TimeSources.Src5Ch4:
                case TimeSources.Src5Ch5:
                case TimeSources.Src5Ch6:
                case TimeSources.Src5Ch7:
                case TimeSources.Src5Ch8:
                    return "5-байтовое время канала #K" + ((int)sourceTime - (int)TimeSources.Src5Ch1 + 1);
                case TimeSources.Src56Ch1:
                case TimeSources.Src56Ch2:
                case TimeSources.Src56Ch3:
                case TimeSources.Src56Ch4:
                case TimeSources.Src56Ch5:
                case TimeSources.Src56Ch6:
                case TimeSources.Src56Ch7:
                case TimeSources.Src56Ch8:
                    return "СР56Время2а время канала #K" + ((int)sourceTime - (int)TimeSources.Src56Ch1 + 1);
                case TimeSources.SrcCorrCh1:
                case TimeSources.SrcCorrCh2:
                case TimeSources.SrcCorrCh3:
                case TimeSources.SrcCorrCh4:
                case TimeSources.SrcCorrCh5:
                case TimeSources.SrcCorrCh6:
                case TimeSources.SrcCorrCh7:
                case TimeSources.SrcCorrCh8:
                    return "Корректировка времени канала #K" + ((int)sourceTime - (int)TimeSources.SrcCorrCh1 + 1);
                case TimeSources.SrcNTP:
                    return "NTP-клиент";
                default:
                    return "Неизвестный источник " + sourceTime.ToString("X");
            }
        }

        /// <summary>
        /// A negative offset already carries its minus sign, so -3 gives "UTC-3". Zero and positive
        /// values get an explicit plus, so 0 gives "UTC+0" and 3 gives "UTC+3".
        /// </summary>
        public static string TimeZone(short timeZone)
        {
            if (timeZone < 0)
            {
                return "UTC" + timeZone;
            }

            return "UTC+" + timeZone;
        }
    }
}
