namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    ///     Список информационных каналов верхнего уровня
    ///     (на основании enum protocol_channel_t из protparm.h)
    /// </summary>
    public enum ProtocolChannelQnx
    {
        /// <summary>
        /// The same numbers as ProtocolChannelCommon up to Radiowatch (8).
        /// </summary>
        Unknown = -1,

        /// <summary> Режим обслуживания СОМ2 </summary>
        OM1_HDLC = 0,

        /// <summary> Сервер APT </summary>
        APT = 3,

        /// <summary> Сервер IEC60870-101 </summary>
        IEC101,

        /// <summary> Сервер IEC60870-104 </summary>
        IEC104,

        /// <summary> Внутренний канал (обычно через syscmn_send_via_queue) </summary>
        InternalChan,

        /// <summary> Сервер climex_task </summary>
        ClimexTask,

        /// <summary> Сервер radiowatch </summary>
        Radiowatch,

        /// <summary>
        /// Here Max is 9, not 13, because this list stops at Radiowatch.
        /// </summary>
        Max,
        TCP118 = 11,
    }
}
