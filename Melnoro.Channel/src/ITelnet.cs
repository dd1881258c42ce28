namespace Melnoro.Channel
{
    using System;

    /// <summary>
    /// Интерфейс для Telnet-клиента
    /// </summary>
    public interface ITelnet : IDisposable
    {
        /// <summary>
        /// Отправить команду
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="commandLine">Текст команды</param>
        /// <param name="waitAnswer">Ожидать ответ или нет</param>
        /// <param name="callback">Функция обратного вызова. Будет вызвана при выполнении команды либо при ошибке</param>
        void BeginCommandLine(int operationId, string commandLine, bool waitAnswer, Action<CommandLineCallbackArgs> callback);

        /// <summary>
        /// Отправить команду и указать период ожидания ответа
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="commandLine">Текст команды</param>
        /// <param name="waitAnswer">Ожидать ответ или нет</param>
        /// <param name="waitAnswerTimeoutMs">Макс время ожидания ответа (мс)</param>
        /// <param name="callback">Функция обратного вызова. Будет вызвана при выполнении команды либо при ошибке</param>
        void BeginCommandLine(int operationId, 
                              string commandLine, 
                              bool waitAnswer,
                              long waitAnswerTimeoutMs,
                              Action<CommandLineCallbackArgs> callback);

        /// <summary>
        /// Отправить команду
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="commandLine">Текст команды</param>
        /// <param name="waitAnswer">Ожидать ответ или нет</param>
        /// <param name="waitAnswerTimeoutMs">Макс. время ожидания ответа (мс)</param>
        /// <param name="waitExTimeoutMs">Время ожидания получения дополнительных данных (мс)</param>
        /// <param name="callback">Функция обратного вызова. Будет вызвана при выполнении команды либо при ошибке</param>
        void BeginCommandLine(int operationId,
                              string commandLine,
                              bool waitAnswer,
                              long waitAnswerTimeoutMs,
                              long waitExTimeoutMs,
                              Action<CommandLineCallbackArgs> callback);

        /// <summary>
        /// Отменить выполнение команд
        /// </summary>
        void Cancel();

        /// <summary>
        /// Имя или IP-адрес сервера
        /// </summary>
        string Host { get; }

        /// <summary>
        /// Есть ли подключение к серверу
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Пароль для авторизации
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Имя пользователя для авторизации
        /// </summary>
        string UserName { get; }
    }
}
