namespace Melnoro.Model.Services.Utils
{
    /// <summary>
    /// Состояние сокетного соединения
    /// </summary>
    public enum SocketConnectionState
    {
        /// <summary>
        /// Неизвестно, соединение вообще не проверялось
        /// Unknown is the default value before any check.
        /// </summary>
        Unknown,          // Неизвестное состояние

        /// <summary>
        /// Соединение проходит успешно
        /// </summary>
        Available,        // Возможно соединение с хостом

        /// <summary>
        /// Соединение не проходит
        /// </summary>
        Unavailable       // Нет соединения с хостом
    }
}
