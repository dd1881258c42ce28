namespace Melnoro.Channel.Direct
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using NLog;
    using Melnoro.IKPBasis;

    /// <summary>
    /// Класс является обёрткой над протоколом Telnet
    /// </summary>
    public class FastTelnet
        : ITelnet
    {
        /// <summary>
        /// Тайм-аут ожидания подключения к хосту
        /// </summary>
        private readonly long ConnectionTimeoutMs = 0L;

        /// <summary>
        /// Тайм-аут ожидания подключения [мс]
        /// </summary>
        private const int TimeoutWaitConnectionMS = 500;

        /// <summary>
        /// Максимальное время ожидания ответа после выполнения команды[мс] (3 мин)
        /// </summary>
        private const long DefaultWaitAnswerTimeoutMs = 180000L;

        /// <summary>
        /// Время ожидания данных после получения корректного ответа на команду
        /// </summary>
        private const long DefaultWaitExTimeoutMs = 0L;

        /// <summary>
        /// Telnet с DirectEx это tcp подключение
        /// </summary>
        private TcpClient _tcpSocket;

        /// <summary>
        /// Номер порта по умолчанию
        /// </summary>
        private const int DefaultPort = 23;

        /// <summary>
        /// Является ли операционная система Linux
        /// </summary>
        private readonly bool _isLinux;

        /// <summary>
        /// Менеджер потоков выполнения команд telnet
        /// </summary>
        private Task _commandExecutor;

        /// <summary>
        /// Очередь команд telnet
        /// </summary>
        private readonly Queue<CommandLineContext> _telnetCommandsQueue;

        /// <summary>
        /// Разделяемый ресурс менеджера команд
        /// </summary>
        private readonly object _commandsQueueGuard = new object();

        /// <summary>
        /// Источник токенов отмены
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Токен операции
        /// </summary>
        private CancellationToken _cancellationToken;

        #region Ctor
        /// <summary>
        /// Создать объект класса Melnoro.Channel.Direct.FastTelnet
        /// </summary>
        /// <param name="host">Имя или IP-адрес сервера</param>
        /// <param name="port">Порт. По умолчанию 23.</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="isLinux">Выполняются ли команды в linux терминале</param>
        /// <param name="waitConnectionTimeout">Тайм-аут ожидания подключения к хосту</param>
        public FastTelnet(
            string host,
            int port,
            string userName,
            string password,
            bool isLinux = false,
            long waitConnectionTimeout = 10000L
            )
        {
            this.Host = host;
            this.Port = port.GetValidTCPPort(DefaultPort);
            this.UserName = userName;
            this.Password = password;
            this.ConnectionTimeoutMs = waitConnectionTimeout;
            this._isLinux = isLinux;
            this._telnetCommandsQueue = new Queue<CommandLineContext>();
        }
        #endregion

        #region ITelnet Members
        /// <summary>
        /// Отправить команду
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="commandLine">Текст команды</param>
        /// <param name="waitAnswer">Ожидать ответ или нет</param>
        /// <param name="callback">Функция обратного вызова. Будет вызвана при выполнении команды либо при ошибке</param>
        public void BeginCommandLine(int operationId, string commandLine, bool waitAnswer, Action<CommandLineCallbackArgs> callback)
        {
            this.EnqueueCommandContext(new CommandLineContext(operationId, commandLine, waitAnswer, callback));
        }

        /// <summary>
        /// Отправить команду с указанием времени ожидания ответа
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="commandLine">Текст команды</param>
        /// <param name="waitAnswer">Ожидать ответ или нет</param>
        /// <param name="waitAnswerTimeoutMs">Макс. время ожидания ответа (мс)</param>
        /// <param name="callback">Функция обратного вызова. Будет вызвана при выполнении команды либо при ошибке</param>
        public void BeginCommandLine(
            int operationId,
            string commandLine,
            bool waitAnswer,
            long waitAnswerTimeoutMs,
            Action<CommandLineCallbackArgs> callback
            )
        {
            this.EnqueueCommandContext(new CommandLineContext(
                                       operationId,
                                       commandLine,
                                       waitAnswer,
                                       waitAnswerTimeoutMs,
                                       callback));
        }

        /// <summary>
        /// Отправить команду
        /// </summary>
        /// <param name="operationId">Идентификатор операции</param>
        /// <param name="commandLine">Текст команды</param>
        /// <param name="waitAnswer">Ожидать ответ или нет</param>
        /// <param name="waitAnswerTimeoutMs">Макс. время ожидания ответа (мс)</param>
        /// <param name="waitExTimeoutMs">Время ожидания данных после получения корректного ответа на команду (мс)</param>
        /// <param name="callback">Функция обратного вызова. Будет вызвана при выполнении команды либо при ошибке</param>
        public void BeginCommandLine(
            int operationId,
            string commandLine,
            bool waitAnswer,
            long waitAnswerTimeoutMs,
            long waitExTimeoutMs,
            Action<CommandLineCallbackArgs> callback
            )
        {
            this.EnqueueCommandContext(new CommandLineContext(
                                        operationId,
                                        commandLine,
                                        waitAnswer,
                                        waitAnswerTimeoutMs,
                                        waitExTimeoutMs,
                                        callback));
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            this.Cancel();
        }

        /// <summary>
        /// Сброс
        /// </summary>
        public void Cancel()
        {
            // under the queue guard: the worker disposes the source in OnStopProcessing
            lock (this._commandsQueueGuard)
                this._cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Имя или IP-адрес сервера
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// Порт
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Есть ли подключение к серверу
        /// </summary>
        public bool IsConnected
        {
            get { return this._tcpSocket.Connected; }
        }
        #endregion

        #region Statement
        /// <summary>
        /// Команды для TELNET
        /// </summary>
        private enum Verbs
        {
            /// <summary>
            /// Command “Will use”. 
            /// Used by server and client to offer to do option or, in reply, to agree to do that option.
            /// </summary>
            WILL = 251,

            /// <summary>
            /// Command “Won't use”
            /// </summary>
            WONT = 252,

            /// <summary>
            /// Command “Does use”. 
            /// Used by server and client to ask client to do option or, in reply, to agree to do that option.
            /// </summary>
            DO = 253,

            /// <summary>
            /// Command“Does not use”
            /// </summary>
            DONT = 254,

            /// <summary>
            /// This is the “interpret as command” character. 
            /// Received by server or client mark the beginning of a command as opposed to 
            /// an ordinary character from the connection
            /// </summary>
            IAC = 255
        }

        /// <summary>
        /// Опции для TELNET
        /// </summary>
        private enum Options
        {
            /// <summary>
            /// Suppress Go Ahead
            /// </summary>
            SGA = 3
        }
        #endregion

        #region Tools
        /// <summary>
        /// Сформировать новый контекст для обработки запросов telnet
        /// </summary>
        /// <param name="context">Контекст запроса</param>
        private void EnqueueCommandContext(CommandLineContext context)
        {
            lock (this._commandsQueueGuard)
            {
                this._telnetCommandsQueue.Enqueue(context);

                this._commandExecutor = this._commandExecutor ??
                                        Task.Factory.StartNew(this.ProcessTelnetCommands);
            }
        }

        /// <summary>
        /// Произвести очистку ресурсов
        /// </summary>
        private void OnStopProcessing()
        {
            lock (this._commandsQueueGuard)
            {
            this._commandExecutor = null;
            this._tcpSocket?.Close();
            this._tcpSocket = null;
            this._telnetCommandsQueue.Clear();

            this._cancellationTokenSource?.Dispose();
            this._cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Сбросить источник маркеров управления и сгенерить новый токен
        /// </summary>
        private void OnStartProcessing()
        {
            if (this._cancellationTokenSource != null) return;

            this._cancellationTokenSource = new CancellationTokenSource();
            this._cancellationToken = this._cancellationTokenSource.Token;
        }

        /// <summary>
        /// Получить время ожидания данных после получения корректного ответа на команду (мс)
        /// </summary>
        /// <param name="context">Контекст обмена с модулем</param>
        /// <returns></returns>
        private long GetWaitExTimeoutMs(CommandLineContext context)
        {
            long result = DefaultWaitExTimeoutMs;
            if (context == null) return result;

            if (context.WaitExTimeMs.HasValue) result = context.WaitExTimeMs.Value;

            return result;
        }

        /// <summary>
        /// Получить время ожидания ответа в мс
        /// </summary>
        /// <param name="context">Контекст обмена с модулем</param>
        /// <returns></returns>
        private long GetWaitAnswerTimeoutMs(CommandLineContext context)
        {
            long result = DefaultWaitAnswerTimeoutMs;
            if (context == null) return result;

            if (context.WaitAnswerTimeMs.HasValue) result = context.WaitAnswerTimeMs.Value;

            return result;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Цикл обработки комманд telnet
        /// </summary>
        private void ProcessTelnetCommands()
        {
            while (true)
            {
                CommandLineContext context = null;

                #region get next command
                lock (this._commandsQueueGuard)
                {
                    if (this._telnetCommandsQueue.Count > 0)
                    {
                        context = this._telnetCommandsQueue.Dequeue();
                        this.OnStartProcessing();
                    }
                    else
                    {
                        this.OnStopProcessing();
                    }
                }
                #endregion

                if (context == null) break;

                try
                {
                    var timeout = this.GetWaitAnswerTimeoutMs(context);
                    var timeoutEx = this.GetWaitExTimeoutMs(context);
                    context.Answer = this.Execute(context.CommandLine, timeout, timeoutEx);
                }
                catch (TimeoutException received)
                {
                    LogManager.GetCurrentClassLogger().Error(received, received.Message);
                    // a command with no answer in its time has failed, and its caller is told so
                    context.Callback.Invoke(new CommandLineCallbackArgs(context, received));
                    continue;
                }
                catch (OperationCanceledException)
                {
                    // The cancelled command has been ended by its canceller (DirectChannel.Cancel), and its channel's
                    // next command may stand queued behind it already: the session is dropped, but the commands
                    // queued go on in a new one (cleared with it, they were never answered, and the channel's
                    // command queue waited on them for good).
                    lock (this._commandsQueueGuard)
                    {
                        this._tcpSocket?.Close();
                        this._tcpSocket = null;
                        this._cancellationTokenSource?.Dispose();
                        this._cancellationTokenSource = null;
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    this.OnStopProcessing();
                    context.Callback.Invoke(new CommandLineCallbackArgs(context, ex));
                    continue;
                }

                context.Callback.Invoke(new CommandLineCallbackArgs(context));
            }
        }

        /// <summary>
        /// Преобразовать сырые данные
        /// </summary>
        /// <param name="sb">Буфер</param>
        private void ParseTelnet(StringBuilder sb)
        {
            if (this._tcpSocket == null) return;

            NetworkStream io = this._tcpSocket.GetStream();

            while (this._tcpSocket.Available > 0)
            {
                int input = io.ReadByte();
                if (input == -1) continue;

                switch (input)
                {
                    case (int)Verbs.IAC:
                        // Интерпретируем как команду
                        int inputVerb = io.ReadByte();
                        if (inputVerb == -1) break;

                        switch (inputVerb)
                        {
                            case (int)Verbs.IAC:
                                sb.Append((char)inputVerb);
                                break;
                            case (int)Verbs.DO:
                            case (int)Verbs.DONT:
                            case (int)Verbs.WILL:
                            case (int)Verbs.WONT:
                                int inputOption = io.ReadByte();
                                if (inputOption == -1) break;

                                io.WriteByte((byte)Verbs.IAC);
                                if (inputOption == (int)Options.SGA)
                                    io.WriteByte(inputVerb == (int)Verbs.DO
                                        ? (byte)Verbs.WILL
                                        : (byte)Verbs.DO);
                                else
                                    io.WriteByte(inputVerb == (int)Verbs.DO
                                        ? (byte)Verbs.WONT
                                        : (byte)Verbs.DONT);
                                io.WriteByte((byte)inputOption);
                                break;
                        }
                        break;
                    default:
                        sb.Append((char)input);
                        break;
                }
            }
        }

        /// <summary>
        /// Выполнить команду
        /// </summary>
        /// <param name="command">Текст команды</param>
        private void SendCommand(string command)
        {
            this._cancellationToken.ThrowIfCancellationRequested();

            // The line end is added here; a command line that brings its own ('\n' from CommandFactory) would be
            // followed by an empty line, whose extra prompt then answers the next command.
            command = (command.TrimEnd('\r', '\n') + "\r\n").Replace("\0xFF", "\0xFF\0xFF");
            byte[] buf = System.Text.Encoding.GetEncoding(1251).GetBytes(command);
            this._tcpSocket.GetStream().Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Прочитать новые данные
        /// </summary>
        /// <param name="timeoutMs">Время ожидания данных (мс)</param>
        /// <returns>Ответ</returns>
        private string ReadAnswer(int timeoutMs = 2000)
        {
            var sb = new StringBuilder();

            do
            {
                //Проверяем не отменили ли операцию
                this._cancellationToken.ThrowIfCancellationRequested();
                this.ParseTelnet(sb);
                Thread.Sleep(timeoutMs);
            } while (this._tcpSocket != null && (this._tcpSocket.Available > 0 && this._tcpSocket.Connected));
            // ждем пока в буфере не останется данных

            return sb.ToString();
        }

        /// <summary>
        /// Проверить подключение
        /// </summary>
        /// <param name="host">Имя или IP-адрес хоста</param>
        /// <param name="port">Порт</param>
        private void CheckSocketConnection(string host, int port)
        {
            bool IsConnected = false;
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                IAsyncResult asyncResult;

                if (this.IsConnectionAttempSuccessfull(
                            socket,
                            host,
                            port,
                            TimeSpan.FromMilliseconds(TimeoutWaitConnectionMS),
                            out asyncResult))
                {
                    IsConnected = socket.Connected;
                }
            }

            if (!IsConnected)
                throw new SocketException((int)SocketError.NotConnected);
        }

        /// <summary>
        /// Установка соединения успешна?
        /// </summary>
        /// <param name="socket">Сокет</param>
        /// <param name="host">Имя или IP-адрес хоста</param>
        /// <param name="port">Порт</param>
        /// <param name="timeout">Тайм-аут</param>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        private bool IsConnectionAttempSuccessfull(
            Socket socket,
            string host,
            int port,
            TimeSpan timeout,
            out IAsyncResult asyncResult
            )
        {
            return this.IsSocketConnectionAvailable(
                        socket,
                        (s, a, o) => s.BeginConnect(host, port, a, o),
                        timeout,
                        out asyncResult);
        }

        /// <summary>
        /// Socket доступен?
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="connect"></param>
        /// <param name="timeout"></param>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        private bool IsSocketConnectionAvailable(
            Socket socket,
            Func<Socket, AsyncCallback, object, IAsyncResult> connect,
            TimeSpan timeout,
            out IAsyncResult asyncResult)
        {
            asyncResult = connect(socket, null, null);
            bool IsSuccess = asyncResult.AsyncWaitHandle.WaitOne(timeout);

            if (!IsSuccess) return false;

            return true;
        }

        /// <summary>
        /// Авторизоваться на сервере
        /// </summary>
        private bool LoginTelnet()
        {
            //Проверяем не был ли вызван запрос на остановку операции
            this._cancellationToken.ThrowIfCancellationRequested();

            try
            {
                if (this._tcpSocket != null) return true;

                this.CheckSocketConnection(this.Host, this.Port);

                this._tcpSocket = new TcpClient();
                this._tcpSocket.Connect(this.Host, this.Port);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger()
                          .Error(ex, $"Сбой при Telnet подключении к Host={this.Host} Port={this.Port}");
                throw ex;
            }

            if (!this.EnterAndWait("login:")) return false;
            this.SendCommand(this.UserName);
            if (!this.EnterAndWait("password:")) return false;
            this.SendCommand(this.Password);

            if (this._isLinux && !string.IsNullOrWhiteSpace(this.Password))
            {
                if (!this.EnterAndWait("$")) return false;
                this.SendCommand("su");
                if (!this.EnterAndWait("password:")) return false;
                this.SendCommand(this.Password);
            }

            if (!this.EnterAndWait("#")) return false;

            return true;
        }

        /// <summary>
        /// Выполнить команду
        /// </summary>
        /// <param name="command">Командная строка</param>
        /// <param name="timeout">Тайм-аут на ожидание ответа</param>
        /// <param name="timeoutEx">Тайм-аут ожидания данных после получения корректного ответа на команду</param>
        /// <returns>Ответ</returns>
        private string Execute(string command, long timeout = DefaultWaitAnswerTimeoutMs, long timeoutEx = DefaultWaitExTimeoutMs)
        {
            if (!this.LoginTelnet()) throw new AuthenticationException();

            this.SendCommand(command);

            return this.WaitReadAnswer(timeout, timeoutEx);
        }

        /// <summary>
        /// Подождать и выполнить команду
        /// </summary>
        /// <param name="question">Командная строка</param>
        private bool EnterAndWait(string question)
        {
            var s = new Stopwatch();
            var answer = this.ReadAnswer(10);
            s.Start();

            bool IsComplete = true;

            while (!answer.TrimEnd().ToLower().EndsWith(question.ToLower()))
            {
                bool IsConnected = s.Elapsed.TotalMilliseconds < this.ConnectionTimeoutMs;

                if (IsConnected)
                    answer = this.ReadAnswer(10);
                else
                {
                    IsComplete = false;
                    break;
                }
            }

            s.Stop();

            return IsComplete;
        }

        /// <summary>
        /// Ждать и произвести чтение ответа
        /// </summary>
        /// <param name="timeoutMs">Тайм-аут ожидания в мс</param>
        /// <param name="exTimeoutMs">На данном примере, в случае успешного ответа ждем еще 3 с, так как ответ может состоять из частей,
        /// но в конце обязательно придет #</param>
        /// <returns></returns>
        private string WaitReadAnswer(long timeoutMs, long exTimeoutMs)
        {
            var s = new Stopwatch();
            var answer = this.ReadAnswer(10);

            var sb = new StringBuilder(answer);
            int L = sb.Length;
            s.Start();

            //Ждем символа ожидания команды
            while (!answer.TrimEnd().Contains("#"))
            {
                //Если вышло время ожидания
                if (s.Elapsed.TotalMilliseconds >= timeoutMs)
                {
                    //если ничего не пришло
                    if (sb.Length == L)
                        throw new TimeoutException(
                            $"Ответ на команду не был получен от [Host={this.Host} Port={this.Port}] в течении заданного тайм-аута={timeoutMs} мс.");

                    s.Restart();
                    L = sb.Length;
                }

                //Проверяем соединение
                else if (!this.CheckConnection())
                    break;

                answer = this.ReadAnswer(100);
                if (!string.IsNullOrWhiteSpace(answer))
                {
                    LogManager.GetCurrentClassLogger().Info($"Принято сообщение: {answer}");
                    sb.Append(answer);
                }
            }

            //ждем еще данных после получения ответа
            while (s.Elapsed.TotalMilliseconds < exTimeoutMs)
            {
                answer = this.ReadAnswer(100);
                if (!string.IsNullOrWhiteSpace(answer))
                {
                    LogManager.GetCurrentClassLogger().Info($"Принято сообщение: {answer}");
                    sb.Append(answer);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Проверить соединение
        /// </summary>
        private bool CheckConnection()
        {
            try
            {
                this._tcpSocket.Client.Send(new byte[1]);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger()
                          .Error(ex, $"Разрыв соединения Host={this.Host} Port={this.Port}");
                return false;
            }

            return true;
        }
        #endregion
    }
}
