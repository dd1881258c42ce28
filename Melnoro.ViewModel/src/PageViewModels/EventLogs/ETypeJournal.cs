/*
 * Two separate bit-flag enums list selectable journal kinds. Each named member is a distinct power
 * of two, so selections combine with bitwise OR, and None (zero) means nothing is selected.
 * Description attributes carry the display text.
 */
using System;
using System.ComponentModel;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    /// <summary>
    /// With [Flags], a combined value such as 0x0005 prints as "KPTimeSync, KPLog" rather than as a
    /// number.
    /// </summary>
    [Flags]
    public enum ETypeJournalQNX
    {
        None = 0,
        [Description("КП - Коррекция времени")]
        KPTimeSync          = 0x0001,
        [Description("КП - Синхронизация времени")]
        KPSyncLog           = 0x0002,
        [Description("КП - События")]
        KPLog               = 0x0004,
        [Description("КП - Самодиагностика")]
        KPSelfDiagLog       = 0x0008,
        [Description("КП - ТУ")]
        KPTULog             = 0x0010
    }

    /// <summary>
    /// Bit values differ from the QNX set for matching names. For example, KPLog is 0x0004 there
    /// and 0x0002 here, so a mask from one enum cannot be cast to the other.
    /// </summary>
    [Flags]
    public enum ETypeJournalLinux
    {
        None = 0,
        [Description("КП - Коррекция времени")]
        KPTimeSync          = 0x0001,
        [Description("КП - События")]
        KPLog               = 0x0002,
        [Description("ИВКЭ - События")]
        IVKELog             = 0x0004,
        [Description("ИВКЭ - Коррекция времени")]
        IVKETimeSync        = 0x0008,
        [Description("ПКЭ - Отклонения частоты")]
        PKEFrequencyDeviation = 0x0010,
        [Description("ПКЭ - Медленные отклонения")]
        PKESlowDeviations       = 0x0020,
        [Description("ПКЭ - Несинусоидальность")]
        PKENonSinusoidality     = 0x0040,
        [Description("ПКЭ - Симметричные составляющие")]
        PKESymmetricalComponents= 0x0080,
        [Description("ПКЭ - Провалы и перенапряжения")]
        PKEDipsAndOvervoltages  = 0x0100,
        [Description("ПКЭ - Протокол")]
        PKEProtocol             = 0x0200,
        [Description("КП - ТУ")]
        KPTU                    = 0x0400,
    }

}
