/*
 * Runs a command line over a channel without storing its output, and mirrors the operation's state
 * onto the object command. The constructor reads the command line and an integer flag from the
 * command data. Run starts the operation at most once under the shared guard and passes that flag
 * to the channel. OnStateChanged copies each state, message and progress onto the command and
 * completes it once it is finished.
 */
namespace Melnoro.Model.Services.Commands.Executor
{
    using Grid;
    using Grid.Commands;
    using Melnoro.IKPBasis;
    using ICommand = Melnoro.IKPBasis.ICommand;
    using Melnoro.Model.Services.Commands.Channel;
    using Melnoro.Strings.Properties;
    using System;
    using System.Runtime.CompilerServices;

    public class SilentCommandLineExecutor : CommandExecutorBase
    {
        private readonly string _commandLine;
        private readonly bool _failIsFine;

        public SilentCommandLineExecutor(IObjectCommand command, IChannel channel) : base(CommandType.ExecuteCommandLineWithoutResult, command, channel)
        {
            this._commandLine = command.CommandData.Get<string>(PropertyType.CommandLine, string.Empty);
            // Only the exact value 1 sets the flag. For example, 1 gives true, while 0, 2 or a
            // missing value give false.
            this._failIsFine = command.CommandData.Get<int>(PropertyType.Int, 0) == 1;
        }

        public static SilentCommandLineExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new SilentCommandLineExecutor(command, channel);
        }

        public override void Run()
        {
            lock (base.Guard)
            {
                // Starts at most once: only from Queued and only while no operation exists.
                if (((base.Command.Result == CommandResult.Queued) && (base.Operation == null)))
                {
                    base.Run();
                    // Here the second argument is false and the third carries the flag read in the
                    // constructor. There is no timed variant of this call.
                    base.Operation = base.Channel.BeginExecuteCmd(this._commandLine, false, this._failIsFine, new EventHandler<OperationStateChangedArgs>(this.OnStateChanged), base.HotReserveType);
                }
            }
        }

        private void OnStateChanged(object sender, OperationStateChangedArgs args)
        {
            string message = this.StateToText(args);
            base.Command.SetState(args.Operation.State.ToCommandResult(), message, args.Operation.Progress);
            if (base.Command.IsCompleted())
            {
                // Complete is not wrapped in a try block here, so any exception it throws reaches
                // whoever raised the state change.
                base.Command.Complete();
            }
        }

        /// <summary>
        /// Non-blank base text is returned as is; otherwise the three known states map to resource
        /// strings and any other state yields an empty string.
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
