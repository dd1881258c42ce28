/*
 * Removes one file on the device, named by the command's FileName property. Run starts a single
 * removal over the channel. Every state change the channel reports is copied onto the command, and
 * the command is completed once its result is final.
 */
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    public class RemoveFileExecutor : CommandExecutorBase
    {
        #region Fields
        /// <summary>
        /// Empty when the command data has no file name; the empty name is still passed to the
        /// channel as is.
        /// </summary>
        private readonly string _fileName;
        #endregion

        #region Constructors
        public RemoveFileExecutor(IObjectCommand command, IChannel channel)
            : base(CommandType.RemoveFile, command, channel)
        {
            _fileName = command.CommandData.Get<string>(PropertyType.FileName, string.Empty);
        }
        #endregion

        #region Properties
        #endregion

        #region Methods
        public static RemoveFileExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new RemoveFileExecutor(command, channel);
        }

        public override void Run()
        {
            lock (Guard)
            {
                // A command that is no longer Queued, for example after a cancel, or one whose
                // removal has already started, is not started again.
                if (Command.Result != CommandResult.Queued || Operation != null) return;

                base.Run();
                // Инициируем операцию удаления файла
                Operation = Channel.BeginRemoveFile(_fileName, OnRemoveFileStateChanged, HotReserveType);
            }
        }

        private void OnRemoveFileStateChanged(object sender, OperationStateChangedArgs args)
        {
            var text = StateToText(args);
            // Result, text and progress are set together; for example, an InWork operation becomes
            // Processing with the RemovingFile text.
            Command.SetState(args.Operation.State.ToCommandResult(), text, args.Operation.Progress);
            if (Command.IsCompleted())
                Command.Complete();
        }

        protected override string StateToText(OperationStateChangedArgs args)
        {
            var result = base.StateToText(args);
            // The operation's own message wins. The file texts are only fallbacks, and any state
            // other than the three listed gets an empty text.
            if (!string.IsNullOrWhiteSpace(result)) return result;
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    result = string.Format(Resources.RemovingFile, _fileName);
                    break;
                case ICommand.OperationState.Completed:
                    result = string.Format(Resources.FileRemoved, _fileName);
                    break;
                case ICommand.OperationState.Error:
                    result = string.Format(Resources.FileRemoveFailed, _fileName);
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
