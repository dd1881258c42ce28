/*
 * Fetches one named file from the device through the channel and reports the transfer on the
 * command. Run starts a single receive operation under the Guard lock, passing the hot reserve
 * type set before it. The channel then calls OnRecieveFileStateChanged on each state change; that
 * handler copies the state and text onto the command, stores the bytes on success and completes
 * the command once it reaches a final state. StateToText supplies the status text.
 */
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    /// <summary>
    /// Fetches one file from the device.
    /// </summary>
    public class RecieveFileExecutor : CommandExecutorBase
    {
        #region Fields
        private readonly string _fileName;
        #endregion

        #region Constructors
        public RecieveFileExecutor(IObjectCommand command, IChannel channel)
            : base(CommandType.RecieveFile, command, channel)
        {
            // The path defaults to an empty string when none is given.
            _fileName = command.CommandData.Get<string>(PropertyType.FileName, string.Empty);
        }
        #endregion

        #region Methods
        public static RecieveFileExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new RecieveFileExecutor(command, channel);
        }

        public override void Run()
        {
            lock (Guard)
            {
                // Unless the command is still Queued and has no operation, return quietly, so a
                // repeated call from the queue, or one after Cancel completed the command, starts
                // nothing.
                if (Command.Result != CommandResult.Queued || Operation != null) return;

                // This only starts a Waiting command that has no operation yet.
                base.Run();     
                // Инициируем получения файла
                Operation = Channel.BeginRecieveFile(_fileName, OnRecieveFileStateChanged, HotReserveType);
            }
        }

        private void OnRecieveFileStateChanged(object sender, OperationStateChangedArgs args)
        {
            var text = StateToText(args);
            // A state with no mapping makes ToCommandResult throw ArgumentException inside this
            // callback.
            var result = args.Operation.State.ToCommandResult();
            Command.SetState(result, text, args.Operation.Progress);
            // The received bytes go into ResultData, whereas a parameter read stores its bytes in
            // CommandData.
            if (Command.Result == CommandResult.Successed)
                Command.ResultData.Set(PropertyType.C_PropType_Configuration_Data, (byte[]) args.Operation.ResultData);
            // Complete triggers the base Command_Completed handler, which raises the executor's
            // Completed event so that ExecutorQueue starts the next executor.
            if (Command.IsCompleted())
                Command.Complete();
        }

        protected override string StateToText(OperationStateChangedArgs args)
        {
            var result = base.StateToText(args);
            if (!string.IsNullOrWhiteSpace(result)) return result;
            // This is reached only when the operation's own message is blank. Queued, Cancelling
            // and any other unlisted state give empty text.
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    result = string.Format(Resources.RecievingFile, _fileName);
                    break;
                case ICommand.OperationState.Completed:
                result = string.Format(Resources.FileRecieved, _fileName);
                    break;
                case ICommand.OperationState.Error:
                    result = string.Format(Resources.FileRecievingFailed, _fileName);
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
