/*
 * Flag word of controller software functions, in which each named bit can be combined with others
 * by bitwise OR and tested by mask or HasFlag.
 */
using System;

namespace Melnoro.IKPBasis.Identification
{
    /// <summary> Функции программного обеспечения </summary>
    [Flags]
    public enum ESWFunctions
    {
        /// <summary>
        /// HasFlag(Unknown) is true for every value, because the mask is zero, so test for "no
        /// functions" by equality with Unknown.
        /// </summary>
        Unknown = 0,
        VALNEVIA_OS_LINUX = 0x01,
        RADIO_CLOCK_AND_PRIORITY = 0x02,
        ADDRESSING_TABLE = 0x04,
        TIMEZONE_OFFSET = 0x08,
        CONFIG_JSON = 0x10,
        /// <summary>
        /// RIGHTS_EXT shares bit 0x10 with CONFIG_JSON, so any word with that bit set tests true
        /// for both names, and ToString may print either one.
        /// </summary>
        RIGHTS_EXT = 0x10,
        UPD_ST = 0x20,
        TRANSFIL_IEC_V2 = 0x40,
        OID_V2 = 0x80,
        EVN_IVKE = 0x0100,
        HOT_STANDBY = 0x0200,
        NET_CONF = 0x0400,
        SYS_TIME = 0x0800,
        QUERY_VIA_FILE = 0x1000,
        JOURNAL_TU = 0x2000,
        SERVICE_CMD = 0x4000,
        QUERY_IZM = 0x8000,
        QUERY_SENT_DATA = 0x10000,
        // The software function word of the controller: each name gives its bit value.
        SWFunc1024_BoolOutputs = 1024,
        SWFunc128_ProtocolIEC104 = 128,
        SWFunc16384_ProtocolIEC607 = 16384,
        SWFunc16_Siquenses = 16,
        SWFunc2048_AccessAutomatFunctions = 2048,
        SWFunc256_MemoryConfig = 256,
        /// <summary>
        /// These SWFunc members reuse bits of the names above. For example, 2 is also
        /// RADIO_CLOCK_AND_PRIORITY and 16 is also CONFIG_JSON, so both sets of names read the same
        /// word.
        /// </summary>
        SWFunc2_MaintenanceBinary = 2,
        SWFunc32768_SettingHardwareInputs = 32768,
        SWFunc32_AlgotitmList = 32,
        SWFunc4096_SecurityFunctions = 4096,
        SWFunc4_Scheme = 4,
        SWFunc512_BoolInputs = 512,
        SWFunc64_MasterDevice = 64,
        SWFunc65536_DownloadPresetValuesSwitches = 65536,
        SWFunc8192_FunctionProgrammableLogic = 8192,
        SWFunc8_Rms = 8,
    }
}
