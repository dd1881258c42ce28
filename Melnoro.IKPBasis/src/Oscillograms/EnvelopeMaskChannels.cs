/*
 * Bit flags for envelope channels: each channel owns one bit in the low 16 bits of a uint, and
 * channel sets combine with bitwise OR.
 */
namespace Melnoro.IKPBasis.Oscillograms
{
    using System;

    /// <summary>
    /// Маска огибающих
    /// </summary>
    [Flags]
    public enum EnvelopeMaskChannels : uint
    {
        None = 0x00000000,
        Ia = 0x00000001,
        Ua = 0x00000002,
        Ib = 0x00000004,
        Ub = 0x00000008,
        Ic = 0x00000010,
        Uc = 0x00000020,
        /// <summary>
        /// From here up, the bits have no match in OscillogramMaskChannels, except I2, I0 and
        /// INVar.
        /// </summary>
        Uab = 0x00000040,
        Ubc = 0x00000080,
        Uca = 0x00000100,
        I1 = 0x00000200,
        I2 = 0x00000400,
        I0 = 0x00000800,
        U1 = 0x00001000,
        U2 = 0x00002000,
        U0 = 0x00004000,
        INVar = 0x00008000,
    }
}
