/*
 * Runs a fixed list of object commands one at a time as a sub-service of a controller service. Run
 * starts the base service and then the first command. Each completion callback advances the
 * progress stage and starts the next command, so the queue drains through callbacks rather than a
 * loop. With stopOnFail set, the first command whose result is not Successed ends the queue as
 * failed and the rest never run; otherwise every command runs. Each started command is kept, so
 * its stdout can be gathered after the run.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.Commands
{
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Требования по сервисам"),
     SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
         Justification = "Требования по сервисам")]
    public class CommandQueue : ControllerServiceBase
    {
        // fields
        private readonly Queue<IObjectCommand> _commands;
        /// <summary>
        /// Holds every dequeued command in start order, including a failed last one, so
        /// GetResultsCommands can read their result data after the run.
        /// </summary>
        private readonly List<IObjectCommand> _runningCommands;
        private readonly bool _stopOnFail;
        /// <summary>
        /// Per-command timeout in milliseconds; zero or less selects the plain RunCommand path.
        /// </summary>
        private long _waitTimeoutForCmdMs = 0;

        /// <summary>
        /// The array length becomes the base stage count, one stage per command, advanced by
        /// NextStage in OnCommandCompleted. By default the queue stops on the first failure and
        /// uses no per-command timeout.
        /// </summary>
        public CommandQueue(AgentController controllerAgent, KP_HotReserveType hotReserveType, 
            IServiceLocator services, IObjectCommand[] commands, bool stopOnFail =true, long waitTimeoutForCmdMs=0)
            : base(controllerAgent, services, commands.Length, hotReserveType, ProgressType.SubService)
        {
            _waitTimeoutForCmdMs = waitTimeoutForCmdMs;
            _stopOnFail = stopOnFail;
            _commands = new Queue<IObjectCommand>(commands);
            _runningCommands = new List<IObjectCommand>(); 
        }

        #region Impl. of ControllerServiceBase

        public override void Run()
        {
            base.Run();
            // Only the first command starts here; each later one is started from
            // OnCommandCompleted.
            RunNextCommand();
        }

        /// <summary>
        /// Joins the CMD_STR_STDOUT value of each started command that has result data, adding a
        /// newline after each. Commands without result data add nothing. Example: outputs "a" and
        /// "b" give "a\nb\n".
        /// </summary>
        public string GetResultsCommands()
        {
            if (_runningCommands.IsNullOrEmpty())
            {
                return string.Empty;
            }
            string result = string.Empty;
            foreach (var runningCommand in _runningCommands)
            {
                if (runningCommand.ResultData != null)
                {
                    result += runningCommand.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
                    result += '\n'; 
                }
            }
            return result;
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Выполняет следующую команду в очереди
        /// </summary>
        private void RunNextCommand()
        {
            // An empty queue, including one built from an empty array, completes as success at
            // once.
            if (_commands.Count == 0)
            {
                NotifyComplete(true);
                return;
            }
            IObjectCommand command = _commands.Dequeue();
            _runningCommands.Add(command);
            // Subscribed before the command runs so its first state change is seen.
            command.StateChanged += OnCommandStateChanged;
            if (_waitTimeoutForCmdMs > 0)
            {
                // The timed variant is used only when a positive timeout was given.
                RunCommandWithExTimeout(command, HotReserveType, _waitTimeoutForCmdMs, OnCommandCompleted, true);
            }
            else {
                RunCommand(command, HotReserveType, OnCommandCompleted);
            }
        }

        private void OnCommandCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            // With stopOnFail false, a failed command still counts as a finished stage and the
            // queue moves on.
            if (e.Command.Result != CommandResult.Successed && _stopOnFail)
            {
                NotifyComplete(false);
            }
            else
            {
                NextStage();
                RunNextCommand();
            }
        }

        private void OnCommandStateChanged(object sender, ObjectCommandStateChangedEventArgs e)
        {
            // Empty states are ignored, so the service keeps the last non-empty state text.
            if (!string.IsNullOrEmpty(e.Command.State))
            {
                State = e.Command.State;
            }
        }
        #endregion


    }
}
