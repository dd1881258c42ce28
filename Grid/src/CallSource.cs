namespace Grid
{
    /// <summary>
    /// Источник вызова (только для внутренних целей)
    /// </summary>
    public enum CallSource
    {
        /// <summary>
        /// Внутренний источник вызова
        /// </summary>
        Internal = 0,
        /// <summary>
        /// Внешний источник вызова
        /// </summary>
        External = 1
    }
}
