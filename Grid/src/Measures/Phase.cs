namespace Grid.Measures
{
    /// <summary>
    /// Перечисление фаз
    /// </summary>
    public enum Phase
    {
        /// <summary>
        /// Неизвестная фаза
        /// </summary>
        NA = -1,

        /// <summary>
        /// Фазное напряжение
        /// </summary>
        Line,

        /// <summary>
        /// Фаза А
        /// </summary>
        A,

        /// <summary>
        /// Фаза В
        /// </summary>
        B,

        /// <summary>
        /// Фаза С
        /// </summary>
        C
    }
}
