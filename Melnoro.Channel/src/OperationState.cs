namespace Melnoro.Channel
{
    /// <summary>
    /// Статус операции обмена
    /// </summary>
    public enum OperationState
    {
        /// <summary>
        /// Свободна
        /// </summary>
        Idle,

        /// <summary>
        /// Идет операция
        /// </summary>
        Work,

        /// <summary>
        /// Операция закончена успешно
        /// </summary>
        Done,

        /// <summary>
        /// Операция закончена неудачно
        /// </summary>
        Failed
    }
}
