namespace Melnoro.Model.Iec870.KP
{
    /// <summary>
    /// Negative Unknown means a default(IEC_ChannelProtocol) of 0 reads as IEC101, not as Unknown.
    /// </summary>
    public enum IEC_ChannelProtocol
    {
        Unknown = -1,

        IEC101 = 0,

        IEC104 = 1,

        MODBUS_RTU = 2,

        MI_120_1 = 3, // ASKUE (NOT IEC)

        MI_120_3 = 4, // ASKUE (NOT IEC)

        MODBUS_TCP = 5,

        DLMS_TCP_HDLC = 6, // ASKUE (NOT IEC)

        DLMS_HDLC = 7, // ASKUE (NOT IEC)
    }
}
