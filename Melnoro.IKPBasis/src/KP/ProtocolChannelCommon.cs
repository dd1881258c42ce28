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
        Agent = 14,
        CDT = 15,
        ControlTU = 16,
        DCPSM = 17,
        DLMS = 18,
        Dlms = 19,
        Iec103 = 21,
        Melnoro = 22,
        MelnoroOverLAN = 23,
        Mi_120 = 24,
        ModbusI = 25,
        NETMODBUS = 27,
        None = 28,
        PSP = 29,
        PcClientGsm = 30,
        RS485_MODBUS = 32,
        RS485_Univers = 33,
        RSP = 34,
        Radio1TT = 35,
        Subblock = 36,
        _IEC60870_101 = 37,
        serial_port__dnp3_0 = 44,
        serial_port__dnp3_0_master = 45,
        serial_port__dnp3_0_slave = 46,
        serial_port__ios = 47,
        serial_port__modbus = 48,
        serial_port__mos = 49,
        serial_port__siemens_sicam_plus = 50,
        Main = 51,
        ChannelSocket = 52,
    }
}
