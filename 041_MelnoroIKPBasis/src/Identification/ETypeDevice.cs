namespace Melnoro.IKPBasis.Identification
{
    /// <summary> Тип устройства </summary>
    public enum ETypeDevice
    {
        /// <summary>
        /// Implicit values 0..12; a new model must be appended at the end to keep existing numbers.
        /// </summary>
        Unknown = 0,
        KPR_01M_v5,
        KPR_01M_KSZ8795,
        KPR_01MB_KSZ8795,
        KPR_01M_KSZ9477,
        KPR_01MB_KSZ9477,
        KPR_01M_PRU,
        KPR_01MB_PRU,
        MP_04_00_x86,
        MP_04_01_x86,
        MP_04_02_x86,
        MP_04_03_x86,
        PLC_QNX_x86,
        EMPTY = 13,
        KP04 = 14,
        KPR = 15,
        KPR01M = 16,
        KPR2S = 17,
        KPR2TOR = 18,
        KPR_Qi = 19,
        MP04 = 20,
        MR107 = 21,
        TOR10_Celeron = 22,
        USPD1M = 23,
        USPD1MTOR = 24,
        UShR1MS = 25,
        UShR1MSTOR = 26,
        W32 = 27,
    }
}
