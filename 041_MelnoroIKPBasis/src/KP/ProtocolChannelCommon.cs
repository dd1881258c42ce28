namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    ///     Список информационных каналов верхнего уровня
    ///     (на основании enum protocol_channel_t из protparm.h)
    /// </summary>
    public enum ProtocolChannelCommon
    {
        /// <summary>
        /// Unknown is -1 and OM1_HDLC is 0; values 1 and 2 are unassigned.
        /// </summary>
        Unknown = -1,

        /// <summary> Режим обслуживания СОМ2 </summary>
        OM1_HDLC,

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

        /// <summary> Сервер Modbus</summary>
        MODBUS_RTU,

        /// <summary>Сервер MI-120</summary>
        MI_120_1,

        /// <summary>Сервер MI-120</summary>
        MI_120_3,

        /// <summary>DLMS в TCP-HDLC</summary>
        DLMS_TCP_HDLC,

        /// <summary>
        /// Max is one past the last channel (13) and can serve as a count or upper bound.
        /// </summary>
        Max,
    }
}
