/*
 * Runs a command line over a channel and copies the operation's progress and standard output back
 * onto the object command. The constructor reads the command line from the command data, using an
 * empty string when it is absent. SetTimeoutWaitCmd, if called before Run, makes Run use the
 * channel's timed execution call instead of the plain one. Run starts the operation under the
 * shared guard and registers OnStateChanged. OnStateChanged copies each operation state onto the
 * command, stores the output on success and completes the command once it is finished.
 */
namespace Melnoro.Model.Services.Commands.Executor
{
    using Grid;
    using Grid.Commands;
    using Melnoro.IKPBasis;
    using ICommand = Melnoro.IKPBasis.ICommand;
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model.Services.Commands.Channel;
    using Melnoro.Strings.Properties;
    using System;
    using System.Runtime.CompilerServices;

    public class CommandLineExecutor : CommandExecutorBase
    {
        /// <summary>
        /// Null means no timeout was set, so Run takes the untimed BeginExecuteCmd branch.
        /// </summary>
        private long? _timeoutWaitMs;
        private readonly string _commandLine;

        public CommandLineExecutor(IObjectCommand command, IChannel channel) : base(CommandType.ExecuteCommandLine, command, channel)
        {
            this._commandLine = command.CommandData.Get<string>(PropertyType.CommandLine, string.Empty);
        }

        public static CommandLineExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new CommandLineExecutor(command, channel);
        }

        public override void Run()
        {
            lock (base.Guard)
            {
                // Under the guard, only a command still Queued with no operation running is
                // started, so a repeated Run call never starts the command twice.
                if (((base.Command.Result == CommandResult.Queued) && (base.Operation == null)))
                {
                    base.Run();
                    if (this._timeoutWaitMs.HasValue)
                    {
                        KP_HotReserveType hotReserveType = base.HotReserveType;
                        base.Operation = base.Channel.BeginExecuteCmdWithExTimeout(this._commandLine, true, false, this._timeoutWaitMs.Value, new EventHandler<OperationStateChangedArgs>(this.OnStateChanged), hotReserveType);
                    }
                    else
                    {
                        KP_HotReserveType hotReserveType = base.HotReserveType;
                        base.Operation = base.Channel.BeginExecuteCmd(this._commandLine, true, false, new EventHandler<OperationStateChangedArgs>(this.OnStateChanged), hotReserveType);
                    }
                }
            }
        }

        /// <summary>
        /// Run reads this field only when it starts the operation, so a call made after that has no
        /// effect on the running command.
        /// </summary>
        public void SetTimeoutWaitCmd(long timeoutWaitMs)
        {
            this._timeoutWaitMs = new long?(timeoutWaitMs);
        }

        private void OnStateChanged(object sender, OperationStateChangedArgs args)
        {
            // Uses the base class text when it is not blank; otherwise uses the fixed resource
            // string for the state.
            string message = this.StateToText(args);
            base.Command.SetState(args.Operation.State.ToCommandResult(), message, args.Operation.Progress);
            if (base.Command.IsCompleted())
            {
                if (base.Command.Result == CommandResult.Successed)
                {
                    // Output is stored only when the result is Successed, with no timestamp and
                    // Good quality; failed or other finished results leave the result data
                    // untouched.
                    base.Command.ResultData.Set<string>(PropertyType.CMD_STR_STDOUT, args.Operation.ResultData.ToString(), (DateTime?) null, Quality.Good);
                }
                // If Complete throws, the exception is logged and the base Command_Completed
                // handler is called directly with this command, so the completion handling still
                // takes place.
                try
                {
                    base.Command.Complete();
                }
                catch (Exception exception)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(exception);
                    base.Command_Completed(this, new ObjectCommandCompleteEventArgs(base.Command));
                }
            }
        }

        /// <summary>
        /// Base text wins when it is not blank. Otherwise InWork, Completed and Error map to
        /// resource strings, and any other state gives an empty string.
        /// </summary>
        protected override string StateToText(OperationStateChangedArgs args)
        {
            string localizedText = base.StateToText(args);
            if (!string.IsNullOrWhiteSpace(localizedText))
            {
                return localizedText;
            }
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    return Resources.CommandLineIsExecuting;

                case ICommand.OperationState.Completed:
                    return Resources.CommandLineExecuted;

                case ICommand.OperationState.Error:
                    return Resources.CommandLineFailed;
            }
            return string.Empty;
        }
    }
}
