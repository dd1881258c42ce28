// Stand-in for the lib60870 fork: the IEC 60870-5-101/104 type identifications, causes of transmission and
// qualifiers (values as the standard gives them; the fork's own types in the private range 128..255).
namespace lib60870.CS101
{
    public enum TypeID : byte
    {
        M_SP_NA_1 = 1,
        M_SP_TA_1 = 2,
        M_DP_NA_1 = 3,
        M_BO_NA_1 = 7,
        M_ME_NA_1 = 9,
        M_ME_NB_1 = 11,
        M_ME_NC_1 = 13,
        M_ME_TC_1 = 14,
        M_IT_NA_1 = 15,
        M_ME_ND_1 = 21,
        M_SP_TB_1 = 30,
        M_BO_TB_1 = 33,
        M_ME_TE_1 = 35,
        M_ME_TF_1 = 36,
        M_IT_TB_1 = 37,
        C_SC_NA_1 = 45,
        C_SE_NB_1 = 49,
        C_SE_NC_1 = 50,
        C_BO_NA_1 = 51,
        M_EI_NA_1 = 70,
        C_IC_NA_1 = 100,
        C_CI_NA_1 = 101,
        C_RD_NA_1 = 102,
        C_CS_NA_1 = 103,
        F_FR_NA_1 = 120,
        F_SR_NA_1 = 121,
        F_SC_NA_1 = 122,
        F_LS_NA_1 = 123,
        F_AF_NA_1 = 124,
        F_SG_NA_1 = 125,
        /// <summary>The fork's string parameter (private range).</summary>
        P_AC_NA_1 = 128,
        /// <summary>The fork's authorisation command carrying the password (private range).</summary>
        C_AU_NA_1 = 129,
    }

    public enum CauseOfTransmission : byte
    {
        /// <summary>Not used by the standard; the fork's devices send time-tagged answers with it.</summary>
        UNKNOWN = 0,
        PERIODIC = 1,
        BACKGROUND_SCAN = 2,
        SPONTANEOUS = 3,
        INITIALIZED = 4,
        REQUEST = 5,
        ACTIVATION = 6,
        ACTIVATION_CON = 7,
        DEACTIVATION = 8,
        DEACTIVATION_CON = 9,
        ACTIVATION_TERMINATION = 10,
        FILE_TRANSFER = 13,
        INTERROGATED_BY_STATION = 20,
        INTERROGATED_BY_GROUP_1 = 21,
        INTERROGATED_BY_GROUP_16 = 36,
        REQUESTED_BY_GENERAL_COUNTER = 37,
        UNKNOWN_TYPE_ID = 44,
        UNKNOWN_CAUSE_OF_TRANSMISSION = 45,
        UNKNOWN_COMMON_ADDRESS_OF_ASDU = 46,
        UNKNOWN_INFORMATION_OBJECT_ADDRESS = 47,
    }

    /// <summary>Qualifier of interrogation (QOI): 20 the station, 21..36 the groups 1..16.</summary>
    public static class QualifierOfInterrogation
    {
        public const byte UNDEFINED = 0;
        public const byte STATION = 20;
        public const byte GROUP_1 = 21;
        public const byte GROUP_2 = 22;
        public const byte GROUP_3 = 23;
        public const byte GROUP_4 = 24;
        public const byte GROUP_5 = 25;
        public const byte GROUP_6 = 26;
        public const byte GROUP_7 = 27;
        public const byte GROUP_8 = 28;
        public const byte GROUP_9 = 29;
        public const byte GROUP_10 = 30;
        public const byte GROUP_11 = 31;
        public const byte GROUP_12 = 32;
        public const byte GROUP_13 = 33;
        public const byte GROUP_14 = 34;
        public const byte GROUP_15 = 35;
        public const byte GROUP_16 = 36;
    }

    /// <summary>How time tags are coded: local time, or with the "time is UTC" meaning of the fork.</summary>
    public enum TypeFormat
    {
        FORMAT_CP56Time2a,
        FORMAT_CP56Time2aAsUTC,
    }

    /// <summary>Name of file (NOF).</summary>
    public enum NameOfFile : ushort
    {
        CODE_TRANSPARENT_FILE = 1,
    }

    /// <summary>Outcome of a file transfer, handed to the sender or receiver.</summary>
    public enum FileErrorCode
    {
        Success,
        Timeout,
        FileNotReady,
        SectionNotReady,
        UnknownCa,
        UnknownIoa,
        UnknownService,
        ProtocolError,
        AbortedByRemote,
        AbortedByCancel,
    }
}
