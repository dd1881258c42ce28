namespace Melnoro.IKPBasis.Oscillograms
{
    /// <summary>
    /// Разрядность АЦП осциллограммы
    /// </summary>
    public enum SampleBits
    {
        /// <summary>
        /// Each value equals the ADC bit count, so casting to int gives the sample width: E12 gives
        /// 12 bits.
        /// </summary>
        E8 = 8,
        E12 = 12,
        E16 = 16,
    }
}
