/*
 * Declares a flag mask over eight journals, a set of source-name prefix constants and a
 * single-member read-type enum.
 */
using System;

namespace Melnoro.Model.Services.Journals
{
    [Flags]
    public enum JournalMask
    {
        None = 0,
        Journal1 = 1 << 0,
        Journal2 = 1 << 1,
        Journal3 = 1 << 2,
        Journal4 = 1 << 3,
        Journal5 = 1 << 4,
        Journal6 = 1 << 5,
        Journal7 = 1 << 6,
        Journal8 = 1 << 7,
        /// <summary>
        /// Combines all eight single-journal bits, 1+2+4+…+128, giving 255 (0xFF).
        /// </summary>
        JournalFull = Journal1 | Journal2 | Journal3 | Journal4 | Journal5 | Journal6 | Journal7 | Journal8,
        /// <summary>
        /// Bit 8 (256) lies one past the last journal bit, so it falls outside JournalFull and
        /// overlaps no journal.
        /// </summary>
        JournalEnd = 1 << 8
    }

    internal static class Journals
    {
        // Префиксы для отображения источника журнала  в виджете
        internal const string PrefixController = "Контроллер";
        internal const string PrefixHotserver = "Горячее резервирование";
        internal const string PrefixNTP = "NTP-клиент";
        internal const string PrefixDiag = "Диагностика";
        internal const string PrefixConfigurator = "Конфигуратор";
        internal const string PrefixUnknownEvent = "Неизвестный код события";
        internal const string PrefixSbor = "Процесс сбора";
        internal const string PrefixPanel = "Панель управления";
        internal const string PrefixMeter = "Журнал СЭЭ";
    }

    /// <summary>
    /// Тип устройства
    /// </summary>
    public enum JournalsReadType
    {
        /// <summary>
        /// This is the only member and it is zero, so the enum's default value already selects it.
        /// </summary>
        PKEJournalsLinux = 0
    }
}
