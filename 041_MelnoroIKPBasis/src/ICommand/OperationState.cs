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
        Cancelling,

        // Имена, под которыми состояния операций пишут каналы и читают исполнители команд (032)
        Waiting = Queued,
        Started = InWork,
        InProgress = InWork,
        Success = Completed,
        Failed = Error,
        Cancelled = Cancelling,
        C_COMMAND_EXECUTING = InWork,
        C_COMMAND_EXECUTED = Completed,
        C_COMMAND_FAILED = Error
    }
}
