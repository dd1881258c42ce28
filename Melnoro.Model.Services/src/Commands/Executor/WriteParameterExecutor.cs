/*
 * Writes one device parameter by address. The address and the value to write are taken from the
 * command data when the executor is built. Run starts a single write over the channel. Each state
 * change of that write is copied onto the command, and the command is completed when its result is
 * final.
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
    public class WriteParameterExecutor :CommandExecutorBase
    {
        #region Fields
        private uint _parameterAddress;
        /// <summary>
        /// Converted once from the Data bytes by the ToObject extension; empty data is converted as
        /// well, not rejected.
        /// </summary>
        private object _value;
        #endregion
        #region Constructors

        public WriteParameterExecutor(IObjectCommand command, IChannel channel)
            : base(CommandType.WriteParameter, command, channel)
        {
            // The int address is cast to uint unchecked, so a negative value becomes a large
            // unsigned one.
            _parameterAddress = (uint) command.CommandData.Get<int>(PropertyType.MelnoroAddr);
            _value = command.CommandData.Get<byte[]>(PropertyType.Data, new byte[0]).ToObject();
        }
        #endregion
        #region Methods
        public static WriteParameterExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new WriteParameterExecutor(command, channel);
        }

        public override void Run()
        {
            lock (Guard)
            {
                // A cancelled command, or one whose write has already begun, is not started again.
                if (Command.Result != CommandResult.Queued || Operation != null) return;
                base.Run();
                // The write goes by address only; unlike the read executor, this one takes no
                // path.
                Operation = Channel.BeginWriteParameter(_parameterAddress, _value, OnWriteParameterChanged, HotReserveType);
            }
        }

        private void OnWriteParameterChanged(object sender, OperationStateChangedArgs args)
        {
            var text = StateToText(args);
            // Each state change updates the command's result, text and progress in one call.
            Command.SetState(args.Operation.State.ToCommandResult(), text, args.Operation.Progress);
            if (Command.IsCompleted())
                Command.Complete();
        }

        protected override string StateToText(OperationStateChangedArgs args)
        {
            var result = base.StateToText(args);
            // Fallback texts use the numeric address. A blank operation message gives the
            // WritingParameter, WritingParameterCompleted or WritingParameterFailed text, and any
            // other state gives an empty text.
            if (!string.IsNullOrWhiteSpace(result)) return result;
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    result = string.Format(Resources.WritingParameter, _parameterAddress);
                    break;
                case ICommand.OperationState.Completed:
                    result = string.Format(Resources.WritingParameterCompleted, _parameterAddress);
                    break;
                case ICommand.OperationState.Error:
                    result = string.Format(Resources.WritingParameterFailed, _parameterAddress);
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
