using System;

namespace Melnoro.IKPBasis.Identification
{
    /// <summary> Функции программного обеспечения </summary>
    [Flags]
    public enum ESWFunctions
    {
        /// <summary>
        /// Flag combination; CONFIG_JSON and RIGHTS_EXT share bit 0x10, so testing for either also
        /// matches the other.
        /// </summary>
        Unknown = 0,
        VALNEVIA_OS_LINUX = 0x01,
        RADIO_CLOCK_AND_PRIORITY = 0x02,
        ADDRESSING_TABLE = 0x04,
        TIMEZONE_OFFSET = 0x08,
        CONFIG_JSON = 0x10,
        RIGHTS_EXT = 0x10,
        UPD_ST = 0x20,
        TRANSFIL_IEC_V2 = 0x40,
        OID_V2 = 0x80,
        /// <summary>
        /// Bits here do not line up with the same-named members of KP_Capabilities, so values
        /// cannot be cast between the two enums.
        /// </summary>
        EVN_IVKE = 0x0100,
        HOT_STANDBY = 0x0200,
        NET_CONF = 0x0400,
        SYS_TIME = 0x0800,
        QUERY_VIA_FILE = 0x1000,
        JOURNAL_TU = 0x2000,
        SERVICE_CMD = 0x4000,
        QUERY_IZM = 0x8000,
        QUERY_SENT_DATA = 0x10000,
    }
}
