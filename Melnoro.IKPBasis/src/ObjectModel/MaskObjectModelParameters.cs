/*
 * 64-bit export mask of object model parameters. Each parameter owns one bit, from Ia at bit 0 to
 * U0 at bit 33, and they combine by OR.
 */
namespace Melnoro.IKPBasis.ObjectModel
{
    /// <summary>
    /// Маска экспорта параметров режима ОМ
    /// </summary>
    public enum MaskObjectModelParameters : ulong
    {
        None = 0,

        Ia = 1 << 0,

        Ua = 1 << 1,

        Ib = 1 << 2,

        Ub = 1 << 3,

        Ic = 1 << 4,

        Uc = 1 << 5,

        In = 1 << 6,

        Sa = 1 << 7,

        Sb = 1 << 8,

        Sc = 1 << 9,

        Pa = 1 << 10,

        Pb = 1 << 11,

        Pc = 1 << 12,

        Qa = 1 << 13,

        Qb = 1 << 14,

        Qc = 1 << 15,

        Uab = 1 << 16,

        Ubc = 1 << 17,

        Uca = 1 << 18,

        /// <summary>
        /// Example: Ia | Ua | F gives 1 + 2 + 524288 = 524291.
        /// </summary>
        F = 1 << 19,

        CosA = 1 << 20,

        CosB = 1 << 21,

        CosC = 1 << 22,

        Ps = 1 << 23,

        Qs = 1 << 24,

        Ss = 1 << 25,

        T = 1 << 26,

        Coss = 1 << 27,

        I1 = 1 << 28,

        I2 = 1 << 29,

        I0 = 1 << 30,

        /// <summary>
        /// From bit 31 onward the shift is done on ulong. On int, 1 &lt;&lt; 31 is negative, and 1
        /// &lt;&lt; 32 gives 1 because the int shift count keeps only its low 5 bits.
        /// </summary>
        U1 = (ulong)1 << 31,

        U2 = (ulong)1 << 32,

        U0 = (ulong)1 << 33,
    }
}
