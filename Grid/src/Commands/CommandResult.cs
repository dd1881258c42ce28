namespace Grid.Commands
{
    using System;

    /// <summary>
    /// Результат выполнения команды объектом
    /// </summary>
    [Serializable]
    public enum CommandResult
    {
        /// <summary>
        /// Успешного выполнения
        /// </summary>
        Successed,
        /// <summary>
        /// Не удалась. 
        /// </summary>
        Failed,
        /// <summary>
        /// Отменена. 
        /// </summary>
        Canceled,
        /// <summary>
        /// Не поддерживается объектом. 
        /// </summary>
        Unsupported,
        /// <summary>
        /// Стоит в очереди. 
        /// </summary>
        Queued,
        /// <summary>
        /// В процессе опроса. 
        /// </summary>
        Processing,
        /// <summary>
        /// Results the services use that the list lacked: not run yet, created, busy, timed out,
        /// rejected, refused for a wrong firmware version.
        /// </summary>
        None,
        Created,
        Busy,
        Timeout,
        Rejected,
        Error_WrongVersion
    }
}
