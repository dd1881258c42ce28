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
        Processing
    }
}
