#region

using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.Channel.OPC;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Channels;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.IKP;
using Melnoro.IKPBasis.IKPDispatcher;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using PropertyType = Grid.PropertyType;

#endregion

namespace Melnoro.Model.Services.OPC
{
    /// <summary>
    /// Сервис, который заполняет данные для сущности KPU по данным из контроллера по OPC
    /// </summary>
    public class FileReaderOPC : ControllerServiceBase
    {
        private const int DefaultPercentage = 100;
        private const int OpcDirectV5DefinitionId = 200472;
        /// <summary>
        /// Per instance: the dispatcher, _kpChannel and _guard belong to one instance, so
        /// Disconnect on one instance disposes only its own dispatcher.
        /// </summary>
        private KPDispatcher _opcDispatcher;
        private string _lastOpcTag;
        private string _lastPassword;
        private IKP2 _kpChannel;
        private readonly object _guard;
        private bool _awaitingCompletion;
        private readonly AgentController _agent;

        /// <summary>
        /// Тип OPC сервера
        /// </summary>
        private readonly OPCType _opcType;
        /// <summary>
        ///  Строка состояния при чтении файлов
        /// </summary>
        private string _overridenStateReadFiles;

        /// <summary>
        /// Массив имен считываемых файлов
        /// </summary>
        private readonly string[] _fileNames;
        /// <summary>
        /// Массив номеров считываемых файлов
        /// </summary>
        private readonly int[] _fileNumbers;
        /// <summary>
        /// В случае, если чтение файла
        /// с контроллера не удалось,
        /// сервис закончит свою работу по успешному сценарию
        /// </summary>
        private bool _completeOnFail;
        /// <summary>
        /// Создавать ли директорию
        /// </summary>
        private bool _createDirectory;

        /// <summary>
        /// Данные из прочитанных файлов по номерам
        /// </summary>
        private Dictionary<int, byte[]> _readedByNumbersData;

        /// <summary>
        /// Команды, выполняемые для получения файлов
        /// с контроллера
        /// </summary>
        private readonly Dictionary<int, ICommand> _commands;
        /// <summary>
        /// Данные читаемых файлов
        /// по ID-команд
        /// </summary>
        private readonly Dictionary<int, FileData> _filesData;

        /// <summary>
        /// Словарь: Команда чтения(ID) - Номер прочитанного файла
        /// </summary>
        private readonly Dictionary<int, int> _files;

        /// <summary>
        /// После чтения в словарь записывается результат чтения файла для дальнейшей обработки результата в сервисе
        /// </summary>
        private readonly Dictionary<int, OperationState> _filesResult;

        /// <summary>
        /// Создать сервис чтения файлов по именам
        /// </summary>
        /// <param name="agent">Контроллер</param>
        /// <param name="services"></param>
        /// <param name="fileNames">Имена читаемых файлов</param>
        /// <param name="stagesCount">Количество этапов выполнения сервиса</param>
        /// <param name="completeOnFail">Завершать по успешному сценарию</param>
        /// <param name="hotReserveType">Передавать ли трафик на схему горячего резерва</param>
        public FileReaderOPC(AgentController agent, IServiceLocator services, IEnumerable<string> fileNames, int stagesCount, bool completeOnFail = false, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(agent, services, stagesCount, hotReserveType, ProgressType.SubService)
        {
            if (fileNames == null)
                throw new ArgumentNullException("fileNames");

            _agent = agent;
            _fileNames = fileNames.ToArray();
            _completeOnFail = completeOnFail;
            _commands = new Dictionary<int, ICommand>();
            _filesData = new Dictionary<int, FileData>();
            _filesResult = new Dictionary<int, OperationState>();
            _guard = new object();

            _opcType = agent.ConnectionChannelType().ToOPCType();
        }

        /// <summary>
        /// Создать сервис чтения файлов по номерам
        /// </summary>
        /// <param name="agent">Контроллер</param>
        /// <param name="services"></param>
        /// <param name="fileNumbers">Номера читаемых файлов</param>
        /// <param name="stagesCount">Количество стадий прогресса в процессе выполнения</param>
        /// <param name="completeOnFail">Сервис успешно выполнится если чтение файла не удалось</param>
        /// <param name="hotReserveType">Передавать ли трафик на схему горячего резерва</param>
        public FileReaderOPC(AgentController agent, IServiceLocator services, IEnumerable<int> fileNumbers, int stagesCount, bool completeOnFail = false, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(agent, services, stagesCount, hotReserveType, ProgressType.SubService)
        {
            if (fileNumbers == null)
                throw new ArgumentNullException("fileNumbers");

            _agent = agent;
            _fileNumbers = fileNumbers.ToArray();
            _completeOnFail = completeOnFail;
            _commands = new Dictionary<int, ICommand>();
            _files = new Dictionary<int, int>();
            _readedByNumbersData = new Dictionary<int, byte[]>();
            _filesResult = new Dictionary<int, OperationState>();
            _guard = new object();

            _opcType = agent.ConnectionChannelType().ToOPCType();
        }

        /// <summary>
        /// Данные по файлам
        /// </summary>
        public IDictionary<int, byte[]> ReadedByNumbersData
        {
            get { return _readedByNumbersData; }
        }

        /// <summary>
        /// Состояние операции
        /// </summary>
        public OperationState OperationState
        {
            get; 
            private set;
        }

        private void CancelCommands()
        {
            lock (_guard)
            {
                if (_commands.IsNullOrEmpty())
                    return;
                 
                // Keys are copied to a list first because Cancel may raise a state change that
                // removes the command from _commands while it is being enumerated. The lock is
                // re-entered by GetCommand, which Monitor allows on the same thread.
                foreach (var i in _commands.Keys.ToList())
                {
                    GetCommand(i)?.Cancel();
                }
            }
        }

        /// <summary>
        /// Операция обработки начинается
        /// </summary>
        public override void Run()
        {
            base.Run();

            var cancellationToken = GetCancellationToken();
            // Registered before any command is started, so a cancellation that arrives during the
            // loops below still reaches every command already added to _commands.
            cancellationToken.Register(CancelCommands);

            // Both lists empty means nothing to read; this counts as success and never opens a
            // connection.
            if (_fileNames.IsNullOrEmpty() && _fileNumbers.IsNullOrEmpty())
            {
                NotifyComplete(true);
                return;
            }

            if (Connection() == null)
            {
                NotifyFail(String.Concat("Не удалось подключиться к контроллеру ", FullAgentName));
                return;
            }

            State = String.IsNullOrWhiteSpace(_overridenStateReadFiles)
                        ? "Читаем файлы с устройства"
                        : _overridenStateReadFiles;

            // One variable is reused for every ReadFile call; each call sets it, so on failure its
            // StateText comes from the command of this failed call.
            ICommand command = null;

            if (!_fileNames.IsNullOrEmpty())
            {
                foreach (var fileName in _fileNames)
                {
                    // Connection is checked again for every file, because it can return a new
                    // channel or null if the agent's tag or password changed in the meantime.
                    if (Connection() == null || !Connection().ReadFile(fileName, out command))
                    {
                        var error = String.Concat("Ошибка при приеме файла ", fileName);
                        if (command != null && !String.IsNullOrWhiteSpace(command.StateText))
                        {
                            error = String.Concat(error, ": Неизвестная операция: ", command.StateText);
                        }

                        NotifyFail(error);
                        return;
                    }

                    // The command is added and subscribed before the manual call below, so a state
                    // reported at once (including NoError or Error) can find its file data and
                    // remove it from _commands.
                    Add(command, new FileData { CacheName = fileName});
                    command.OnStateChange += OnFileRecieveCmdStateChanged;
                    // The handler is called by hand with the current state, because the command
                    // may already have changed state before the subscription and that change would
                    // otherwise be lost.
                    OnFileRecieveCmdStateChanged(command, new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
                }

            }

            if (!_fileNumbers.IsNullOrEmpty())
            {
                foreach (var fileNumber in _fileNumbers)
                {
                    if (Connection() == null || !Connection().ReadFile(fileNumber, out command))
                    {
                        var error = String.Format("Ошибка при приеме файла №{0}", fileNumber);
                        if (command != null && !String.IsNullOrWhiteSpace(command.StateText))
                        {
                            error = String.Concat(error, ": Неизвестная операция: ", command.StateText);
                        }

                        NotifyFail(error);
                        return;
                    }

                    Add(command, fileNumber);
                    command.OnStateChange += OnFileRecieveCmdStateChanged;
                    OnFileRecieveCmdStateChanged(command, new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
                }
            }

            lock (_guard)
            {
                _awaitingCompletion = true;
            }
            if (AllCommandsCompleted())
            {
                NotifyComplete(NoFileFailed());
            }
        }

        private bool NoFileFailed()
        {
            lock (_guard)
            {
                return _filesResult.Values.All(s => s != OperationState.Error);
            }
        }

        /// <summary>
        /// Прочитанные файлы записываются в кэш.
        /// </summary>
        private void UpdateDataInCache()
        {
            if (_filesResult.IsNullOrEmpty())
                return;

            foreach (var cmdResult in _filesResult)
            {
                var cmdId = cmdResult.Key;
                var isSuccess = (cmdResult.Value == OperationState.Completed);
                var fileData = GetFileData(cmdId);
                // Files read by number have no FileData, so they are logged with an empty name and
                // never touch the cache.
                var fileName = fileData != null
                    ? fileData.CacheName
                    : string.Empty;

                string result = string.Format("Чтение файла {0} прошло {1}", fileName, isSuccess ? Resources.Successfully : Resources.Unsuccessfully);
                LogManager.GetCurrentClassLogger().Info(result);

                // A file is saved only when it was read successfully and has content; any other
                // result for a known file removes its cached copy, so a failed or empty read never
                // leaves stale data behind.
                if (fileData != null && !fileData.Content.IsNullOrEmpty() && isSuccess)
                {
                    FileCache.SaveFile(Agent.Object, fileName, fileData.Content);
                }
                else if (fileData != null)
                {
                    FileCache.RemoveFile(Agent.Object, fileData.CacheName);
                }
            }
        }

        /// <summary>
        /// комманда обработана успешно/не обработана
        /// </summary>
        /// <param name="succeded">True - команда успешно обработана, False - команда не обработана, произошла ошибка</param>
        protected override void NotifyComplete(bool succeded)
        {
            // The cache is updated before the connection is dropped and before the base reports
            // completion, so callers notified by the base already see the cache in its final
            // state.
            UpdateDataInCache();
            Disconnect();
            base.NotifyComplete(succeded);
        }

        /// <summary>
        /// Получить количество файлов с данными
        /// </summary>
        /// <returns></returns>
        public long AllFilesDataLength()
        {
            if (!_filesData.IsNullOrEmpty())
            {
                return _filesData.Count;                
            }

            return 0;
        }

        /// <summary>
        /// Обновляет строку состояния при чтении файлов.
        /// </summary>
        /// <param name="state">Новая строка состояния</param>
        public void OverrideStateWriteFiles(string state)
        {
            _overridenStateReadFiles = state;
        }

        /// <summary>
        /// Разорвать соединение
        /// </summary>
        protected override void Disconnect()
        {
            lock (_guard)
            {
                if (_opcDispatcher != null)
                {
                    _opcDispatcher.Dispose();
                    _opcDispatcher = null;
                    _kpChannel = null;
                }
            }
        }

        /// <summary>
        /// Изменение состояния комманды с чтением файла
        /// </summary>
        /// <param name="sender">Объект-пославший сообщение об изменении состояния</param>
        /// <param name="e">Данные об изменении состояния</param>
        private void OnFileRecieveCmdStateChanged(object sender, CommandStateChangeArgs e)
        {
            var cmdId = e.Command.ID;
            var fileData = GetFileData(cmdId);

            UpdateStage(CountReadedFiles());
            UpdateState(e.Command);

            switch (e.State)
            {
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    OperationState = OperationState.Queued;
                    break;
                case KPCommandState.Executing:
                    OperationState = OperationState.InWork;
                    break;
                // A cancel of any single command stops the whole service and reports success; the
                // other commands stay in _commands.
                case KPCommandState.Canceled:
                    OperationState = OperationState.Cancelling;
                    SaveResult(e.Command, OperationState);
                    Remove(cmdId);
                    Stop();
                    NotifyComplete(true);
                    break;
                case KPCommandState.Completed:
                    OperationState = OperationState.Completed;
                    SaveResult(e.Command, OperationState);
                    SaveDataFrom(e.Command);
                    Remove(cmdId);
                    // Completion is signalled only when Run has added every command and none is
                    // left; a file that finished earlier with an error makes the success flag
                    // false.
                    if (AllCommandsCompleted())
                    {
                        NotifyComplete(NoFileFailed());
                    }
                    break;
                case KPCommandState.Error:
                    // With _completeOnFail the error is recorded as Completed, so
                    // UpdateDataInCache treats it as success; content is still empty, so the cache
                    // entry is removed rather than saved.
                    OperationState = _completeOnFail ? OperationState.Completed : OperationState.Error;
                    SaveResult(e.Command, OperationState);
                    Remove(cmdId);
                    if (AllCommandsCompleted())
                    {
                        NotifyComplete(_completeOnFail);
                    }
                    break;
            }
        }

        /// <summary>
        /// Совпадает ли тег сервера и пароль
        /// </summary>
        /// <returns>true если тег сервера и пароль не изменились</returns>
        private bool SameConnectionConfig()
        {
            if (_agent.Object.Get(PropertyType.PT_OPC_TAG_SERVER, String.Empty) != _lastOpcTag)
                return false;
            if (_agent.Object.Get(PropertyType.PT_PSWD, String.Empty) != _lastPassword)
                return false;

            return true;
        }

        /// <summary>
        /// Соединение с KP
        /// </summary>
        /// <returns>Собранная соединение или null в случае ошибки</returns>
        private IKP2 Connection()
        {
            lock (_guard)
            {
                // Если тег сервера и пароль не изменились с прошлого раза то возвращаем еще не закрытое соединение
                if (SameConnectionConfig() && _kpChannel != null)
                    return _kpChannel;
                if (_kpChannel != null)
                    _kpChannel.Close();

                var tag = _agent.Object.Get(PropertyType.PT_OPC_TAG_SERVER, String.Empty);
                var password = _agent.Object.Get(PropertyType.PT_PSWD, String.Empty);

                if (_opcDispatcher == null)
                {
                    var parent = _agent.Parent;
                    KPFileChecksumStorage checkSumStorage = null;
                    if (parent is ChannelServer)
                    {
                        checkSumStorage = (parent as ChannelServer).GetFileServiceChecksumStorage();
                    }

                    // Only this parent definition ID gets host and port from the application
                    // settings; every other parent uses an empty host and port 0.
                    if (_agent.Parent.Object.Definition.ID == OpcDirectV5DefinitionId)
                    {
                        string host = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OPCChannelV5_Host;
                        int port = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OPCChannelV5_PortNumber;
                        _opcDispatcher = new KPDispatcher(_opcType, checkSumStorage, host, port);
                    }
                    else
                    {
                        _opcDispatcher = new KPDispatcher(_opcType, checkSumStorage, "", 0);
                    }
                }

                KPCommandState state = default(KPCommandState);
                string description = null;
                _kpChannel = _opcDispatcher.OpenKP(tag, password, KPPriority.Normal, out state, out description);

                // On error the dispatcher is disposed and cleared, and the channel returned here
                // is null after Disconnect, so callers see the failure as a null connection.
                // _lastOpcTag and _lastPassword are left unchanged.
                if (state == KPCommandState.Error)
                {
                    LogManager.GetCurrentClassLogger().Error("Сбой при открытии канала к {0}: {1}", tag, description);

                    Disconnect();
                    _opcDispatcher = null;
                    return _kpChannel;
                }

                // Remembered only after a successful open, so SameConnectionConfig never matches a
                // configuration that failed.
                _lastOpcTag = tag;
                _lastPassword = password;
            }

            return _kpChannel;
        }

        /// <summary>
        /// Добавить комманду
        /// </summary>
        /// <param name="command">Добавляемая комманда</param>
        /// <param name="fileNumber">Номер запрашиваемого файла</param>
        private void Add(ICommand command, int fileNumber)
        {
            lock (_guard)
            {
                // An entry is overwritten if the channel reuses a command ID.
                _commands[command.ID] = command;
                _files[command.ID] = fileNumber; //ассоциация комманда->файл
            }
        }

        private void Add(ICommand command, FileData data)
        {
            lock (_guard)
            {
                _commands[command.ID] = command;
                if (data != null)
                    _filesData[command.ID] = data; //ассоциация комманда->данные
            }
        }

        /// <summary>
        /// Количество загруженных файлов
        /// </summary>
        private int CountReadedFiles()
        {
            // _filesData exists only for the by-name constructor and _readedByNumbersData only for
            // the by-number one, so the non-null check selects the mode. The count is of files
            // registered (by name) or stored (by number).
            if (_filesData != null)
                return _filesData.Count;
            if (_readedByNumbersData != null)
                return _readedByNumbersData.Count;

            return 0;
        }

        /// <summary>
        /// Найти файловые данные по ID комманды
        /// </summary>
        /// <param name="cmdId">ID комманды</param>
        private FileData GetFileData(int cmdId)
        {
            FileData result;
            if (_filesData != null && _filesData.TryGetValue(cmdId, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Найти номер файла по ID комманды
        /// </summary>
        /// <param name="cmdId">ID комманды</param>
        private int GetFileNumber(int cmdId)
        {
            int result;
            if (_files != null && _files.TryGetValue(cmdId, out result))
                return result;
            return 0;
        }

        /// <summary>
        /// Обновить состояние комманды
        /// </summary>
        /// <param name="command">Комманда</param>
        private void UpdateStateByFileData(ICommand command)
        {
            if (command == null)
            {
                State = string.Empty;
                return;
            }

            FileData fileData = GetFileData(command.ID);
            if (fileData == null)
            {
                State = string.Empty;
                return;
            }

            switch (command.State)
            {
                case KPCommandState.Canceled:
                    State = "Чтение файла " + fileData.CacheName + " отменено!";
                    break;
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    State = "Подготовка к чтению файла " + fileData.CacheName;
                    break;
                case KPCommandState.Error:
                    State = "Файл " + fileData.CacheName + " не прочитан";
                    break;
                case KPCommandState.Executing:
                    State = "Чтение " + fileData.CacheName;
                    break;
                case KPCommandState.Completed:
                    State = "Файл " + fileData.CacheName + " прочитан";
                    break;
            }
        }

        private void UpdateStateByFileNumber(ICommand command)
        {
            if (command == null)
            {
                State = string.Empty;
                return;
            }

            int fileNumber = GetFileNumber(command.ID);
            // 0 is the "not found" value of GetFileNumber, so a real file number 0 also leaves the
            // state text empty.
            if (fileNumber == 0)
            {
                State = string.Empty;
                return;
            }

            switch (command.State)
            {
                case KPCommandState.Canceled:
                    State = string.Format("Чтение файла №{0} отменено!", fileNumber);
                    break;
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    State = string.Format("Подготовка к чтению файла №{0}", fileNumber);
                    break;
                case KPCommandState.Error:
                    State = string.Format("Файл №{0} не прочитан", fileNumber);
                    break;
                case KPCommandState.Executing:
                    State = string.Format("Чтение файла №{0}", fileNumber);
                    break;
                case KPCommandState.Completed:
                    State = string.Format("Файл №{0} прочитан", fileNumber);
                    break;
            }
        }

        private void UpdateState(ICommand command)
        {
            // The mode is chosen by whether file numbers were given, matching the constructor that
            // was used.
            if (_fileNumbers.IsNullOrEmpty())
            {
                UpdateStateByFileData(command);
            }
            else
            {
                UpdateStateByFileNumber(command);
            }
            
        }

        private int GetPercentageForCommand(int cmdId)
        {
            lock (_guard)
            {
                var totalCount = (_fileNames != null) ? _fileNames.Length : 0;
                FileData fileData;

                // Example: with 4 file names each known command gets 100 / 4 = 25 percent; integer
                // division drops the remainder, so 3 files give 33 each.
                if ((totalCount == 0) || !_filesData.TryGetValue(cmdId, out fileData))
                    return DefaultPercentage;

                // The result is the same for every known command, because it depends only on the
                // number of names.
                return DefaultPercentage/totalCount;
            }
        }

        /// <summary>
        /// Найти комманду по ID комманды
        /// </summary>
        private ICommand GetCommand(int cmdId)
        {
            lock (_guard)
            {
                ICommand result;
                _commands.TryGetValue(cmdId, out result);

                return result;
            }
        }

        /// <summary>
        /// Удаление комманды по идентификатору
        /// </summary>
        /// <param name="cmdId">ID комманды</param>
        private void Remove(int cmdId)
        {
            lock (_guard)
            {
                _commands.Remove(cmdId);
            }
        }

        /// <summary>
        /// Все комманды прослушаны/завершены
        /// </summary>
        /// <returns></returns>
        private bool AllCommandsCompleted()
        {
            lock (_guard)
            {
                // True only once, after Run has added every command and none is left.
                if (!_awaitingCompletion || _commands.Count != 0)
                    return false;
                _awaitingCompletion = false;
                return true;
            }
        }

        /// <summary>
        /// Сохранить данные
        /// </summary>
        /// <param name="command">Комманда</param>
        private void SaveDataFrom(ICommand command)
        {
            // In name mode the FileData must exist for this command ID; Add stores it for every
            // non-null data passed from Run.
            if (_fileNumbers.IsNullOrEmpty())
            {
                GetFileData(command.ID).Content = command.ResultData;
            }
            else
            {
                var cmdFile = GetFileNumber(command.ID);
                // Keyed by file number, so two reads of the same number keep only the last
                // received data.
                _readedByNumbersData[cmdFile] = command.ResultData;
            }
        }

        private void SaveInCache(IDictionary<string, byte[]> files)
        {
            if (files.IsNullOrEmpty())
                return;

            foreach (var f in files)
            {
                FileCache.SaveFile(Agent.Object, f.Key, f.Value);
            }
        }

        /// <summary>
        /// Сохранить результат чтения файла
        /// </summary>
        /// <param name="command">Комманда на чтение файла</param>
        /// <param name="state">Статус операции</param>
        private void SaveResult(ICommand command, OperationState state)
        {
            lock (_guard)
            {
                // Results are kept for every finished command, since Remove drops only the command
                // and not its result.
                _filesResult[command.ID] = state;
            }
        }

        private void ClearInCache(IEnumerable<string> fileNames)
        {
            if (fileNames.IsNullOrEmpty())
                return;

            foreach (var f in fileNames)
            {
                FileCache.RemoveFile(Agent.Object, f);
            }
        }
    }
}
