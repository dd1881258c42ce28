namespace Melnoro.IKPBasis.Oscillograms
{
    using System;

    /// <summary>
    /// Маска для сохранения файлов в формате COMTRADE
    /// </summary>
    [Flags]
    public enum SaveToComtradeMask
    {
        /// <summary>
        /// Both flags may be set together, giving 0x0003, to export the oscillogram and the
        /// envelope.
        /// </summary>
        None = 0x0000,

        Oscillogram = 0x0001,

        Envelope = 0x0002,
    }
}
