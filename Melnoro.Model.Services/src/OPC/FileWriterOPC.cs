/*
 * Sends a set of files to a controller over an OPC channel and reports the result as a
 * sub-service. Run first opens or reuses a channel through Connection. It then issues one write
 * command per file and records each command with its file in maps guarded by _guard. It also
 * subscribes OnFileSendCmdStateChanged, which moves the progress stage and decides the outcome.
 * The service completes only after Run has finished adding commands and the command map is empty;
 * a refused write or a cancelled command fails it instead. NotifyComplete disposes the dispatcher
 * before handing the result to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.Channel.OPC;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Channels;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.IKP;
using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.KP;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.OPC
{
    /// <summary>
    /// Files arrive either as named FileData or as byte arrays keyed by file number. The
    /// constructor used decides which pair of collections is filled (_files with _filesData, or
    /// _filesByNumber with _fileNumbers). The other pair stays null, so every use checks it with
    /// IsNullOrEmpty first.
    /// </summary>
    public class FileWriterOPC : ControllerServiceBase
    {
        /// <summary>
        /// Each instance owns its dispatcher, and Disconnect disposes only that one.
        /// </summary>
        private KPDispatcher _opcDispatcher;
        /// <summary>
        /// Server tag of the last channel that opened without error; SameConnectionConfig compares
        /// the agent's current tag with it.
        /// </summary>
        private string _lastOpcTag;
        /// <summary>
        /// Password of the last channel that opened without error, compared in the same way, so a
        /// changed password makes Connection reopen the channel.
        /// </summary>
        private string _lastPassword;
        /// <summary>
        /// Channel returned by Connection; Disconnect clears it together with the dispatcher.
        /// </summary>
        private IKP2 _kpChannel;
        /// <summary>
        /// Guards the command maps, the channel and the dispatcher, because command state
        /// callbacks and cancellation can arrive on other threads.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// Value GetPercentageForCommand returns whenever a command's share of the total size
        /// cannot be worked out.
        /// </summary>
        private const int DefaultPercentage = 100;
        private readonly AgentController _agent;
        private readonly OPCType _opcType;
        /// <summary>
        /// Custom State text shown while writing; when it is null or whitespace, Run uses
        /// Resources.WriteFilesToDevice.
        /// </summary>
        private string _overridenStateWriteFiles;
        private readonly FileData[] _files;
        private readonly Dictionary<int, byte[]> _filesByNumber;
        /// <summary>
        /// When true, a command ending in CompletedOnError still lets the service report success.
        /// </summary>
        private bool _completeOnFail;
        private bool _createDirectory;
        /// <summary>
        /// Pending write commands by command ID. An entry leaves the map when its command is
        /// Completed, CompletedOnError or Canceled, and the service can finish only once the map is
        /// empty.
        /// </summary>
        private readonly Dictionary<int, ICommand> _commands;
        /// <summary>
        /// File of each command from the named-file constructor, used to weigh that command's
        /// progress.
        /// </summary>
        private readonly Dictionary<int, FileData> _filesData;
        /// <summary>
        /// File number of each command from the numbered constructor; it is looked up in
        /// _filesByNumber to weigh progress.
        /// </summary>
        private readonly Dictionary<int, int> _fileNumbers;
        /// <summary>
        /// Set by Run once every command is added; AllCommandsCompleted resets it when it reports
        /// the end.
        /// </summary>
        private bool _awaitingCompletion;

        #region .ctors

        /// <summary>
        /// Throws ArgumentNullException for null files. The sequence is copied into an array, so
        /// later changes to the caller's collection do not change what is sent.
        /// </summary>
        public FileWriterOPC(AgentController agent, IServiceLocator services, IEnumerable<FileData> files, int stagesCount, bool completeOnFail = false, bool createDirectory = true, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(agent, services, stagesCount, hotReserveType, ProgressType.SubService)
        {
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            _agent = agent;
            _files = files.ToArray();
            _commands = new Dictionary<int, ICommand>();
            _filesData = new Dictionary<int, FileData>();
            _completeOnFail = completeOnFail;
            _createDirectory = createDirectory;
            _guard = new object();
            // The agent's channel type selects the OPC type that Connection passes to the
            // dispatcher.
            _opcType = _agent.ConnectionChannelType().ToOPCType();
        }

        /// <summary>
        /// Copies the numbered files into a private dictionary. Because the source is already a
        /// dictionary, Add here meets no duplicate key.
        /// </summary>
        public FileWriterOPC(AgentController agent, IServiceLocator services, IDictionary<int, byte[]> files, int stagesCount, bool completeOnFail = false, bool createDirectory = true, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(agent, services, stagesCount, hotReserveType, ProgressType.SubService)
        {
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            _agent = agent;
            _filesByNumber = new Dictionary<int, byte[]>();
            foreach (var keyValuePair in files)
            {
                _filesByNumber.Add(keyValuePair.Key, keyValuePair.Value);
            }
            _commands = new Dictionary<int, ICommand>();
            _fileNumbers = new Dictionary<int, int>();
            _completeOnFail = completeOnFail;
            _createDirectory = createDirectory;
            _guard = new object();
            _opcType = _agent.ConnectionChannelType().ToOPCType();
        }

        #endregion

        #region Public properties

        public OperationState OperationState { get; private set; }

        #endregion

        #region Public API

        /// <summary>
        /// Registered on the cancellation token by Run; it cancels every command that is in the map
        /// at that moment. The keys are copied to a list first, so a removal made during Cancel
        /// does not disturb the loop.
        /// </summary>
        private void CancelCommands()
        {
            lock (_guard)
            {
                if (!_commands.IsNullOrEmpty())
                {
                    foreach (var id in _commands.Keys.ToList())
                    {
                        GetCommand(id)?.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// With no files of either kind, it reports success at once, and it fails if no channel
        /// opens. Otherwise it writes the named files, then the numbered ones, and stops with a
        /// failure at the first write that WriteFile refuses.
        /// </summary>
        public override void Run()
        {
            base.Run();
            GetCancellationToken().Register(CancelCommands);

            // начинаем передачу файлов на контроллер

            if (_files.IsNullOrEmpty() && _filesByNumber.IsNullOrEmpty())
            {
                NotifyComplete(true);
                return;
            }

            // Opens the channel here; later Connection calls reuse it while the agent's tag and
            // password stay the same.
            if (Connection() == null)
            {
                NotifyFail("Не удалось подключиться к контроллеру " + FullAgentName);
                return;
            }

            State = string.IsNullOrWhiteSpace(_overridenStateWriteFiles) ? Resources.WriteFilesToDevice : _overridenStateWriteFiles;

            // Ends up holding the last command issued, which the final check after both loops
            // inspects.
            ICommand cmd = null;

            if (!_files.IsNullOrEmpty())
            {
                foreach (var file in _files)
                {
                    // On refusal, the command's state text, if there is any, is appended to the
                    // failure reason.
                    if (!Connection().WriteFile(file.Name, file.Content, out cmd))
                    {
                        var failReasson = "Ошибка при отправке файла " + file.Name;
                        if (cmd != null && !string.IsNullOrWhiteSpace(cmd.StateText))
                        {
                            failReasson += ": Неизвестная операция: " + cmd.StateText;
                        }

                        NotifyFail(failReasson);
                        return;
                    }

                    // Registration has to come before the first state callback, or a command that
                    // is already Completed would be handled before it is in the map, then stay
                    // there and keep the service from ending.
                    Add(cmd, file);

                    cmd.OnStateChange += OnFileSendCmdStateChanged;
                    // Passes the command's current state through the handler immediately, so a
                    // state reached before the subscription is not missed.
                    OnFileSendCmdStateChanged(cmd, new CommandStateChangeArgs(cmd, cmd.State, cmd.StateText, cmd.Progress));
                }
            }

            if (!_filesByNumber.IsNullOrEmpty())
            {
                foreach (var keyValuePair in _filesByNumber)
                {
                    int number = keyValuePair.Key;
                    if (!Connection().WriteFile(number, keyValuePair.Value, out cmd))
                    {
                        var failReasson = string.Format("Ошибка при отправке файла №{0}", number);
                        if (cmd != null && !string.IsNullOrWhiteSpace(cmd.StateText))
                        {
                            failReasson += ": Неизвестная операция: " + cmd.StateText;
                        }

                        NotifyFail(failReasson);
                        return;
                    }

                    // Same registration order as for named files, for the same reason.
                    Add(cmd, number);

                    cmd.OnStateChange += OnFileSendCmdStateChanged;
                    OnFileSendCmdStateChanged(cmd, new CommandStateChangeArgs(cmd, cmd.State, cmd.StateText, cmd.Progress));
                }
            }

            // Until this flag is set, AllCommandsCompleted stays false. A callback that empties
            // the map early therefore cannot end the service while files remain to be sent.
            lock (_guard)
            {
                _awaitingCompletion = true;
            }

            // Every command finished while it was being added: the last one's end decides, as in
            // the state handler.
            if (cmd != null && (cmd.State == KPCommandState.Completed || cmd.State == KPCommandState.CompletedOnError) && AllCommandsCompleted())
            {
                NotifyComplete(cmd.State == KPCommandState.Completed || _completeOnFail);
            }
        }

        #endregion

        /// <summary>
        /// Disconnect runs first, so the dispatcher is released before the base class reports the
        /// result.
        /// </summary>
        protected override void NotifyComplete(bool succeded)
        {
            Disconnect();
            base.NotifyComplete(succeded);
        }

        /// <summary>
        /// Total size in bytes of both collections, with null contents counted as zero; files of
        /// 300 and 700 bytes give 1000. A long accumulator keeps large sets from overflowing int.
        /// </summary>
        public long AllFilesDataLength()
        {
            long result = 0;
            if (!_files.IsNullOrEmpty())
            {
                foreach (var file in _files)
                {
                    result += file.Content == null ? 0 : file.Content.Length;
                }
            }

            if (!_filesByNumber.IsNullOrEmpty())
            {
                foreach (var keyValuePair in _filesByNumber)
                {
                    result += keyValuePair.Value == null ? 0 : keyValuePair.Value.Length;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes effect only if called before Run, which reads the text once when it sets State.
        /// </summary>
        public void OverrideStateWriteFiles(string state)
        {
            _overridenStateWriteFiles = state;
        }

        #region Private methods

        /// <summary>
        /// Disposes only this instance's dispatcher and drops the channel, so the next Connection
        /// call builds both again. It does nothing when no dispatcher exists.
        /// </summary>
        protected override void Disconnect()
        {
            lock(_guard)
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
        /// Called for every state change of each write command and once by Run right after
        /// subscribing. It first sets the stage from the command's progress and its percentage. It
        /// then maps the state: waiting and retry states keep the operation in work, cancellation
        /// fails the service, and either completion removes the command and, if it was the last,
        /// completes the service.
        /// </summary>
        private void OnFileSendCmdStateChanged(object sender, CommandStateChangeArgs e)
        {
            var cmdId = e.Command.ID;

            var percentage = GetPercentageForCommand(cmdId);
            // A percentage of 0 yields stage 0 instead of dividing by zero.
            var stage = percentage == 0 ? 0 : (int)(e.Progress / percentage * StagesCnt);
            UpdateStage(stage);

            switch (e.State)
            {
                // Error is not final here: the command stays in the map and the operation stays in
                // work.
                case KPCommandState.Error:
                case KPCommandState.Ready:
                case KPCommandState.ReturnedToQueue:
                    OperationState = OperationState.InWork;
                    break;

                // Команда выполняется
                case KPCommandState.Executing:
                    OperationState = OperationState.InWork;
                    break;

                // Команда не выполнена
                case KPCommandState.Canceled:
                    OperationState = OperationState.Canceled;
                    // Cancelling any one command fails the whole service with an empty reason,
                    // even while other commands are still pending.
                    Stop();
                    Remove(cmdId);
                    NotifyFail("");
                    break;

                // Команда выполнена успешно.
                case KPCommandState.Completed:
                    OperationState = OperationState.Completed;
                    Remove(cmdId);
                    // AllCommandsCompleted returns true only after Run has added every command, so
                    // a completion during sending does not end the service; Run checks again by
                    // itself afterwards.
                    if (AllCommandsCompleted())
                    {
                        NotifyComplete(true);
                    }
                    break;

                case KPCommandState.CompletedOnError:
                    // The service's result follows only the command that finishes last. An earlier
                    // CompletedOnError followed by a final Completed still reports success.
                    OperationState = _completeOnFail ? OperationState.Completed : OperationState.Error;
                    Remove(cmdId);
                    if (AllCommandsCompleted())
                    {
                        NotifyComplete(_completeOnFail);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the tag and password from the agent object, using an empty string when unset, and
        /// compares them with the values saved after the last successful open.
        /// </summary>
        private bool SameConnectionConfig()
        {
            if (_agent.Object.Get(PropertyType.PROPERTY_KP_OPC_SERVER_TAG, string.Empty) != _lastOpcTag)
            {
                return false;
            }
            if (_agent.Object.Get(PropertyType.PROPERTY_PASSWORD, string.Empty) != _lastPassword)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the cached channel while the settings are unchanged. Otherwise it closes the old
        /// channel, creates the dispatcher if there is none, and opens a channel with the current
        /// tag and password. On an open error it logs the error and calls Disconnect, which also
        /// clears _kpChannel, so the caller receives null.
        /// </summary>
        private IKP2 Connection()
        {
            lock (_guard)
            {
                if (SameConnectionConfig() && _kpChannel != null)
                {
                    return _kpChannel;
                }

                if (_kpChannel != null)
                {
                    _kpChannel.Close();
                }

                var opcTag = _agent.Object.Get(PropertyType.PROPERTY_KP_OPC_SERVER_TAG, string.Empty);
                var password = _agent.Object.Get(PropertyType.PROPERTY_PASSWORD, string.Empty);

                if (_opcDispatcher == null)
                {
                    var parent = _agent.Parent;
                    KPFileChecksumStorage fileChecksumStorage = null;
                    var server = parent as ChannelServer;
                    if (server != null)
                    {
                        // A checksum storage is passed only when the parent is a ChannelServer;
                        // otherwise the dispatcher gets null.
                        fileChecksumStorage = server.GetFileServiceChecksumStorage();
                    }
                    // A parent whose definition ID is 200472 gets a dispatcher bound to the host
                    // and port from the application settings; every other parent gets an empty
                    // host and port 0.
                    if (_agent.Parent.Object.Definition.ID == 200472)
                    {
                        var ipAddress = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OPCChannelV5_Host;
                        var portNumber = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OPCChannelV5_PortNumber;
                        _opcDispatcher = new KPDispatcher(_opcType, fileChecksumStorage, ipAddress, portNumber);
                    }
                    else
                    {
                        _opcDispatcher = new KPDispatcher(_opcType, fileChecksumStorage, "", 0);
                    }
                }

                KPCommandState cmpStatus = default(KPCommandState);
                string errorInfo = null;
                _kpChannel = _opcDispatcher.OpenKP(opcTag, password, Melnoro.IKPBasis.IKPDispatcher.KPPriority.Normal, out cmpStatus, out errorInfo);
                if (cmpStatus == KPCommandState.Error)
                {
                    LogManager.GetCurrentClassLogger().Error("Сбой при открытии канала к {0}: {1}", opcTag, errorInfo);
                    Disconnect();
                    _opcDispatcher = null;
                    return _kpChannel;
                }

                // The settings are saved only after a successful open, so a failed attempt is
                // tried again on the next call.
                _lastOpcTag = opcTag;
                _lastPassword = password;
            }
            return _kpChannel;
        }

        /// <summary>
        /// Registers the command and its file number under the command ID, overwriting any entry
        /// that has the same ID.
        /// </summary>
        private void Add(ICommand command, int number)
        {
            lock (_guard)
            {
                _commands[command.ID] = command;
                _fileNumbers[command.ID] = number;
            }
        }

        /// <summary>
        /// The command is always registered; its file is recorded only when it is non-null, and an
        /// unrecorded file makes GetPercentageForCommand fall back to the default.
        /// </summary>
        private void Add(ICommand command, FileData data)
        {
            lock (_guard)
            {
                _commands[command.ID] = command;
                if (data != null)
                {
                    _filesData[command.ID] = data;
                }
            }
        }

        /// <summary>
        /// Finds the command's file and relates its size to the total size of all files. It returns
        /// DefaultPercentage when the total is zero or when the command or its file is unknown.
        /// </summary>
        private int GetPercentageForCommand(int cmdId)
        {
            lock (_guard)
            {
                var totalSize = AllFilesDataLength();
                // A service built from numbered files skips this branch, because _files is null
                // there.
                if (!_files.IsNullOrEmpty())
                {
                    FileData file;
                    if (totalSize == 0 || !_filesData.TryGetValue(cmdId, out file))
                    {
                        return DefaultPercentage;
                    }
                    return (int)((file.Content != null ? file.Content.Length : 0) / totalSize) * DefaultPercentage;
                }

                if (!_filesByNumber.IsNullOrEmpty())
                {
                    int number;
                    byte[] fileContent;
                    if (totalSize == 0 || !_fileNumbers.TryGetValue(cmdId, out number) || !_filesByNumber.TryGetValue(number, out fileContent))
                    {
                        return DefaultPercentage;
                    }
                    return (int)((fileContent != null ? fileContent.Length : 0) / totalSize) * DefaultPercentage;
                }
            }

            return DefaultPercentage;
        }

        /// <summary>
        /// Returns null for an ID that is not registered.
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
        /// Removing an unknown ID does nothing.
        /// </summary>
        private void Remove(int cmdId)
        {
            lock (_guard)
            {
                _commands.Remove(cmdId);
            }
        }

        /// <summary>
        /// Called from Run and from the state handler, possibly on different threads. The test and
        /// the reset share one lock, so only one caller can get true.
        /// </summary>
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

        #endregion
    }
}
