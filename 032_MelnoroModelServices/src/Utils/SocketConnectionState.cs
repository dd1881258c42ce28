namespace Melnoro.Model.Services.Utils
{
    public enum SocketConnectionState
    {
        /// <summary>
        /// Unknown is the default value before any check.
        /// </summary>
        Unknown,          // Неизвестное состояние

        Available,        // Возможно соединение с хостом

        Unavailable       // Нет соединения с хостом
    }
}
