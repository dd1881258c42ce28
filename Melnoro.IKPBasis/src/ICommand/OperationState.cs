namespace Melnoro.IKPBasis.ICommand
{
    /// <summary>
    /// Состояние выполнения команды
    /// </summary>
    public enum OperationState
    {
        /// <summary>
        /// Операция стоит в очереди на выполнение
        /// </summary>
        Queued,
        /// <summary>
        /// Операция выполняется
        /// </summary>
        InWork,
        /// <summary>
        /// Операция прервана пользователем
        /// </summary>
        Canceled,
        /// <summary>
        /// Операция выполнена успешно
        /// </summary>
        Completed,
        /// <summary>
        /// В процессе выполнения произошла ошибка
        /// </summary>
        Error,
        /// <summary>
        /// Операция отменяется (канал прерывает её)
        /// </summary>
        Cancelling
    }
}
