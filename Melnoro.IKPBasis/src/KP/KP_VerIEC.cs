namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Версии протокола IEC 101\104
    /// </summary>
    public enum KP_VerIEC
    {
        /// <summary>
        /// Unknown is 0, so a zero-initialised field reads as an unknown version.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Версии 2.0 - 2.3
        /// </summary>
        V1 = 1,

        /// <summary>
        /// Версии 2.4 и 3.0
        /// </summary>
        V2 = 2,
        NotInicialized = 3,
    };
}
