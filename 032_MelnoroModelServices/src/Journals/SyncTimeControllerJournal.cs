using Melnoro.CfgFiles.Common.TdiffTbl;

namespace Melnoro.Model.Services.Journals
{
    /// <summary>
    /// Builds the source and time-zone text for the controller time-sync journal.
    /// </summary>
    public static class SyncTimeControllerJournal
    {
        public static string GetSourceName(TimeSources sourceTime)
        {
            switch (sourceTime)
            {
                case TimeSources.Unknown:
                    return "Неизвестный источник";
                case TimeSources.Keyboard:
                    return "Клавиатура УСПД";
                case TimeSources.SelfCorrTurnedOn:
                    return "Самокоррекция во включенном состоянии";
                case TimeSources.SelfCorrTurnedOff:
                    return "Самокоррекция после выключения";
                case TimeSources.Configurator:
                    return "Конфигуратор";
                case TimeSources.SKZRadioClock:
                    return "Радиочасы";
                case TimeSources.FourByteChannel1:
                case TimeSources.FourByteChannel2:
                case TimeSources.FourByteChannel3:
                case TimeSources.FourByteChannel4:
                case TimeSources.FourByteChannel5:
                case TimeSources.FourByteChannel6:
                case TimeSources.FourByteChannel7:
                case TimeSources.FourByteChannel8:
                    // Channel numbers are 1-based offsets from the first enum value of each group,
                    // so the channel values in each group must stay consecutive.
                    return "4-байтовое время канала #K" + ((int)sourceTime - (int)TimeSources.FourByteChannel1 + 1);
                case TimeSources.FiveByteChannel1:
                case TimeSources.FiveByteChannel2:
                case TimeSources.FiveByteChannel3:
                case TimeSources.FiveByteChannel4:
                case TimeSources.FiveByteChannel5:
                case TimeSources.FiveByteChannel6:
                case TimeSources.FiveByteChannel7:
                case TimeSources.FiveByteChannel8:
                    return "5-байтовое время канала #K" + ((int)sourceTime - (int)TimeSources.FiveByteChannel1 + 1);
                case TimeSources.SR56Time2asChannel1:
                case TimeSources.SR56Time2asChannel2:
                case TimeSources.SR56Time2asChannel3:
                case TimeSources.SR56Time2asChannel4:
                case TimeSources.SR56Time2asChannel5:
                case TimeSources.SR56Time2asChannel6:
                case TimeSources.SR56Time2asChannel7:
                case TimeSources.SR56Time2asChannel8:
                    return "СР56Время2а время канала #K" + ((int)sourceTime - (int)TimeSources.SR56Time2asChannel1 + 1);
                case TimeSources.SR56Time2asCorrChannel1:
                case TimeSources.SR56Time2asCorrChannel2:
                case TimeSources.SR56Time2asCorrChannel3:
                case TimeSources.SR56Time2asCorrChannel4:
                case TimeSources.SR56Time2asCorrChannel5:
                case TimeSources.SR56Time2asCorrChannel6:
                case TimeSources.SR56Time2asCorrChannel7:
                case TimeSources.SR56Time2asCorrChannel8:
                    return "Корректировка времени канала #K" + ((int)sourceTime - (int)TimeSources.SR56Time2asCorrChannel1 + 1);
                case TimeSources.NTPclient:
                    return "NTP-клиент";
                default:
                    // Unlisted values are shown as their hex number after the text.
                    return "Неизвестный источник " + sourceTime.ToString("X");
            }
        }

        public static string TimeZone(short timeZone)
        {
            if (timeZone < 0)
            {
                // A negative value already carries its minus sign, so -3 gives "UTC-3" and 0 gives
                // "UTC+0".
                return "UTC" + timeZone;
            }

            return "UTC+" + timeZone;
        }
    }
}
