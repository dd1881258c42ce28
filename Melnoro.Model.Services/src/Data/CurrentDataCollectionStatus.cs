namespace Melnoro.Model.Services.Data
{
    /// <summary>
    /// Результат последнего опроса текущих данных
    /// </summary>
    public enum CurrentDataCollectionStatus
    {
        /// <summary>
        /// Опрос ещё не выполнялся
        /// </summary>
        NotSurveyed,
        /// <summary>
        /// Данные собраны
        /// </summary>
        Collected,
        /// <summary>
        /// Ошибка опроса
        /// </summary>
        PollingError,
        /// <summary>
        /// Нет данных
        /// </summary>
        NotDataAvailable,
        /// <summary>
        /// Ошибка разбора данных
        /// </summary>
        ParseDataError
    }
}
