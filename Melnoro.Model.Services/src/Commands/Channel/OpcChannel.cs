/*
 * Runs file transfers, command lines and parameter reads against a controller reached through an
 * OPC server, turning each asynchronous ICommand from the controller channel into an IOperation
 * the caller watches. Each Begin method gets the channel from Connection, which lazily builds a
 * dispatcher shared by every instance and opens a controller channel keyed by the agent's OPC tag
 * and password. It then records the operation and command under the command ID, subscribes a state
 * handler and replays the command's current state. The handlers map command states onto operation
 * states, store results and drop finished entries; the parameter-read handler and Cancel also call
 * CheckAndClose, which closes the channel once nothing is pending. Two locks are used, the
 * per-instance _guard and the static DispatcherGuard, always taken in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grid;
using NLog;
using Melnoro.Channel.OPC;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.IKP;
using Melnoro.IKPBasis.IKPDispatcher;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Logger = NLog.Logger;

namespace Melnoro.Model.Services.Commands.Channel
{
    internal class OpcChannel : IChannel
    {
        /// <summary>
        /// Per-instance lock over the two pending-work dictionaries, the controller channel and the
        /// last tag and password; wherever DispatcherGuard is also needed it is taken after this
        /// one.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// OPC tag of the last successful open; set only after OpenKP reports no error, and
        /// compared with the agent's current property by SameConnectionConfig.
        /// </summary>
        private string _lastOpcTag;
        /// <summary>
        /// Password of the last successful open, kept and compared the same way as the tag.
        /// </summary>
        private string _lastPassword;
        /// <summary>
        /// Controller channel opened on the shared dispatcher; null before the first open and after
        /// Close, and a non-null value is what marks this instance as a dispatcher user.
        /// </summary>
        private IKP2 _kpChannel;
        /// <summary>
        /// Pending operations keyed by command ID; Add and Remove change this and _commands
        /// together, so a key is present in both or in neither.
        /// </summary>
        private readonly Dictionary<int, OperationContext> _operations;
        /// <summary>
        /// Pending commands under the same IDs as _operations, kept so Cancel can reach the command
        /// behind an operation.
        /// </summary>
        private readonly Dictionary<int, ICommand> _commands;
        /// <summary>
        /// Static, so one dispatcher is shared by every instance; Close disposes it only when no
        /// other instance still has its controller channel open on it.
        /// </summary>
        private static KPDispatcher _opcDispatcher;
        /// <summary>
        /// Instances whose controller channel is open on the shared dispatcher. This count and the
        /// dispatcher are guarded by DispatcherGuard, shared by every instance.
        /// </summary>
        private static int _dispatcherUsers;
        /// <summary>
        /// Static lock over _opcDispatcher and _dispatcherUsers, shared by every instance.
        /// </summary>
        private static readonly object DispatcherGuard = new object();

        /// <summary>
        /// Source of the OPC tag and password properties read on every Connection call, and of the
        /// parent object that decides how a new dispatcher is built.
        /// </summary>
        private readonly AgentController _agent;
        /// <summary>
        /// Passed to KPDispatcher only when this instance is the one that creates the shared
        /// dispatcher; an instance that finds one already built reuses it as created.
        /// </summary>
        private readonly OPCType _opcType;

        /// <summary>
        /// Nothing is opened here; the dispatcher and controller channel are created on the first
        /// Begin call through Connection.
        /// </summary>
        public OpcChannel(AgentController agent, bool secondChannel, OPCType opcType)
        {
            _opcType = opcType;
            _guard = new object();
            _agent = agent;
            _operations = new Dictionary<int, OperationContext>();
            _commands = new Dictionary<int, ICommand>();
        }

        public Controller Controller => _agent.Physical;

        /// <summary>
        /// Queues a file write and returns at once with an operation that the file-send handler
        /// keeps up to date. A null channel (the open failed) or a refused write throws
        /// InvalidOperationException, carrying the command's StateText when a command was produced.
        /// </summary>
        public IOperation BeginSendFile(string fileName, byte[] data, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
        {
            var context = new OperationContext { Operation = new Operation() };
            context.Operation.StateChanged += handler;

            ICommand command = null;
            var channel = Connection();
            // Connection returns null when OpenKP reported an error, since its Close call clears
            // _kpChannel before the return.
            if (channel == null || !channel.WriteFile(fileName, data, out command))
            {
                if (command != null)
                    throw new InvalidOperationException(command.StateText);

                throw new InvalidOperationException();
            }
            // The entry is added before subscribing, because the handler looks the context up by
            // command ID and only logs and returns when it is not found.
            Add(context, command);
            command.OnStateChange += OnFileSendCmdStateChanged;
            // Replaying the current state covers a command that already moved on, or even
            // finished, before the handler was attached; a finished one is removed from the
            // dictionaries at this point.
            OnFileSendCmdStateChanged(command,
                new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
            return context.Operation;
        }

        /// <summary>
        /// Removes a file by running the command line "rm fileName" without asking for output;
        /// Connection is called twice, and the second call returns the same cached channel while
        /// the tag and password are unchanged.
        /// </summary>
        public IOperation BeginRemoveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
        {
            OperationContext context = new OperationContext { Operation = new Operation() };
            context.Operation.StateChanged += handler;

            ICommand command = null;
            if (Connection() == null || !Connection().ExecuteCommand(string.Format("rm {0}", fileName), false, out command))
            {
                if (command != null)
                    throw new InvalidOperationException(command.StateText);

                throw new InvalidOperationException();
            }
            Add(context, command);
            command.OnStateChange += OnFileRemoveCmdStateChanged;
            OnFileRemoveCmdStateChanged(command,
                new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
            return context.Operation;
        }

        /// <summary>
        /// Queues a file read; on completion the operation's ResultData holds the command's result
        /// bytes, and an absent file also completes, with null data.
        /// </summary>
        public IOperation BeginRecieveFile(string fileName, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
        {
            OperationContext context = new OperationContext { Operation = new Operation() };
            context.Operation.StateChanged += handler;

            ICommand command = null;
            if (Connection() == null || !Connection().ReadFile(fileName, out command))
            {
                if (command != null)
                    throw new InvalidOperationException(command.StateText);

                throw new InvalidOperationException();
            }

            Add(context, command);
            command.OnStateChange += OnFileRecieveCmdStateChanged;
            OnFileRecieveCmdStateChanged(command,
                new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
            return context.Operation;
        }

        /// <summary>
        /// failIsFine is kept in the context so that the execute handler reports a command error as
        /// Completed instead of Error; the output text is returned as ResultData.
        /// </summary>
        public IOperation BeginExecuteCmd(string commandLine, bool getOutput, bool failIsFine,
            EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
        {
            OperationContext context = new OperationContext { Operation = new Operation(), FailIsFine = failIsFine };
            context.Operation.StateChanged += handler;

            ICommand command = null;
            if (Connection() == null || !Connection().ExecuteCommand(commandLine, getOutput, out command))
            {
                if (command != null)
                    throw new InvalidOperationException(command.StateText);

                throw new InvalidOperationException();
            }

            Add(context, command);
            command.OnStateChange += OnExecuteCmdStateChanged;
            OnExecuteCmdStateChanged(command,
                new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
            return context.Operation;
        }

        /// <summary>
        /// Reads a value by its path; on completion ResultData holds the converted value, or an
        /// empty string when the command returned no data.
        /// </summary>
        public IOperation BeginReadParameter(string parameterPath, EventHandler<OperationStateChangedArgs> operationStateHandler,
                                             KP_HotReserveType hotReserveType)
        {
            OperationContext context = new OperationContext { Operation = new Operation() };
            context.Operation.StateChanged += operationStateHandler;

            ICommand command;
            if (!Connection().ReadValue(parameterPath, out command))
            {
                if (command != null)
                    throw new InvalidOperationException(command.StateText);

                throw new InvalidOperationException();
            }

            Add(context, command);
            // As in the other Begin methods, the current state is replayed after subscribing.
            command.OnStateChange += Command_OnStateChange;
            Command_OnStateChange(command,
                new CommandStateChangeArgs(command, command.State, command.StateText, command.Progress));
            return context.Operation;
        }

        /// <summary>
        /// Terminal states here also call CheckAndClose, so finishing the last pending read closes
        /// the controller channel, and the shared dispatcher when no other instance uses it.
        /// </summary>
        private void Command_OnStateChange(object sender, CommandStateChangeArgs e)
        {
            OperationContext context = null;
            lock (_guard)
            {
                if (!_operations.TryGetValue(e.Command.ID, out context))
                {
                    LogManager.GetCurrentClassLogger().Error("Получено уведомление о команде {0}, которой нет в очереди", e.Command.ID);
                    return;
                }
            }

            // Command progress is a percentage scaled to a fraction: a progress of 45 becomes
            // 0.45.
            context.Operation.Progress = e.Progress / 100.0;

            // The context is read under the lock but updated outside it, so StateChanged
            // subscribers run without _guard held.
            switch (e.State)
            {
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    {
                        context.Operation.State = OperationState.Queued;
                        break;
                    }
                case KPCommandState.Executing:
                    {
                        context.Operation.State = OperationState.InWork;
                        break;
                    }
                case KPCommandState.Canceled:
                    {
                        context.Operation.State = OperationState.Error;
                        Remove(e.Command.ID);
                        CheckAndClose();
                        break;
                    }
                case KPCommandState.Completed:
                    {
                        // Null result data becomes an empty string, so a completed read never
                        // leaves ResultData null.
                        context.Operation.ResultData = e.Command.ResultData != null ? e.Command.ResultData.ToObject() : String.Empty;
                        context.Operation.State = OperationState.Completed;
                        Remove(e.Command.ID);
                        CheckAndClose();
                        break;
                    }
                case KPCommandState.Error:
                    {
                        context.Operation.StateMessage = e.Command.StateText;
                        // Only BeginReadParameter routes here and it leaves FailIsFine false, so a
                        // read error ends as Error with the command's text in StateMessage.
                        context.Operation.State = context.FailIsFine ? OperationState.Completed : OperationState.Error;
                        Remove(e.Command.ID);

                        CheckAndClose();
                        break;
                    }
            }
        }

        public IOperation BeginWriteParameter(uint parameterAddress, object value, EventHandler<OperationStateChangedArgs> operationStateHandler,
                                              KP_HotReserveType hotReserveType)
        {
            throw new NotImplementedException();
        }

        public IOperation BeginReadParameter(uint parameterAddress, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            throw new NotImplementedException();
        }

        public IOperation BeginSendTuCommand(uint addressTU, int state, EventHandler<OperationStateChangedArgs> operationStateHandler, KP_HotReserveType hotReserveType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The controller behind the OPC server answers a command line within the dispatcher's own
        /// wait for system commands (KP.SysCommandTimeout), so the extended timeout is not handed on.
        /// </summary>
        public IOperation BeginExecuteCmdWithExTimeout(string commandLine, bool getOutput, bool failIsFine, long exTimeoutMs, EventHandler<OperationStateChangedArgs> handler, KP_HotReserveType hotReserveType)
        {
            return BeginExecuteCmd(commandLine, getOutput, failIsFine, handler, hotReserveType);
        }

        /// <summary>
        /// Looks up the operation by reference among the pending ones; an unknown or already
        /// finished operation is ignored. The command is cancelled outside the lock, and its entry
        /// is dropped later, when the Canceled state reaches its handler.
        /// </summary>
        public void Cancel(IOperation operation)
        {
            ICommand command = null;
            lock (_guard)
            {
                // FirstOrDefault over the dictionary yields a default pair with a null Value when
                // nothing matches, which is what the null test relies on.
                var kvp = _operations.FirstOrDefault(p => p.Value.Operation == operation);
                if (kvp.Value != null)
                    command = _commands[kvp.Key];
            }

            if (command == null)
                return;

            command.Cancel();

            // Closes only when nothing is pending; if the Canceled notification has not yet
            // removed this entry, the channel stays open.
            CheckAndClose();
        }

        /// <summary>
        /// Also disposes the static dispatcher when no other instance has its channel open on it,
        /// so the next Connection call builds a new one.
        /// </summary>
        public void Close()
        {
            // Both locks in the same order as Connection. Pending entries are left in the
            // dictionaries.
            lock (_guard)
            lock (DispatcherGuard)
            {
                if (_kpChannel != null)
                {
                    _kpChannel.Close();
                    _kpChannel = null;
                    // The count drops only when this instance really held a channel, so calling
                    // Close twice does not go below the number of open users.
                    _dispatcherUsers--;
                }
                if (_opcDispatcher != null && _dispatcherUsers == 0)
                {
                    _opcDispatcher.Dispose();
                    _opcDispatcher = null;
                }
            }
        }

        /// <summary>
        /// Maps file-write command states onto the operation; unlike the parameter-read handler,
        /// terminal states here do not call CheckAndClose, so the channel stays open after the
        /// transfer.
        /// </summary>
        private void OnFileSendCmdStateChanged(object sender, CommandStateChangeArgs e)
        {
            OperationContext context = null;
            lock (_guard)
            {
                if (!_operations.TryGetValue(e.Command.ID, out context))
                {
                    LogManager.GetCurrentClassLogger().Error("Получено уведомление о команде {0}, которой нет в очереди", e.Command.ID);
                    return;
                }
            }

            // Same scaling as elsewhere: command progress 100 gives operation progress 1.0.
            context.Operation.Progress = e.Progress / 100.0;

            switch (e.State)
            {
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    {
                        context.Operation.State = OperationState.Queued;
                        break;
                    }
                case KPCommandState.Executing:
                    {
                        context.Operation.State = OperationState.InWork;
                        break;
                    }
                case KPCommandState.Canceled:
                    {
                        // A cancelled command is reported to the caller as an Error operation.
                        context.Operation.State = OperationState.Error;
                        Remove(e.Command.ID);
                        break;
                    }
                case KPCommandState.Completed:
                    {
                        context.Operation.State = OperationState.Completed;
                        Remove(e.Command.ID);

                        break;
                    }
                case KPCommandState.Error:
                    {
                        // FailIsFine is never set for file sends, so an error ends as Error here.
                        context.Operation.State = context.FailIsFine ? OperationState.Completed : OperationState.Error;
                        Remove(e.Command.ID);

                        break;
                    }
            }
        }

        /// <summary>
        /// Maps file-read command states onto the operation and, on completion, hands the raw
        /// result bytes through unconverted.
        /// </summary>
        private void OnFileRecieveCmdStateChanged(object sender, CommandStateChangeArgs e)
        {
            OperationContext context = null;
            lock (_guard)
            {
                if (!_operations.TryGetValue(e.Command.ID, out context))
                {
                    LogManager.GetCurrentClassLogger().Error("Получено уведомление о команде {0}, которой нет в очереди", e.Command.ID);
                    return;
                }
            }

            context.Operation.Progress = e.Progress / 100.0;

            switch (e.State)
            {
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    {
                        context.Operation.State = OperationState.Queued;
                        break;
                    }
                case KPCommandState.Executing:
                    {
                        context.Operation.State = OperationState.InWork;
                        break;
                    }
                case KPCommandState.Canceled:
                    {
                        context.Operation.State = OperationState.Error;
                        Remove(e.Command.ID);
                        break;
                    }
                case KPCommandState.Completed:
                    {
                        context.Operation.ResultData = e.Command.ResultData;
                        context.Operation.State = OperationState.Completed;
                        Remove(e.Command.ID);
                        break;
                    }
                case KPCommandState.Error:
                    {
                        // A missing source file, recognised either from the error text or from the
                        // controller's IsFileAbsent flag, is treated as success with null data, so
                        // callers test ResultData for null instead of handling an error.
                        if (e.StateText.Contains(@"Can't open source file") || e.Command.KP.IsFileAbsent)
                        {
                            context.Operation.ResultData = null;
                            context.Operation.State = OperationState.Completed;
                        }
                        else
                        {
                            context.Operation.State = context.FailIsFine
                                                          ? OperationState.Completed
                                                          : OperationState.Error;                            
                        }
                        Remove(e.Command.ID);

                        break;
                    }
            }
        }

        /// <summary>
        /// Maps file-removal command states; an error always ends as Error, whatever FailIsFine
        /// holds.
        /// </summary>
        private void OnFileRemoveCmdStateChanged(object sender, CommandStateChangeArgs e)
        {
            OperationContext context = null;
            lock (_guard)
            {
                if (!_operations.TryGetValue(e.Command.ID, out context))
                {
                    LogManager.GetCurrentClassLogger().Error("Получено уведомление о команде {0}, которой нет в очереди", e.Command.ID);
                    return;
                }
            }

            context.Operation.Progress = e.Progress / 100.0;

            switch (e.State)
            {
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    {
                        context.Operation.State = OperationState.Queued;
                        break;
                    }
                case KPCommandState.Executing:
                    {
                        context.Operation.State = OperationState.InWork;
                        break;
                    }
                case KPCommandState.Canceled:
                    {
                        context.Operation.State = OperationState.Error;
                        Remove(e.Command.ID);
                        break;
                    }
                case KPCommandState.Completed:
                    {
                        context.Operation.State = OperationState.Completed;
                        Remove(e.Command.ID);

                        break;
                    }
                case KPCommandState.Error:
                    {
                        context.Operation.State = OperationState.Error;
                        Remove(e.Command.ID);

                        break;
                    }
            }
        }

        /// <summary>
        /// Maps command-line states onto the operation and, on completion, decodes the output into
        /// a string.
        /// </summary>
        private void OnExecuteCmdStateChanged(object sender, CommandStateChangeArgs e)
        {
            OperationContext context = null;
            lock (_guard)
            {
                if (!_operations.TryGetValue(e.Command.ID, out context))
                {
                    LogManager.GetCurrentClassLogger().Error("Получено уведомление о команде {0}, которой нет в очереди", e.Command.ID);
                    return;
                }
            }

            context.Operation.Progress = e.Progress / 100.0;

            switch (e.State)
            {
                case KPCommandState.Ready:
                case KPCommandState.WaitingInQueue:
                case KPCommandState.ReturnedToQueue:
                    {
                        context.Operation.State = OperationState.Queued;
                        break;
                    }
                case KPCommandState.Executing:
                    {
                        context.Operation.State = OperationState.InWork;
                        break;
                    }
                case KPCommandState.Canceled:
                    {
                        context.Operation.State = OperationState.Error;
                        Remove(e.Command.ID);
                        break;
                    }
                case KPCommandState.Completed:
                    {
                        byte[] bytes;
                        // A command of the OPC library's own Command type supplies its output from
                        // FResultData; any other ICommand falls back to ResultData.
                        var cmd = e.Command as Melnoro.Channel.OPC.Command;
                        bytes = cmd != null ? cmd.FResultData : e.Command.ResultData;
                        string output = string.Empty;
                        try
                        {
                            // Null or empty output leaves the result as an empty string; a
                            // decoding exception also yields an empty string rather than failing
                            // the operation.
                            if (!bytes.IsNullOrEmpty())
                            {
                                // Output bytes are decoded as the Windows Cyrillic code page,
                                // windows-1251.
                                Encoding enc = Encoding.GetEncoding("windows-1251");
                                output = enc.GetString(bytes);
                            }
                        }
                        catch (Exception)
                        {
                            output = string.Empty;
                        }
                        LogManager.GetCurrentClassLogger().Trace("Результат выполнения команды: " + output);
                        context.Operation.ResultData = output;
                        context.Operation.State = OperationState.Completed;
                        Remove(e.Command.ID);

                        break;
                    }
                case KPCommandState.Error:
                    {
                        // With FailIsFine set, a failed command line still completes, but
                        // StateMessage carries the error text either way.
                        context.Operation.State = context.FailIsFine ? OperationState.Completed : OperationState.Error;
                        context.Operation.StateMessage = e.Command.StateText;
                        Remove(e.Command.ID);
                        break;
                    }
            }
        }

        /// <summary>
        /// Drops both entries for a command; an ID already removed is a no-op, so a repeated
        /// terminal notification does no harm.
        /// </summary>
        private void Remove(int cmdId)
        {
            lock (_guard)
            {
                _operations.Remove(cmdId);
                _commands.Remove(cmdId);
            }
        }

        /// <summary>
        /// Closes the channel once both dictionaries are empty. Close is called while _guard is
        /// held, and since Monitor locks are reentrant, Close's own lock(_guard) succeeds on the
        /// same thread.
        /// </summary>
        private void CheckAndClose()
        {
            lock (_guard)
            {
                if (_operations.IsNullOrEmpty() && _commands.IsNullOrEmpty())
                    Close();
            }
        }

        /// <summary>
        /// The indexer overwrites an existing entry, so a reused command ID replaces the older
        /// context and command.
        /// </summary>
        private void Add(OperationContext context, ICommand command)
        {
            lock (_guard)
            {
                _operations[command.ID] = context;
                _commands[command.ID] = command;
            }
        }

        /// <summary>
        /// True when the agent's current OPC tag and password both equal those of the last
        /// successful open. Before any open both stored values are null, but Connection also
        /// requires an open channel before reusing it.
        /// </summary>
        private bool SameConnectionConfig()
        {
            string tmpOpcTag = _agent.Object.Get<string>(PropertyType.PROP_STRING_OPC_TAG);
            string tmpPassword = _agent.Object.Get<string>(PropertyType.PROP_PASSWORD);

            if (tmpOpcTag != _lastOpcTag)
                return false;
            if (tmpPassword != _lastPassword)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the open controller channel, reopening it when the agent's tag or password
        /// changed and building the shared dispatcher when none exists. For example, if the tag
        /// changes while a channel is open, the old channel is closed but _kpChannel is still
        /// non-null, so the reopen does not count this instance as a user a second time.
        /// </summary>
        private IKP2 Connection()
        {
            lock (_guard)
            lock (DispatcherGuard)
            {
                // The property comparison runs first, reading the agent's current settings on
                // every call.
                if (SameConnectionConfig() && _kpChannel != null)
                    return _kpChannel;

                // The old channel is closed but not cleared, so this instance keeps its place in
                // the user count.
                if (_kpChannel != null)
                    _kpChannel.Close();

                string opcTag = _agent.Object.Get<string>(PropertyType.PROP_STRING_OPC_TAG);
                string password = _agent.Object.Get<string>(PropertyType.PROP_PASSWORD);
                if (_opcDispatcher == null)
                {
                    // File checksums are stored only when the agent's parent is a ChannelServer;
                    // otherwise the dispatcher gets null.
                    Base serverParent = _agent.Parent;
                    KPFileChecksumStorage fileServiceChecksumStorage = null;
                    var server = serverParent as ChannelServer;
                    if(server != null)
                    {
                        fileServiceChecksumStorage = server.GetFileServiceChecksumStorage();
                    }
                    // The v5 host and port from the application settings are used when the agent's
                    // parent object is an OPC v5 connection, checked on the parent's definition
                    // rather than on _opcType.
                    if (_agent.Parent.Object.Definition.ID == (int)ObjectConsts.MelnoroOpc5Connect)
                    {
                        string ipV5OpcHost = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OPCChannelV5_Host;
                        int v5PortNumber = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OPCChannelV5_PortNumber;
                        _opcDispatcher = new KPDispatcher(_opcType, fileServiceChecksumStorage, ipV5OpcHost, v5PortNumber);
                    }
                    else
                    {
                        _opcDispatcher = new KPDispatcher(_opcType, fileServiceChecksumStorage);
                    }
                }
                KPCommandState state = default(KPCommandState);
                string stateText = null;
                // The channel is opened at normal priority, and the outcome is reported through
                // state and stateText rather than by an exception.
                var kpChannel = _opcDispatcher.OpenKP(opcTag, password, KPPriority.Normal, out state, out stateText);
                // An instance that had no channel open becomes a user of the dispatcher.
                if (_kpChannel == null)
                    _dispatcherUsers++;
                _kpChannel = kpChannel;
                // On an open error the channel is closed, and the dispatcher with it unless another
                // instance uses it, so the next call builds a fresh one; the tag and password are not
                // recorded, so that call retries the open.
                if (state == KPCommandState.Error)
                {
                    LogManager.GetCurrentClassLogger().Error("Сбой при открытии канала к {0}: {1}", opcTag, stateText);
                    Close();
                    return _kpChannel;
                }
                _lastOpcTag = opcTag;
                _lastPassword = password;
            }
            return _kpChannel;
        }
    }
}
