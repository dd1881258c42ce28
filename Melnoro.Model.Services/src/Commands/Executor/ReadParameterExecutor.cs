/*
 * Reads one device parameter over the command's channel and stores the bytes read in the command.
 * The constructor takes an address and an optional path from the command data. Run starts at most
 * one read, by path when one is given and otherwise by address. Each state change of that
 * operation is copied onto the command. On success the result is saved as the Data property before
 * the command is completed.
 */
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    public class ReadParameterExecutor : CommandExecutorBase
    {
        #region Fields
        private string _parameterPath;
        private uint _parameterAddress;
        #endregion

        #region Constructors
        public ReadParameterExecutor(IObjectCommand command, IChannel channel)
            : base(CommandType.ReadParameter, command, channel)
        {
            // The address is stored as an int and cast to uint without a check, so -1 becomes
            // 4294967295.
            _parameterAddress = (uint) command.CommandData.Get<int>(PropertyType.MelnoroAddr);
            _parameterPath = command.CommandData.Get<string>(PropertyType.Path, string.Empty);
        }
        #endregion

        #region Properties
        
        #endregion

        #region Methods
        public static ReadParameterExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new ReadParameterExecutor(command, channel);
        }

        public override void Run()
        {
            lock (Guard)
            {
                // Only a command that is still Queued and has no operation yet is started. A
                // cancelled or already running executor returns here, so a repeated Run from the
                // queue does nothing.
                if (Command.Result != CommandResult.Queued || Operation != null) return;
                base.Run();

                // A non-blank path takes priority; the address is used only when the path is empty
                // or whitespace.
                Operation = !string.IsNullOrWhiteSpace(_parameterPath)
                                ? Channel.BeginReadParameter(_parameterPath, OnReadParameterChanged, HotReserveType)
                                : Channel.BeginReadParameter(_parameterAddress, OnReadParameterChanged, HotReserveType);
            }
        }

        private void OnReadParameterChanged(object sender, OperationStateChangedArgs args)
        {
            var text = StateToText(args);
            Command.SetState(args.Operation.State.ToCommandResult(), text, args.Operation.Progress);
            // The result bytes are stored before Complete is called, so code reacting to
            // completion can already read Data.
            if (Command.Result == CommandResult.Successed)
                Command.CommandData.Set(PropertyType.Data, args.Operation.ResultData.ToByteArray());
            // On failure, SetState is called again with only the operation's own message, after
            // the text chosen by StateToText.
            if(Command.Result == CommandResult.Failed)
                Command.SetState(args.Operation.StateMessage);
            // Complete is called only once IsCompleted reports a final result; progress updates
            // only change the state.
            if (Command.IsCompleted())
                Command.Complete();
        }
        protected override string StateToText(OperationStateChangedArgs args)
        {
            var result = base.StateToText(args);
            if (!string.IsNullOrWhiteSpace(result)) return result;
            // This text is used only when the operation gives no message. All three listed states
            // format the same text with the address, even when the read was by path.
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    result = string.Format(Resources.ReadingConfig, _parameterAddress);
                    break;
                case ICommand.OperationState.Completed:
                    result = string.Format(Resources.ReadingConfig, _parameterAddress);
                    break;
                case ICommand.OperationState.Error:
                    result = string.Format(Resources.ReadingConfig, _parameterAddress);
                    break;
                default:
                    result = string.Empty;
                    break;
            }
            return result;
        }
        #endregion
    }
}
