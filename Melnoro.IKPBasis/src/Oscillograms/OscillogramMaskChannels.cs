namespace Melnoro.IKPBasis.Oscillograms
{
    using System;

    /// <summary>
    /// Маска отображаемого канала осциллограммы
    /// </summary>
    [Flags]
    public enum OscillogramMaskChannels : uint
    {
        None = 0x00000000,
        /// <summary>
        /// The six phase bits match the low six bits of EnvelopeMaskChannels, so a value can be
        /// masked with 0x3F between the two.
        /// </summary>
        Ia = 0x00000001,
        Ua = 0x00000002,
        Ib = 0x00000004,
        Ub = 0x00000008,
        Ic = 0x00000010,
        Uc = 0x00000020,
        /// <summary>
        /// I2, I0 and INVar take the bits they have in EnvelopeMaskChannels: both masks are read from
        /// the same property (OscillogrammEnvelopeConfig).
        /// </summary>
        I2 = 0x00000400,
        I0 = 0x00000800,
        INVar = 0x00008000,
    }
}
