namespace Melnoro.ViewModel.PageViewModels.Oscillograms.Configuration
{
    /// <summary>
    /// Stored as a byte; All equals Oscillogram | Envelope (1 | 2 = 3), so the values act as two
    /// bits.
    /// </summary>
    public enum AdditionalSaveComtrade : byte
    {
        /// <summary>
        /// Доп сохранение не выполняется
        /// </summary>
        None = 0,
        /// <summary>
        /// Сохранить осциллограмму в comtrade
        /// </summary>
        Oscillogram = 1,
        /// <summary>
        /// Сохранить огибающую в comtrade
        /// </summary>
        Envelope = 2,
        /// <summary>
        /// Сохранить то и то
        /// </summary>
        All = 3
    }

}
