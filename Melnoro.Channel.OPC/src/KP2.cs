/*
 * Wraps one OPC-reachable point as a command queue served by its own background thread. Callers
 * build commands with ExecuteCommand, Restart, ReadFile, WriteFile or ReadValue. Each command is
 * appended to the locked _commands list, the point is registered with the owning Channel2, and the
 * worker is signalled. The worker loop (Execute) takes the head via GetCommand and passes it to
 * Owner.SendCommand, then hands finished commands back to the owner for deletion or suspends
 * failed ones for five seconds. State and progress reach OnStateChange subscribers through
 * SetState and SendState. Lifetime is reference-counted: the count starts at one, AddRef raises
 * it, and Close(bool) closes and disposes the point once the count falls to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using OPC.Data;
using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.IKP;
using Melnoro.IKPBasis.IKPDispatcher;
using Valnevia.OPC.Core.Client;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using ICommand = Melnoro.IKPBasis.ICommand;
using IKP = Melnoro.IKPBasis.IKP;

namespace Melnoro.Channel.OPC
{
    public class KP2 : KP, global::Melnoro.IKPBasis.IKP.IKP2
    {
        private readonly int FHandle;
        private KPState FState;
        
        /// <summary>
        /// Last progress value published to subscribers, kept apart from the live SummaryProgress
        /// so that SendState can skip repeated reports.
        /// </summary>
        private double FSummaryProgress;
        /// <summary>
        /// Number of commands added since the queue was last empty. DelCommand resets it and
        /// CompletedCommandCount together, and SummaryProgress divides the two.
        /// </summary>
        private int AddedCommandCount = 0;
        private int CompletedCommandCount = 0;

        //---if we have more than two subscribers, we need some reference counting
        int refCount;
        
        #region FIELDS
        /// <summary>
        /// Pending commands, head first. Every access is made under lock on this list, including
        /// the count read by CommandsCount.
        /// </summary>
        readonly List<ICommand.ICommand> _commands;

        /// <summary>
        /// Command being executed, or null. It is volatile because the worker thread writes it
        /// while Cancel, Close and SendState read it without the list lock, so readers first copy
        /// it to a local.
        /// </summary>
        private volatile Command _currCmd;
        /// <summary>
        /// Set to 0 whenever a command is added and to DateTime.Now.Ticks when DelCommand empties
        /// the queue.
        /// </summary>
        private long _commandsEmptyTime;            // time, when last command was finished

        /// <summary>
        /// One-shot timer (2 s, AutoReset false) started by AddRef. When it fires, it publishes a
        /// single KP state message.
        /// </summary>
        readonly System.Timers.Timer _stateTimer;
        #endregion

        public KPPriority Priority;

        System.Threading.Thread thread = null;
        bool terminated = false;

        /// <summary>
        /// Set while a control mode is on. When DelCommand empties the queue, it writes false to
        /// the ".Режим_ТУ" property and clears this flag.
        /// </summary>
        public bool TUModeOn = false;

        public readonly Channel2 Owner;

        private readonly Logger _logger;

        public void StartThread()
        {
            // A second call while the worker exists does nothing, so at most one worker thread
            // runs per instance.
            if (thread != null) return;
            thread = new System.Threading.Thread(Execute);
            thread.IsBackground = true;
            terminated = false;
            thread.Start();
        }

        public void StopThread()
        {
            // The flag is set before the event so that the worker, once woken, sees terminated and
            // leaves its loop. Join then waits for it to exit.
            terminated = true;
            _newCommandEvent.Set();

            thread.Join();

            thread = null;
        }

        /// <summary>
        /// Worker loop. It repeats until terminated, checking the flag between each blocking step
        /// so that a stop request takes effect quickly.
        /// </summary>
        private void Execute()
        {            
            while (!terminated)
            {
                Command c = null;
                try
                {
                    // Wakes on a signal or after one second at the latest. The timed wake lets
                    // suspended commands be looked at again once their resume time passes, even
                    // when nothing new arrives.
                    _newCommandEvent.WaitOne(1000);

                    if (terminated)
                        break;
                    c = GetCommand();
                    if (terminated)
                        break;
                    if (c == null)
                    {
                        continue;
                    }

                    if (c.State == KPCommandState.Canceled)
                    {
                        // A command canceled while queued is handed back to the owner for deletion
                        // without being sent.
                        Owner.KPQueueDelCommand(c);
                        continue;
                    }

                    if (terminated)
                        break;
                    Owner.SendCommand(c);
                    if (terminated)
                        break;
                    if (c.State == KPCommandState.Canceled
                        || c.State == KPCommandState.Completed)
                    {
                        Owner.KPQueueDelCommand(c);
                    }
                    else if (c.State == KPCommandState.Error)
                    {
                        // On error the command stays at the queue head but is suspended for 5 s.
                        // GetCommand then returns nothing until that time and afterwards passes
                        // the command to KPQueueDelCommand rather than retrying it.
                        c.resumeTime = DateTime.Now.AddSeconds(5);
                        c.suspended = true;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Ошибка выполнения команды: " + ex);
                    if (c != null)
                    {
                        // A command that already reached Completed or Canceled keeps that state.
                        // Any other command is marked Error with the exception message and then
                        // suspended like a failed send.
                        if (c.State != KPCommandState.Completed
                            && c.State != KPCommandState.Canceled)
                            c.SetState(KPCommandState.Error, 100.0D, ex.Message);
                        c.resumeTime = DateTime.Now.AddSeconds(5);
                        c.suspended = true;
                    }
                }
            }
        }       

        /// <summary>
        /// Auto-reset event. Each Set releases one WaitOne in Execute, so several Sets before the
        /// worker waits collapse into a single wake-up.
        /// </summary>
        readonly System.Threading.AutoResetEvent _newCommandEvent;

        public KP2(int _OPCID, string password, KPPriority _prior,
            int _Handle, string _ItemID, int _Number,
            OpcServer _srv, CoreClient _opcCore, Channel2 ch, EventHandler<EventArgs> OnServerNAError
            )
            : base(_OPCID, _ItemID, _Number, _srv, _opcCore, ch, OnServerNAError)
        {
            _commands = new System.Collections.Generic.List<Melnoro.IKPBasis.ICommand.ICommand>();
            ConnectedEvent = new ManualResetEvent(false);

            Owner = ch;

            _logger = LogManager.GetCurrentClassLogger();


            FHandle = _Handle;
            Priority = _prior;
            Password = password;

            _stateTimer = new System.Timers.Timer(2000);
            _stateTimer.AutoReset = false;
            _stateTimer.Elapsed += StateTimerElapsed;

            _newCommandEvent = new System.Threading.AutoResetEvent(false);
            // The creator holds the first reference, so one Close(bool) without any AddRef closes
            // the point.
            refCount = 1;
       }

        private void StateTimerElapsed(object sender, EventArgs e)
        {
            // Publishes the stored FSummaryProgress rather than recomputing it.
            SendState("Состояние КП", FSummaryProgress, StateMessageType.KPState);
        }

        /// <summary>
        /// Cancels the current command only while it is still pending or executing. It then sets
        /// ConnectedEvent so that any thread waiting for a connection is released. The error text
        /// from base.Cancel is discarded.
        /// </summary>
        public override void Cancel()
        {
            Command c = _currCmd;
            if (c != null
                && c.State != KPCommandState.Canceled
                && c.State != KPCommandState.Completed
                && c.State != KPCommandState.Error
                )
            {
                c.Cancel();
            }

            ConnectedEvent.Set();

            string errors;
            base.Cancel(out errors);

            
        }


        #region PROPERTIES
        public int OPCID { get { return _opcId; } }

        public int Handle { get { return FHandle; } }


        public KPState KpState
        {
            get { return FState; }
        }

        public string StateText { get { return FState.ToString(); } }
        /// <summary>
        /// Any requested state other than Closed is replaced by NotConnection while this point or
        /// the base's owner is not connected. Subscribers are notified only when the stored state
        /// actually changes.
        /// </summary>
        public void SetState(KPState value)
        {
            if (value != KPState.Closed)
            {
                if (!Connected || !owner.Connected)
                {
                    value = KPState.NotConnection;
                }
            }
            if (FState != value)
            {
                FState = value;
                SendState(msg: StateText, p: SummaryProgress, type: StateMessageType.KPState);
            }
        }

        /// <summary>
        /// Percentage of added commands that have completed. For example, 1 completed of 4 added
        /// gives 25. It returns 0 when nothing was added, which avoids division by zero.
        /// </summary>
        public double SummaryProgress
        {
            get
            {
                // The counter is copied once so that the zero check and the division use the same
                // value.
                int tmpCntAdded = AddedCommandCount;
                if (tmpCntAdded == 0) return 0;
                return (double)CompletedCommandCount * 100.0D / tmpCntAdded;
            }
        }

        /// <summary>
        /// Besides counting the reference, it restarts the one-shot state timer, so a new holder
        /// receives the current state about 2 s later.
        /// </summary>
        public int AddRef()
        {
            _stateTimer.Start();
            return Interlocked.Increment(ref refCount);
        }
        int Release()
        {
            return Interlocked.Decrement(ref refCount);
        }

        /// <summary>
        /// True when the base's CommandResult holds between one and three elements. A null or empty
        /// result gives false.
        /// </summary>
        public bool IsFileAbsent
        {
            get
            {
                return (!CommandResult.IsNullOrEmpty()
                    && (CommandResult.Count() <= 3));
            }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Order matters here. The timer is stopped before the Closed state is published, and the
        /// point is removed from the owner before Dispose stops the worker and cancels the current
        /// command. OnCloseEvent carries only the handle, since the object is already disposed when
        /// it is raised.
        /// </summary>
        public void Close()
        {
            base.Close();
            _stateTimer.Stop();
            SetState(KPState.Closed);
            Owner.RemoveKP(this);
            Dispose();
            if (OnCloseEvent != null)
            {
                OnCloseEvent(this, new OnCloseArgs(this.Handle));
            }
            
        }

        public event EventHandler<StateChangeArgs> OnStateChange;
        public event EventHandler<OnCloseArgs> OnCloseEvent;

        /// <summary>
        /// With cancel_command set, the current command is canceled first. If it was not yet
        /// executing, ConnectedEvent is set so that a wait for a connection does not hold the
        /// closing thread.
        /// </summary>
        public void Close(bool cancel_command)
        {
            _logger.Trace("Закрытие КП " + ItemID);
            if (cancel_command)
            {
                Command c = _currCmd;
                if (c != null)
                {
                    bool wasConnected = c.State == KPCommandState.Executing;
                    c.Cancel();
                    if (!wasConnected)
                    {
                        ConnectedEvent.Set();
                    }
                }
            }

            if (Release() == 0)
            {
                Close();
            }
            else
            {
                _logger.Trace("Есть еще ссылки на КП - пока не закрываем");
            }
        }

        /// <summary>
        /// Stops the worker without joining it: terminated is set and the event signalled so that
        /// the loop exits on its next check. It then cancels the current command, stops the timer
        /// and releases the connection event.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            terminated = true;
            _newCommandEvent.Set();

            Cancel();
            _stateTimer.Stop();
            ConnectedEvent.Close();
        }

        /// <summary>
        /// Only queues the command and always returns true. The command runs later on the worker
        /// thread, and its outcome is read from the returned command object.
        /// </summary>
        public bool ExecuteCommand(string command_data, bool read_result, out ICommand.ICommand command)
        {
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_SYSTEM,
                PrepareSystemCommand(command_data), read_result);

            AddCommand(command);

            return true;

        }

        /// <summary>
        /// Queued as an ordinary system command whose text is "shutdown", with " -f" appended when
        /// forced. The result is not read back.
        /// </summary>
        public bool Restart(bool forced, out ICommand.ICommand command)
        {
            string command_data = "shutdown";
            if (forced)
                command_data += " -f";
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_SYSTEM,
                                  PrepareSystemCommand(command_data), false);
            AddCommand(command);
            return true;
        }
        #endregion

        #region Файловые операции

        public bool ReadFile(string file_name, out ICommand.ICommand command)
        {
            // A by-name transfer passes the file name in the name argument and leaves the number
            // unset. The by-number overloads pass null for the name and the number after it.
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_READFILE, null, true, file_name);
            AddCommand(command);
            return true;
        }

        public bool ReadFile(int file_number, out ICommand.ICommand command)
        {
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_READFILE_BY_NUMBER, null, true, null, file_number);
            AddCommand(command);
            return true;
        }

        public bool WriteFile(string file_name, byte[] data, out ICommand.ICommand command)
        {
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_WRITEFILE, data, true, file_name);
            AddCommand(command);
            return true;
        }

        public bool WriteFile(int file_number, byte[] data, out ICommand.ICommand command)
        {
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_WRITEFILE_BY_NUMBER, data, true, null, file_number);
            AddCommand(command);
            return true;
        }
        #endregion

        public bool ReadValue(string valuePath, out ICommand.ICommand command)
        {
            // The property path travels in data_str. SendCommand reads it back through DataStr.
            command = new Command(KPDispatcher.GetCommandHandle(), this, CommandType.KP_COMMANDTYPE_VALUE, null, true, data_str: valuePath);

            AddCommand(command);

            return true;
        }

        /// <summary>
        /// While the owner is terminating, the only message let through is a KP state message sent
        /// after this point has reached Closed. All others are dropped.
        /// </summary>
        protected override void SendState(string msg, double p = 0, StateMessageType type = StateMessageType.NoType, int stateCode = 0)
        {
            if (Owner != null)
            {
                if (Owner.Terminated)
                {
                    if ((type != StateMessageType.KPState)
                        || (KpState != KPState.Closed))
                    {
                        return;
                    }
                }
            }


            if (type != StateMessageType.NoType)
            {
                Command c = _currCmd;
                double tmp;
                switch (type)
                {
                    case StateMessageType.KPState:
                        // A plain state message always publishes, refreshing the stored progress
                        // first.
                        FSummaryProgress = SummaryProgress;
                        break;

                    case StateMessageType.KPSummaryProgress:
                        // Integer parts are compared, so a change from 25.0 to 25.7 is not
                        // published, while a change to 26.0 is.
                        if ((int)FSummaryProgress == (int)SummaryProgress) return;
                        FSummaryProgress = SummaryProgress;
                        break;

                    case StateMessageType.KPConnectState:
                        {
                            // A change from NotConnection to a nonzero (connected) code releases
                            // threads waiting on ConnectedEvent.
                            if ((FState == KPState.NotConnection) && (stateCode != 0))
                            {
                                ConnectedEvent.Set();
                            }

                            // Code 0 means not connected. Otherwise the state is Ready when no
                            // command is current and Working when one is.
                            FState = stateCode == 0
                                        ? KPState.NotConnection
                                        : (c == null)
                                            ? KPState.Ready
                                            : KPState.Working;

                            FSummaryProgress = SummaryProgress;
                        }
                        break;

                    case StateMessageType.FileTransPercent:
                        if (c == null)
                        {
                            return;
                        }

                        switch (c.Type)
                        {
                            case CommandType.KP_COMMANDTYPE_READFILE:
                                // A read's transfer percentage is scaled into the 20–90 band of
                                // the command's progress: p = 50 gives 20 + 50*70/100 = 55.
                                tmp = 20 + p * 70 / 100;
                                c.SetState(tmp);
                                break;
                            case CommandType.KP_COMMANDTYPE_WRITEFILE:
                                // A write is scaled into 10–90: p = 50 gives 10 + 50*80/100 = 50.
                                tmp = 10 + p * 80 / 100;
                                c.SetState(tmp);
                                break;
                            default:
                                return;
                        }

                        // The point's summary follows a single command's fine-grained progress
                        // only when exactly one command is queued and none has completed.
                        // Otherwise the command is updated but nothing is published.
                        if ((AddedCommandCount == 1)
                            && (CompletedCommandCount == 0)
                            && ((int)FSummaryProgress != (int)tmp))
                        {
                            FSummaryProgress = tmp;
                        }
                        else
                        {
                            return;
                        }

                        break;

                    case StateMessageType.ReadFileByNameProgress:
                        {
                            if ((c == null) || (c.Type != CommandType.KP_COMMANDTYPE_READFILE))
                            {
                                return;
                            }
                            c.SetState(p);
                            if ((AddedCommandCount == 1) && (CompletedCommandCount == 0) && (FSummaryProgress != p))
                            {
                                FSummaryProgress = p;
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;
                    case StateMessageType.WriteFileByNameProgress:
                        {
                            if ((c == null) || (c.Type != CommandType.KP_COMMANDTYPE_WRITEFILE))
                            {
                                return;
                            }
                            c.SetState(p);
                            if ((AddedCommandCount == 1) && (CompletedCommandCount == 0) && (FSummaryProgress != p))
                            {
                                FSummaryProgress = p;
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;
                    case StateMessageType.SystemCommandProgress:
                        {
                            if (c == null)
                            {
                                return;
                            }
                            if ((c.Type != CommandType.KP_COMMANDTYPE_SYSTEM)
                                && (c.Type != CommandType.KP_COMMANDTYPE_RESTART))
                            {
                                return;
                            }
                            c.SetState(p);
                            if ((AddedCommandCount == 1) && (CompletedCommandCount == 0) && (FSummaryProgress != p))
                            {
                                FSummaryProgress = p;
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;

                    default:
                        return;
                }

                // Without subscribers the event is not raised and the stored state is set to Ready
                // instead.
                if (OnStateChange != null)
                {
                    OnStateChange(this, new StateChangeArgs(this, FState, StateText, FSummaryProgress));
                }
                else
                {
                    FState = KPState.Ready;
                }
            }
        }

        #region COMMANDS MANAGE
        /// <summary>
        /// Updates the list and counters under the lock. State is published after the lock is
        /// released: Ready when idle, or a progress update that reflects the larger denominator
        /// when a command is already running. The owner is then told this point has work, and the
        /// worker is signalled.
        /// </summary>
        public void AddCommand(ICommand.ICommand command)
        {
            lock (_commands)
            {
                _commands.Add(command);
                _commandsEmptyTime = 0l;

                AddedCommandCount++;
            }
            
            if (_currCmd == null)
            {
                SetState(KPState.Ready);
            }
            else
            {
                SendState(msg: null, type: StateMessageType.KPSummaryProgress);
            }


            Owner.KPQueueAddKP(this);
            _newCommandEvent.Set();
        }

        /// <summary>
        /// Returns the queue head or null. The loop re-reads the head each pass, so it moves on
        /// only when KPQueueDelCommand has removed the skipped command from _commands.
        /// </summary>
        public Command GetCommand()
        {
            lock (_commands)
            {
                while (_commands.Count() != 0)
                {
                    Command cmd = (Command)_commands.
                        FirstOrDefault();
                    //remove canceled commands
                    if (cmd.State == KPCommandState.Canceled)
                    {
                        Owner.KPQueueDelCommand(cmd);
                        continue;
                    }

                    if (cmd.suspended)
                    {                        
                        // A suspended head whose resume time is still ahead blocks the whole
                        // queue: null is returned rather than taking the next command.
                        if (cmd.resumeTime.CompareTo(System.DateTime.Now) > 0)
                        {
                            return null;
                        }
                        else
                        {
                            // Once its resume time has passed, the suspended command is handed
                            // back for deletion instead of being run again.
                            Owner.KPQueueDelCommand(cmd);
                            continue;
                        }
                    }
                    _currCmd = cmd;
                    if (_currCmd.State != KPCommandState.Canceled
                        && !_currCmd.suspended)
                        SetState(KPState.Working);
                    return _currCmd;
                }
            }
            return null;
        }

        /// <summary>
        /// Every call counts as one completion, whether the command finished or was canceled. The
        /// current-command slot is cleared only when the IDs match.
        /// </summary>
        public void DelCommand(ICommand.ICommand command)
        {
            lock (_commands)
            {
                CompletedCommandCount++;

                Command currentCmd = _currCmd;
                if (currentCmd != null && command.ID == currentCmd.ID)
                {
                    _currCmd = null;
                }

                _commands.Remove(command);
                command.Delete();
                // When the queue empties, counters reset to zero so that the next batch's progress
                // starts fresh, and the empty time is recorded.
                if (_commands.Count == 0)
                {
                    SetState(KPState.Ready);
                    AddedCommandCount = 0;
                    CompletedCommandCount = 0;
                    _commandsEmptyTime = DateTime.Now.Ticks;
                    if (TUModeOn)
                    {
                        SetPropertyValue(".Режим_ТУ", false);
                        TUModeOn = false;
                    }
                }
                else
                {
                    SendState(msg: null, type: StateMessageType.KPSummaryProgress);
                }
            }
        }

        public int CommandsCount
        {
            get
            {
                lock (_commands)
                {
                    return _commands.Count;
                }
            }
        }

        /// <summary>
        /// Removes canceled commands one per pass, restarting the scan after each removal, and
        /// stops when a full pass finds none (i reaches cnt). For [A canceled, B, C canceled]: pass
        /// 1 removes A (i=0, cnt=3), pass 2 removes C (i=1, cnt=2), pass 3 ends with i=cnt=1.
        /// </summary>
        public void CompactCommands()
        {
            lock (_commands)
            {
                int i, cnt;
                do
                {
                    cnt = _commands.Count;

                    for (i = 0; i < cnt; i++)
                    {
                        if (_commands[i].State == KPCommandState.Canceled)
                        {
                            _commands.RemoveAt(i);
                            break;
                        }
                    }

                } while (i != cnt);
            }
        }
        #endregion

        /// <summary>
        /// Runs one command synchronously on the calling thread. Results are written straight into
        /// the command's FResultData field through out arguments, and the error text is kept for
        /// the final state.
        /// </summary>
        public void SendCommand(Command cmd)
        {
            SetState(KPState.Working);
            cmd.SetState(KPCommandState.Executing);

            // Starts as true, so a command type not handled below ends as Completed.
            bool success = true;
            string error = null;
            string str;
            switch (cmd.Type)
            {
                case CommandType.KP_COMMANDTYPE_RESTART:
                case CommandType.KP_COMMANDTYPE_SYSTEM:
                    success = ExecuteCommand(cmd.Data, cmd.readResult, out cmd.FResultData, out error);
                    break;

                case CommandType.KP_COMMANDTYPE_READFILE:
                    success = ReadFile(cmd.FileName, out cmd.FResultData, out str, out error);
                    break;

                case CommandType.KP_COMMANDTYPE_READFILE_BY_NUMBER:
                    success = ReadFile(cmd.FileNumber, out cmd.FResultData, out error);
                    break;

                case CommandType.KP_COMMANDTYPE_WRITEFILE:
                    success = SendFile(cmd.FileName, cmd.Data, out str, out error);
                    break;
                case CommandType.KP_COMMANDTYPE_WRITEFILE_BY_NUMBER:
                    success = SendFile(cmd.FileNumber, cmd.Data, out error);
                    break;

                case CommandType.KP_COMMANDTYPE_VALUE:
                    object value;
                    success = GetPropertyValue(cmd.DataStr, out value, out error);
                    // Only a non-null value is stored, converted to bytes with ToByteArray. A null
                    // value leaves FResultData as the call left it.
                    if (value != null)
                    {
                        cmd.FResultData = value.ToByteArray();
                    }

                    break;
            }

            // While the owner is terminating, the command is left in Executing rather than given a
            // final state.
            if (!Owner.Terminated)
            {
                if (success)
                    cmd.SetState(KPCommandState.Completed);
                else
                {
                    cmd.SetState(KPCommandState.Error, 100.0D, error);
                }
            }
        }

        /// <summary>
        /// Reports true both when the current command was canceled and when there is no current
        /// command at all.
        /// </summary>
        protected override bool Canceled()
        {
            Command c = _currCmd;
            return c == null || c.State == KPCommandState.Canceled;
        }

        /// <summary>
        /// Manual-reset event signalled when the connection comes up, and also by Cancel and Close
        /// so that waiters are not held. Dispose closes it.
        /// </summary>
        public readonly ManualResetEvent ConnectedEvent;

        #region Устаревшие асинхронные вызовы, использовавшиеся когда не было отдельного потока для считывания КП

        /// <summary>
        /// Runs the private ExecuteCommand(ref Command) through the delegate's BeginInvoke. The
        /// delegate itself is passed as the state object so that ExecuteCommandEnd can recover it
        /// from the IAsyncResult.
        /// </summary>
        public bool ExecuteCommandAsync(ref Command cmd, AsyncCallback cb)
        {
            ExecuteCommandDelegate del = ExecuteCommand;
            del.BeginInvoke(ref cmd, cb, del);
            return true;
        }

        static public bool ExecuteCommandEnd(IAsyncResult ar, out Command cmd)
        {
            // Recovers the delegate from AsyncState to call EndInvoke. The returned command comes
            // from the ref argument written by the invoked method.
            ExecuteCommandDelegate del = (ExecuteCommandDelegate)ar.AsyncState;
            cmd = null;
            return del.EndInvoke(ref cmd, ar);
        }
        #endregion

        public delegate bool ExecuteCommandDelegate(ref Command cmd);
        /// <summary>
        /// Returns true without touching the command, so the asynchronous pair above always reports
        /// success.
        /// </summary>
        bool ExecuteCommand(ref Command cmd)
        {
            return true;
        }
    }
}
