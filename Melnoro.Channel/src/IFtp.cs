namespace Melnoro.Channel
{
    using System;
    using System.IO;

    /// <summary>
    /// Реализует возможность удаленного ftp-доступа
    /// </summary>
    public interface IFtp
    {
        /// <summary>
        /// Имя или IP-адрес удаленного хоста
        /// </summary>
        string Host { get; }

        /// <summary>
        /// Порт
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Пароль
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Имя пользователя для аутенфикации
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Тайм-аут в мс для операций обмена с сервером
        /// </summary>
        int TimeoutAnswer { get; }

        /// <summary>
        /// Запросить файл у удаленного хоста
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Имя файла на удаленном хосте</param>
        /// <param name="callback">Функция обратного вызова. Will be called when operation complete with some result</param>
        void BeginGetFile(int operationId, string fileName, Action<GetFileCallbackArgs> callback);

        /// <summary>
        /// Отослать файл удаленному хосту
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Имя файла на удаленном хосте</param>
        /// <param name="fileContent">Поток исходящих данных</param>
        /// <param name="executable">Отсылаемый файл является исполняемым?</param>
        /// <param name="callback">Функция обратного вызова. Will be called when operation complete with some result</param>
        void BeginPutFile(int operationId, string fileName, Stream fileContent, bool executable, Action<PutFileCallbackArgs> callback);

        /// <summary>
        /// Удалить файл на удаленном хосте
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Полное имя файла (вместе с путём)</param>
        /// <param name="callback">Функция обратного вызова. Will be called when operation complete with some result</param>
        void BeginRemoveFile(int operationId, string fileName, Action<RemoveFileCallbackArgs> callback);

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        void Dispose();

        /// <summary>
        /// Установить параметры обмена для IFtp
        /// </summary>
        /// <param name="host">Адрес хоста</param>
        /// <param name="port">Порт</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="timeoutAnswer">Тайм-аут обмена в мс</param>
        void SetUp(string host, int port, string userName, string password, int timeoutAnswer);

        /// <summary>
        /// Установить параметры обмена для IFtp
        /// </summary>
        /// <param name="timeoutAnswer">Тайм-аут обмена в мс</param>
        void SetUp(int timeoutAnswer);
    }
}
