/*
 * Wraps one FluentFTP client to read, delete and write files on an FTP server, and reports each
 * operation through a callback whose context carries the caller's operation id. SetUp fills in the
 * host, credentials and timeouts. Each Begin method then either runs its work on a pool task at
 * once or connects first and runs the work in the connect continuation. GetFile, RemoveFile and
 * PutFile share the client and take one lock around their server exchange, so transfers run one at
 * a time. Each of them sends its zero-progress callback before it waits for that lock.
 */
using System;
using System.IO;
using System.Net;
using FluentFTP;
using NLog;
using Melnoro.IKPBasis;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс доступа к серверам по протоколу FTP
    /// </summary>
    public class Ftp : IDisposable, IFtp
    {
        /// <summary>
        /// The one client every operation uses; its connection and settings are shared state, so
        /// the helpers guard their transfers with the lock below.
        /// </summary>
        private readonly FtpClient _ftpClient;
        /// <summary>
        /// Held by GetFile, RemoveFile and PutFile for their whole server exchange, so a read,
        /// delete or write never overlaps another on the same client.
        /// </summary>
        private readonly object _syncRoot = new object();
        private const int DefaultPort = 21;

        /// <summary>
        /// Создает экземпляр класса доступа к серверам по протоколу FTP
        /// </summary>
        public Ftp()
        {
            _ftpClient = new FtpClient();
        }

        /// <summary>
        /// Уничтожает подключение к FTP-серверу
        /// </summary>
        public void Dispose()
        {
            _ftpClient.Dispose();
        }

        /// <summary>
        /// Инициализирует подключение к FTP-серверу
        /// </summary>
        /// <param name="host">Адрес сервера</param>
        /// <param name="port">Порт сервера ( 1-65535 )</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="timeoutAnswer">Таймаут ожидания ответа в мс</param>
        public void SetUp(string host, int port, string userName, string password, int timeoutAnswer = 15000)
        {
            // Drops any current connection first, so the next Begin call reconnects with the
            // settings below; a failure here is only logged, and setup goes on.
            try
            {
                _ftpClient.Disconnect();
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
            }

            _ftpClient.SocketKeepAlive = false;
            _ftpClient.EnableThreadSafeDataConnections = false;
            _ftpClient.EncryptionMode = FtpEncryptionMode.None;
            _ftpClient.DataConnectionType = FtpDataConnectionType.PASV;
            _ftpClient.Host = host;
            // The caller's port goes through GetValidTCPPort, with 21 given as its default value.
            _ftpClient.Port = port.GetValidTCPPort(DefaultPort);
            _ftpClient.StaleDataCheck = false;
            _ftpClient.Credentials = new NetworkCredential(userName, password);
            _ftpClient.SetWorkingDirectory(@"/");
            _ftpClient.InternetProtocolVersions = FtpIpVersion.IPv4;
            // One millisecond value, 15000 by default, sets the connect, data-connect and both
            // read timeouts; TimeoutAnswer reads it back from ConnectTimeout.
            _ftpClient.ConnectTimeout = timeoutAnswer;
            _ftpClient.DataConnectionConnectTimeout = timeoutAnswer;
            _ftpClient.DataConnectionReadTimeout = timeoutAnswer;
            _ftpClient.ReadTimeout = timeoutAnswer;
        }

        /// <summary>
        /// Инициализирует подключение к FTP-серверу
        /// </summary>
        /// <param name="timeoutAnswer">Таймаут ожидания ответа в мс</param>
        public void SetUp(int timeoutAnswer)
        {
            // Changes only the four timeouts, without disconnecting and without touching the host
            // or credentials.
            _ftpClient.ConnectTimeout = timeoutAnswer;
            _ftpClient.DataConnectionConnectTimeout = timeoutAnswer;
            _ftpClient.DataConnectionReadTimeout = timeoutAnswer;
            _ftpClient.ReadTimeout = timeoutAnswer;
        }

        /// <summary>
        /// Чтение файла с FTP-сервера (асинхронный)
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="callback">Метод, который будет вызван по мере выполнения операции</param>
        public void BeginGetFile(int operationId, string fileName,
            Action<GetFileCallbackArgs> callback)
        {
            // The context carries the caller's id and file name into every callback of this read.
            var context = new FileContext(operationId, fileName);
            // When the client is connected, the read starts at once on a pool task; otherwise
            // BeginConnect connects first, and the read runs in its continuation.
            if (_ftpClient.IsConnected)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => GetFile(callback, context));
            }
            else
            {
                BeginConnect(
                    ar =>
                    {
                        // The context comes back through AsyncState, which holds the state passed
                        // to BeginConnect.
                        var innerContext = (FileContext)ar.AsyncState;
                        try
                        {
                            // EndConnect throws the connect error here, so a failed connect skips
                            // GetFile and lands in the catch as a Failed callback.
                            EndConnect(ar);
                            GetFile(callback, innerContext);
                        }
                        catch (Exception e)
                        {
                            LogManager.GetCurrentClassLogger()
                                .Error(e, "Сбой при подключении по FTP");
                            // For a failed connect this is the only callback: no zero-progress
                            // Work call comes before it.
                            callback(new GetFileCallbackArgs(innerContext, OperationState.Failed, e));
                        }
                    },
                    context);
            }
        }

        /// <summary>
        /// Удаление файла на FTP-сервере (асинхронный)
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="callback">Метод, который будет вызван по мере выполнения операции</param>
        public void BeginRemoveFile(int operationId, string fileName,
            Action<RemoveFileCallbackArgs> callback)
        {
            var context = new FileContext(operationId, fileName);
            // Same connect-or-run pattern as BeginGetFile. Two removals started together run
            // one after another on the shared client.
            if (_ftpClient.IsConnected)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => RemoveFile(callback, context));
            }
            else
            {
                BeginConnect(
                    ar =>
                    {
                        var innerContext = (FileContext)ar.AsyncState;
                        try
                        {
                            EndConnect(ar);
                            RemoveFile(callback, innerContext);
                        }
                        catch (Exception e)
                        {
                            LogManager.GetCurrentClassLogger()
                                .Error(e, "Сбой при подключении по FTP");
                            // The Failed state is passed explicitly, because
                            // RemoveFileCallbackArgs takes the state together with the error.
                            callback(new RemoveFileCallbackArgs(innerContext, OperationState.Failed, e));
                        }
                    },
                    context);
            }
        }

        /// <summary>
        /// Записывает файл на FTP-сервер
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="fileContent">Содержимое файла</param>
        /// <param name="executable">Исполняемый файл</param>
        /// <param name="callback">Метод, который будет вызван по мере выполнения операции</param>
        public void BeginPutFile(int operationId, string fileName, Stream fileContent,
            bool executable, Action<PutFileCallbackArgs> callback)
        {
            // The write context keeps the source stream and the executable flag, which PutFile
            // uses to rewind the stream and to choose the chmod value.
            var context = new PutFileContext(operationId, fileName, fileContent, executable);
            if (_ftpClient.IsConnected)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => PutFile(callback, context));
            }
            else
            {
                BeginConnect(
                    ar =>
                    {
                        var innerContext = (PutFileContext)ar.AsyncState;
                        try
                        {
                            EndConnect(ar);
                            PutFile(callback, innerContext);
                        }
                        catch (Exception e)
                        {
                            LogManager.GetCurrentClassLogger()
                                .Error(e, "Сбой при подключении по FTP");
                            // PutFileCallbackArgs built with an error always sets Failed, so no
                            // state is passed.
                            callback(new PutFileCallbackArgs(innerContext, e));
                        }
                    },
                    context);
            }
        }

        // FluentFTP 33 has no BeginConnect/EndConnect: the connect runs on a task, which is the IAsyncResult
        // (AsyncState is the state given) that the callback gets; EndConnect rethrows the connect error.
        private void BeginConnect(AsyncCallback callback, object state) =>
            System.Threading.Tasks.Task.Factory.StartNew(s => _ftpClient.Connect(), state).ContinueWith(t => callback(t));

        /// <summary>
        /// GetAwaiter().GetResult() rethrows the task's own exception rather than an
        /// AggregateException, so the catch in each Begin method sees the FluentFTP error itself.
        /// </summary>
        private static void EndConnect(IAsyncResult ar) => ((System.Threading.Tasks.Task)ar).GetAwaiter().GetResult();

        #region IFtp Members

        /// <summary>
        /// Адрес FTP-cервера
        /// </summary>
        public string Host =>
            _ftpClient?.Host;

        /// <summary>
        /// Порт FTP-cервера
        /// </summary>
        public int Port => _ftpClient?.Port ?? DefaultPort;

        /// <summary>
        /// Ля пользователя для авторизации на FTP-cервере
        /// </summary>
        public string UserName =>
            _ftpClient?.Credentials?.UserName;

        /// <summary>
        /// Пароль для авторизации на FTP-cервере
        /// </summary>
        public string Password =>
            _ftpClient?.Credentials?.Password;

        /// <summary>
        /// Таймаут ожидания ответа в мс
        /// </summary>
        public int TimeoutAnswer =>
            _ftpClient.ConnectTimeout;

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Reads the whole file into memory under the lock, sends a progress callback after each
        /// chunk, and ends with a Done callback that carries the bytes.
        /// </summary>
        private void GetFile(Action<GetFileCallbackArgs> callback, FileContext ctx)
        {
            // Sent before the lock, so a read that waits behind another operation already reports
            // Work with progress 0.
            callback(new GetFileCallbackArgs(ctx, 0));
            // The lock covers the whole try, including the catch and every callback inside it, so
            // a slow callback holds up the other operations.
            lock (_syncRoot)
            try
            {
                using (Stream ftpStream = _ftpClient.OpenRead(ctx.FileName, FtpDataType.Binary))
                {
                    // The file is read in 65536-byte chunks. A 100000-byte file reports
                    // 65536/100000 = 0.65536 and then 1.0; an empty file reports nothing after the
                    // first 0.
                    var data = new byte[65536];
                    var result = new MemoryStream();

                    try
                    {
                        int read;
                        while ((read = ftpStream.Read(data, 0, data.Length)) > 0)
                        {
                            result.Write(data, 0, read);
                            var progress = ((double)ftpStream.Position) /
                                           ftpStream.Length;
                            callback(new GetFileCallbackArgs(ctx, progress));
                        }
                    }
                    finally
                    {
                        // The data stream is closed before the reply is read, since the server
                        // sends the transfer's final reply only after the data connection ends; a
                        // non-success reply throws into the outer catch and becomes a Failed
                        // callback.
                        ftpStream.Close();
                        var reply = _ftpClient.GetReply();
                        if (!reply.Success)
                        {
                            throw new FtpCommandException(reply);
                        }
                    }
                    // Done with the collected bytes and progress 1; an empty file gives an empty,
                    // non-null array.
                    callback(new GetFileCallbackArgs(ctx, result.ToArray()));
                }
            }
            catch (Exception exception)
            {
                // A message containing "No such file" counts as a missing file and is reported as
                // Done with FileContent null and progress 0, so callers can tell a missing file
                // from an empty one by the null array.
                if (exception.Message.Contains("No such file"))
                {
                    callback(new GetFileCallbackArgs(ctx));
                    return;
                }
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при чтении файла");
                callback(new GetFileCallbackArgs(ctx, OperationState.Failed, exception));
            }
        }

        /// <summary>
        /// Deletes the file if the server reports that it exists; a file that is already gone still
        /// ends with Done.
        /// </summary>
        private void RemoveFile(Action<RemoveFileCallbackArgs> callback, FileContext ctx)
        {
            // As in GetFile, the zero-progress Work callback goes out before the lock is taken.
            callback(new RemoveFileCallbackArgs(ctx, 0));
            lock (_syncRoot)
            try
            {
                // A missing file skips DeleteFile and goes straight to Done, so deleting the same
                // name twice reports Done both times.
                if (_ftpClient.FileExists(ctx.FileName))
                {
                    _ftpClient.DeleteFile(ctx.FileName);
                }
                callback(new RemoveFileCallbackArgs(ctx));
            }
            catch (Exception exception)
            {
                // Errors whose message holds "No such file" also end as Done, without logging.
                if (exception.Message.Contains("No such file"))
                {
                    callback(new RemoveFileCallbackArgs(ctx));
                    return;
                }
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при удалении файла");
                callback(new RemoveFileCallbackArgs(ctx, OperationState.Failed, exception));
            }
        }

        /// <summary>
        /// Writes the source stream to the server, retries once after creating the target folder if
        /// the first write throws, and then sets permissions; each run ends with one Done or Failed
        /// callback.
        /// </summary>
        private void PutFile(Action<PutFileCallbackArgs> callback, PutFileContext ctx)
        {
            callback(new PutFileCallbackArgs(ctx, 0));
            lock (_syncRoot)
            try
            {
                // The position before writing is kept, so a failed first attempt replays from the
                // same point and not from where it stopped.
                long startPosition = ctx.FileContent.Position;
                try
                {
                    OpenWriteFile(callback, ctx);
                }
                catch (Exception)
                {
                    // Any exception from the first write is taken as a possibly missing folder:
                    // the stream is rewound, the folder is created if absent, and the write runs
                    // once more; a second failure goes to the outer catch.
                    ctx.FileContent.Position = startPosition;
                    // For "data/in/a.bin" the folder is "data/in"; on Windows GetDirectoryName
                    // returns backslashes, which are turned back into FTP slashes.
                    string folderPath = (Path.GetDirectoryName(ctx.FileName)).Replace(@"\", @"/");
                    if (!_ftpClient.DirectoryExists(folderPath))
                    {
                        // The true argument asks FluentFTP to create any missing parent folders as
                        // well.
                        _ftpClient.CreateDirectory(folderPath, true);
                    }
                    OpenWriteFile(callback, ctx);
                }
                try
                {
                    // Executable files get the integer 777 and all others 666, passed to Chmod as
                    // is.
                    int permissions = ctx.IsExecutable ? 777 : 666;
                    _ftpClient.Chmod(ctx.FileName, permissions);

                    // A non-success reply is turned into an exception, so it reaches the catch
                    // below just like a Chmod error.
                    var reply = _ftpClient.GetReply();
                    if (!reply.Success)
                    {
                        throw new FtpCommandException(reply);
                    }
                }
                catch (Exception exception)
                {
                    LogManager.GetCurrentClassLogger()
                        .Error(exception, "Сбой при вызове chmod");
                    // A chmod failure reports Failed even though the content is already on the
                    // server, and the return keeps a Done from following.
                    callback(new PutFileCallbackArgs(ctx, exception));
                    return;
                }
                callback(new PutFileCallbackArgs(ctx));
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при записи файла");
                // Reached when the retried write or the folder check or creation throws; the
                // upload is reported as Failed.
                callback(new PutFileCallbackArgs(ctx, exception));
            }
        }

        /// <summary>
        /// Copies the source stream from its current position to a server file in 65536-byte chunks
        /// and sends a Work callback after each chunk; it does not read the server's reply.
        /// </summary>
        private void OpenWriteFile(Action<PutFileCallbackArgs> callback, PutFileContext ctx)
        {
            using (Stream ftpStream = _ftpClient.OpenWrite(ctx.FileName, FtpDataType.Binary, true)
            )
            {
                var data = new byte[65536];

                try
                {
                    int read;
                    while ((read = ctx.FileContent.Read(data, 0, data.Length)) > 0)
                    {
                        ftpStream.Write(data, 0, read);
                        // Progress is the position over the whole source length. A stream starting
                        // at 50000 of 100000 bytes reads 50000 bytes in one chunk and reports 1.0
                        // straight away.
                        var progress = ((double)ctx.FileContent.Position) /
                                       ctx.FileContent.Length;
                        callback(new PutFileCallbackArgs(ctx, progress));
                    }
                }
                finally
                {
                    // Closing ends the data connection, which marks the end of the upload for the
                    // server.
                    ftpStream.Close();
                }
            }
        }

        #endregion
    }
}
