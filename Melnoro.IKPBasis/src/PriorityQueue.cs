/*
 * Two scheduling-priority enums, one per operating system, and a modem type enum with display text
 * in Description attributes.
 */
using System.ComponentModel;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Определяет порядок выполнения задачи для процесса IKPBasis для QNX
    /// </summary>
    public enum PriorityQueueQnx
    {
        Low = 3,
        Normal = 2,

        /// <summary>
        /// Numbers do not follow the names: High is 0 and Highest is 1, so an ascending sort puts
        /// High first; Linux uses Normal 0 and High 1, so the two priority enums cannot be cast
        /// into each other.
        /// </summary>
        High = 0,

        Highest = 1,
        Common = 4,
        MAIN_STAMP_A = 5,
        P2 = 6,
    }

    /// <summary>
    /// Определяет порядок выполнения задачи для процесса IKPBasis для Linux
    /// </summary>
    public enum PriorityQueueLinux
    {
        Normal = 0,

        High = 1,
        Priority_500 = 500,
    }

    /// <summary>
    /// Перечень типов модемов
    /// </summary>
    public enum ModemType
    {
        [Description("Нет")]
        NoModem = 0,

        [Description("Радио модем")]
        RadioLine = 1,

        [Description("Коммутируемая [Стандарт]")]
        DedicatedLine = 2,

        [Description("Выделенная [Стандарт]")]
        DialupLine = 3,

        [Description("ZyXEL U-336E [Факс/модем]")]
        ZyXEL_U_336E = 4,

        [Description("Qualcomm GSP 1620 [Спутниковый модем]")]
        GSP_Qualcomm1620 = 5,

        [Description("Fargo Maestro 100 [GSM модем]")]
        GPRS_FargoMaestro100 = 6,

        [Description("Wavecom [GSM модем]")]
        GPRS_Wavecom = 7,

        [Description("Прозрачный канал")]
        TransparentMode = 8,

        [Description("Другой [Пользовательская настройка]")]
        UserSet = 100,
        /// <summary>
        /// From here on, members have no Description attribute, so a description lookup finds none
        /// for them.
        /// </summary>
        ELFU = 101,
        Gsm = 102,
        RG500 = 105,
        Simple = 106,
        TrimtabTT_56000 = 107,
        TrimtabTT_56000_v34 = 108,
        TrimtabTT_56000_v92 = 109,
        USR_5610 = 110,
        USR_904 = 111,
    }
}
