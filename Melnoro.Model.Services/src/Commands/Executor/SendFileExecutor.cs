/*
 * Sends one file to the device: a name and content taken from the command data when the executor
 * is built. Run starts a single transfer over the channel. Each state change reported during the
 * transfer is copied onto the command with its progress. The command is completed once its result
 * is final.
 */
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    public class SendFileExecutor : CommandExecutorBase
    {
        #region Fields
        private readonly string _fileName;
        /// <summary>
        /// Defaults to an empty array when the command has no Data, and that empty content is still
        /// passed to the channel.
        /// </summary>
        private readonly byte[] _fileContent;
        #endregion

        #region Constructors
        public SendFileExecutor(IObjectCommand command, IChannel channel)
            : base(CommandType.SendFile, command, channel)
        {
            _fileName = command.CommandData.Get<string>(PropertyType.FileName, string.Empty);
            _fileContent = command.CommandData.Get<byte[]>(PropertyType.Data, new byte[0]);
        }
        #endregion

        #region Properties
        #endregion

        #region Methods
        public static SendFileExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new SendFileExecutor(command, channel);
        }

        public override void Run()
        {
            lock (Guard)
            {
                // Starts only a Queued command with no transfer yet; later calls, or a call after
                // a cancel, return here.
                if (Command.Result != CommandResult.Queued || Operation != null) return;

                base.Run();
                // Инициируем передачу файла
                Operation = Channel.BeginSendFile(_fileName, _fileContent, OnSendFileStateChanged, HotReserveType);
            }
        }

        private void OnSendFileStateChanged(object sender, OperationStateChangedArgs args)
        {
            var text = StateToText(args);
            // Progress reported during the transfer is copied as it arrives, so the command shows
            // intermediate values before it completes.
            Command.SetState(args.Operation.State.ToCommandResult(), text, args.Operation.Progress);
            if (Command.IsCompleted())
                Command.Complete();
        }

        protected override string StateToText(OperationStateChangedArgs args)
        {
            var result = base.StateToText(args);
            // The operation's message takes priority. Otherwise the text names the file for
            // InWork, Completed and Error, and is empty for any other state.
            if (!string.IsNullOrWhiteSpace(result)) return result;
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    result = string.Format(Resources.SendingFile, _fileName);
                    break;
                case ICommand.OperationState.Completed:
                    result = string.Format(Resources.FileSended, _fileName);
                    break;
                case ICommand.OperationState.Error:
                    result = string.Format(Resources.FileSendingFailed, _fileName);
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
