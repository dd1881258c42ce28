namespace Melnoro.IKPBasis.MelnoroProject
{
    /// <summary>
    /// Уровень логирования МЭК 104
    /// </summary>
    public enum LogIEC60870Level
    {
        /// <summary>
        /// The values run from 0 upward in order of increasing detail, so levels can be compared
        /// with &lt; and &gt;.
        /// </summary>
        Off,
        Minimum,
        Messages,
        Full,
    }
}
