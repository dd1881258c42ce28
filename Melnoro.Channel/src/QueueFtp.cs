/*
 * Offers the same file read, write and delete calls over one FluentFTP client, but runs them
 * through a queue. Each Begin method connects on the caller's thread if needed, then queues the
 * operation kind, its context and its callback. AddFileToQueue starts a single worker task when
 * none is live. ExecuteThread takes the items in order and runs GetFile, PutFile or RemoveFile one
 * at a time. The worker ends when the queue is empty, and WorkFiles doubles as the lock shared by
 * the enqueue and the worker's last dequeue. Connect failures are reported on the caller's thread
 * and all other callbacks on the worker.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using FluentFTP;
using NLog;
using Melnoro.IKPBasis;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс доступа к серверам по протоколу FTP с гарантией выполнения операций строго одна за другой
    /// </summary>
    public class QueueFtp : IDisposable, IFtp
    {
        private const int DefaultPort = 21;
        /// <summary>
        /// The one client every queued operation uses; the FtpClient property hands out the same
        /// instance.
        /// </summary>
        private FtpClient _ftpClient;
        /// <summary>
        /// Each item holds the operation kind, its context and its callback as plain objects;
        /// ExecuteThread casts them back by kind, so the three must match.
        /// </summary>
        private ConcurrentQueue<Tuple<FtpOperation, object, object>> WorkFiles;
        /// <summary>
        /// The current worker task, or null when none is live; both AddFileToQueue and
        /// ExecuteThread set it under the WorkFiles lock.
        /// </summary>
        private Task WorkingThread;

        /// <summary>
        /// Создает экземпляр класса доступа к серверам по протоколу FTP с гарантией выполнения операций строго одна за другой
        /// </summary>
        public QueueFtp()
        {
            _ftpClient = new FtpClient();
            WorkFiles = new ConcurrentQueue<Tuple<FtpOperation, object, object>>();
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
            // Disconnects first, so the next Begin call connects again with the new host, port,
            // credentials and timeouts; a disconnect error is only logged.
            try
            {
                _ftpClient.Disconnect();
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
            }

            _ftpClient.SocketKeepAlive = false;
            _ftpClient.EncryptionMode = FtpEncryptionMode.None;
            _ftpClient.DataConnectionType = FtpDataConnectionType.PASV;
            _ftpClient.Host = host;
            // The port handed in is passed through GetValidTCPPort, with 21 as the default it
            // receives.
            _ftpClient.Port = port.GetValidTCPPort(DefaultPort);
            _ftpClient.StaleDataCheck = false;
            _ftpClient.Credentials = new NetworkCredential(userName, password);
            _ftpClient.SetWorkingDirectory(@"/");
            // The same millisecond value, 15000 by default, sets all four timeouts; TimeoutAnswer
            // reads it back from ConnectTimeout.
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
            // Only the timeouts change, and the current connection is kept.
            _ftpClient.ConnectTimeout = timeoutAnswer;
            _ftpClient.DataConnectionConnectTimeout = timeoutAnswer;
            _ftpClient.DataConnectionReadTimeout = timeoutAnswer;
            _ftpClient.ReadTimeout = timeoutAnswer;
        }

        /// <summary>
        /// Уничтожает подключение к FTP-серверу
        /// </summary>
        public void Dispose()
        {
            if (_ftpClient != null)
            {
                _ftpClient.SocketKeepAlive = false;
            }
            // A task can be disposed only after it has finished: a worker still running is left to end.
            if (WorkingThread?.IsCompleted == true)
                WorkingThread.Dispose();
            // Disconnect and Dispose have no catch around them, so an error here reaches the
            // caller of Dispose.
            _ftpClient?.Disconnect();
            _ftpClient?.Dispose();
        }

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
        public int TimeoutAnswer => _ftpClient?.ConnectTimeout ?? 0;

        /// <summary>
        /// Экземпляр FluentFTP.FtpClient
        /// </summary>
        public FtpClient FtpClient => _ftpClient;

        /// <summary>
        /// Чтение файла с FTP-сервера (асинхронный)
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="callback">Метод, который будет вызван по мере выполнения операции</param>
        public void BeginGetFile(int operationId, string fileName,
            Action<GetFileCallbackArgs> callback)
        {
            // The context carries the caller's id and file name to every callback of this read.
            var context = new FileContext(operationId, fileName);
            try
            {
                // The connect happens on the caller's thread before anything is queued, so when
                // the client is not connected the caller blocks until the connect finishes or
                // fails.
                if (!_ftpClient.IsConnected)
                {
                    _ftpClient.Connect();
                }
                AddFileToQueue(FtpOperation.Download, context, callback);
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при подключении по FTP");
                // A connect error is reported at once as Failed on the caller's thread, and
                // nothing is queued.
                callback(new GetFileCallbackArgs(context, OperationState.Failed, exception));
            }
        }

        /// <summary>
        /// Runs only on the worker, one item at a time, so it takes no lock; it reads the whole
        /// file into memory, sends a Work callback per chunk and ends with Done and the bytes.
        /// </summary>
        private void GetFile(Action<GetFileCallbackArgs> callback, FileContext ctx)
        {
            // This zero-progress callback marks when the worker starts this item, not when it was
            // queued.
            callback(new GetFileCallbackArgs(ctx, 0));
            try
            {
                using (var ftpStream = _ftpClient.OpenRead(ctx.FileName, FtpDataType.Binary))
                {
                    // The file is read in 65536-byte chunks. A 150000-byte file reports about
                    // 0.4369, 0.8738 and 1.0; an empty file reports nothing after the first 0.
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
                        // The data stream is ended before GetReply, since the server sends the
                        // transfer's final reply only after the data connection closes; a
                        // non-success reply becomes an FtpCommandException and then a Failed
                        // callback.
                        ftpStream.Close();
                        ftpStream.Dispose();

                        var reply = _ftpClient.GetReply();
                        if (!reply.Success)
                        {
                            throw new FtpCommandException(reply);
                        }
                    }
                    // Done with the bytes and progress 1; an empty file gives an empty, non-null
                    // array.
                    callback(new GetFileCallbackArgs(ctx, result.ToArray()));
                }
            }
            catch (Exception exception)
            {
                // A "No such file" message marks a missing file: it is logged at Debug level and
                // reported as Done with FileContent null and progress 0.
                if (exception.Message.Contains("No such file"))
                {
                    LogManager.GetCurrentClassLogger().Debug(exception, "Файл {0} отсутствует", ctx.FileName);
                    callback(new GetFileCallbackArgs(ctx));
                    return;
                }
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при чтении файла");
                callback(new GetFileCallbackArgs(ctx, OperationState.Failed, exception));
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
            // The context keeps the source stream and the executable flag for the worker's write
            // and chmod steps.
            var context = new PutFileContext(operationId, fileName, fileContent, executable);
            try
            {
                if (!_ftpClient.IsConnected)
                {
                    _ftpClient.Connect();
                }
                AddFileToQueue(FtpOperation.Upload, context, callback);
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при подключении по FTP");
                // A connect error ends the upload as Failed before anything is queued.
                callback(new PutFileCallbackArgs(context, exception));
            }
        }

        /// <summary>
        /// Creates the target folder first if it is absent, writes the stream, checks the server's
        /// transfer reply and then sets permissions; each run ends with one Done or Failed
        /// callback.
        /// </summary>
        private void PutFile(Action<PutFileCallbackArgs> callback, PutFileContext ctx)
        {
            callback(new PutFileCallbackArgs(ctx, 0));
            try
            {
                // For "data/in/a.bin" the folder is "data/in"; the backslashes GetDirectoryName
                // returns on Windows become FTP slashes.
                string folderPath = (Path.GetDirectoryName(ctx.FileName)).Replace(@"\", @"/");
                if (!_ftpClient.DirectoryExists(folderPath))
                {
                    _ftpClient.CreateDirectory(folderPath);
                }
                // There is no second attempt here: an error during the write goes straight to the
                // outer catch.
                OpenWriteFile(callback, ctx);

                // The data stream is already closed, so this reads the server's reply for the
                // transfer; a non-success reply throws, and the upload is reported as Failed.
                var reply = _ftpClient.GetReply();
                if (!reply.Success)
                {
                    throw new FtpCommandException(reply);
                }

                try
                {
                    // Executable files get the integer 777 and all others 666, passed to Chmod as
                    // is.
                    int permissions = ctx.IsExecutable ? 777 : 666;
                    _ftpClient.Chmod(ctx.FileName, permissions);
                }
                catch (Exception exception)
                {
                    LogManager.GetCurrentClassLogger()
                        .Error(exception, "Сбой при вызове chmod");
                    // A chmod error reports Failed although the content is already written, and
                    // the return keeps a Done from following.
                    callback(new PutFileCallbackArgs(ctx, exception));
                    return;
                }
                callback(new PutFileCallbackArgs(ctx));
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при записи файла");
                // Covers the folder check and creation, the write and a failed transfer reply.
                callback(new PutFileCallbackArgs(ctx, exception));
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
            // The context carries the caller's id and file name to the callbacks of this delete.
            var context = new FileContext(operationId, fileName);
            try
            {
                if (!_ftpClient.IsConnected)
                {
                    // Connects on the caller's thread; on an error the catch reports Failed, and
                    // nothing is queued.
                    _ftpClient.Connect();
                }
                AddFileToQueue(FtpOperation.Remove, context, callback);
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger()
                    .Error(exception, "Сбой при подключении по FTP");
                callback(new RemoveFileCallbackArgs(context, OperationState.Failed, exception));
            }
        }

        /// <summary>
        /// Runs only on the worker; it deletes the file if it exists and reports Done whether or
        /// not the file was there.
        /// </summary>
        private void RemoveFile(Action<RemoveFileCallbackArgs> callback, FileContext ctx)
        {
            callback(new RemoveFileCallbackArgs(ctx, 0));
            try
            {
                // A missing file skips the delete, so removing the same name twice reports Done
                // both times.
                if (_ftpClient.FileExists(ctx.FileName))
                {
                    _ftpClient.DeleteFile(ctx.FileName);
                }
                callback(new RemoveFileCallbackArgs(ctx));
            }
            catch (Exception exception)
            {
                // Errors whose message holds "No such file" also count as a file already gone and
                // end as Done, without logging.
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
        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Queues one item and starts a worker only when no live one exists.
        /// </summary>
        private void AddFileToQueue(FtpOperation operation, object context, object callback)
        {
            // The queue, the check and the start are one step under the queue's lock, as the worker's last
            // dequeue is: an item is never left behind by a worker that is just ending.
            lock (WorkFiles)
            {
                WorkFiles.Enqueue(new Tuple<FtpOperation, object, object>(operation, context, callback));
                // A worker that exists and has not completed still has to dequeue under this lock,
                // so it picks up the new item, and no second worker is started.
                if ((WorkingThread != null) && (!WorkingThread.IsCompleted ||
                                                (WorkingThread.Status == TaskStatus.Running) ||
                                                (WorkingThread.Status == TaskStatus.WaitingToRun) ||
                                                (WorkingThread.Status == TaskStatus.WaitingForActivation)))
                {
                    return;
                }

                // Only a completed task gets this far, so disposing it is allowed; the field is
                // usually null already, because the worker clears it when it ends.
                if (WorkingThread != null)
                {
                    WorkingThread.Dispose();
                }

                // The new worker takes this same lock before its first dequeue, so it waits until
                // this method has left the lock.
                WorkingThread = System.Threading.Tasks.Task.Factory.StartNew(ExecuteThread);
            }
        }

        /// <summary>
        /// Drains the queue and then exits.
        /// </summary>
        private void ExecuteThread()
        {
            while (true)
            {
                Tuple<FtpOperation, object, object> toExecuteFile;
                // An empty queue ends the worker. It does not wait for new items; the worker is let go
                // under the queue's lock, so the next item added starts a new one.
                lock (WorkFiles)
                {
                    if (!WorkFiles.TryDequeue(out toExecuteFile))
                    {
                        WorkingThread = null;
                        break;
                    }
                }
                // Each case casts the tuple back to the types its Begin method queued: FileContext
                // or PutFileContext, plus the matching callback Action.
                switch (toExecuteFile.Item1)
                {
                    case FtpOperation.Download:
                        var getFileContext = (FileContext)toExecuteFile.Item2;
                        var getFileCallback = (Action<GetFileCallbackArgs>)toExecuteFile.Item3;
                        // The operation runs outside the lock, so Begin calls can queue more items
                        // while a transfer is in progress.
                        GetFile(getFileCallback, getFileContext);
                        break;
                    case FtpOperation.Upload:
                        var putFileContext = (PutFileContext)toExecuteFile.Item2;
                        var putFileCallback = (Action<PutFileCallbackArgs>)toExecuteFile.Item3;
                        PutFile(putFileCallback, putFileContext);
                        break;
                    case FtpOperation.Remove:
                        var removeFileContext = (FileContext)toExecuteFile.Item2;
                        var removeFileCallback = (Action<RemoveFileCallbackArgs>)toExecuteFile.Item3;
                        RemoveFile(removeFileCallback, removeFileContext);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the source stream from its current position to a server file in 65536-byte chunks
        /// and reports progress after each chunk; PutFile reads the server's reply afterwards.
        /// </summary>
        private void OpenWriteFile(Action<PutFileCallbackArgs> callback, PutFileContext ctx)
        {
            using (var ftpStream = _ftpClient.OpenWrite(ctx.FileName, FtpDataType.Binary, true)
                )
            {
                var data = new byte[65536];

                try
                {
                    int read;
                    double progress = 0;
                    while ((read = ctx.FileContent.Read(data, 0, data.Length)) > 0)
                    {
                        ftpStream.Write(data, 0, read);
                        // Progress is the position over the full source length. A 100000-byte
                        // stream starting at 0 reports 0.65536 and then 1.0.
                        progress = ((double)ctx.FileContent.Position) /
                                   ctx.FileContent.Length;
                        callback(new PutFileCallbackArgs(ctx, progress));
                    }
                }
                finally
                {
                    // Closing ends the data connection, so the server can send the transfer reply
                    // that PutFile reads next.
                    ftpStream.Close();
                    ftpStream.Dispose();
                }
            }
        }

        #endregion
    }
}
