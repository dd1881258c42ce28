namespace Melnoro.IKPBasis.Oscillograms
{
    /// <summary>
    /// Тип списка осциллограмм
    /// </summary>
    public enum OscListVersionKPR
    {
        /// <summary>
        /// Список 1
        /// </summary>
        V1 = 1,

        /// <summary>
        /// Список 2
        /// </summary>
        V2 = 2,
    }
}
