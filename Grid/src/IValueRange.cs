namespace Grid
{
    /// <summary>
    /// Границы для переменных состояния с дискретными значениями.
    /// </summary>
    public interface IValueRange
    {
        /// <summary>
        /// A named range from Min to Max in increments of Step.
        /// </summary>
        string Name { get; }
        double Min { get; }
        double Max { get; }
        double Step { get; }
    }
}
