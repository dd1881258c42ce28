namespace Melnoro.CfgFiles.Common.Lorap
{
    /// <summary>
    /// Уровень доступа
    /// </summary>
    public enum AccessLevel
    {
        /// <summary>
        /// The values are not consecutive: High = 16, not 2. Comparisons must use the numeric
        /// values.
        /// </summary>
        Low = 0,
        Medium = 1,
        High = 16
    }
}
