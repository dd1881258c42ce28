/*
 * Device types numbered in declaration order, from Unknown = 0 through PLC_QNX_x86 = 12. EMPTY and
 * KP04 are pinned at 13 and 14.
 */
namespace Melnoro.IKPBasis.Identification
{
    /// <summary> Тип устройства </summary>
    public enum ETypeDevice
    {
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
        /// <summary>
        /// Inserting a member above this one shifts PLC_QNX_x86 onto 13, where it would collide
        /// with EMPTY.
        /// </summary>
        EMPTY = 13,
        KP04 = 14,
    }
}
