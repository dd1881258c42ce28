/*
 * Sends a TU command to the device: an address and a one-byte state, both taken from the command
 * data when the executor is built. Run starts a single send over the channel. The operation's
 * state changes are copied onto the command, and the command is completed when its result is
 * final.
 */
using System.Linq;
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    public class SendCommandTUExecutor : CommandExecutorBase
    {
        #region Fields
        /// <summary>
        /// Taken from the MelnoroAddr property as an int and cast to uint; a negative value wraps
        /// to a large unsigned number.
        /// </summary>
        private uint _addressTU;
        private bool _selectionExecution;
        private int _state;
        #endregion


        #region Constructors
        public SendCommandTUExecutor(IObjectCommand command, IChannel channel)
            : base(CommandType.SendCommandTu, command, channel)
        {
            _addressTU = (uint)command.CommandData.Get<int>(PropertyType.MelnoroAddr);
            _selectionExecution = command.CommandData.Get(PropertyType.SelectAcceptCommandTU, false);
            // Only the first byte of the configuration data is sent as the command state; empty
            // data (the property's default) gives 0.
            _state = command.CommandData.Get<byte[]>(PropertyType.Data, new byte[0]).FirstOrDefault();
        }
        #endregion

        #region Properties
        #endregion

        #region Methods
        public static SendCommandTUExecutor Create(IObjectCommand command, IChannel channel)
        {
            return new SendCommandTUExecutor(command, channel);
        }

        public override void Run()
        {
            lock (Guard)
            {
                // Runs only while the command is still Queued and no send has started, so a
                // cancelled executor that reaches the head of its queue stays idle.
                if (Command.Result != CommandResult.Queued || Operation != null) return;
                base.Run();
                // The stored state is passed as an int; for example, data bytes 0x01, 0x05 send
                // state 1.
                Operation = Channel.BeginSendTuCommand(_addressTU, _state, OnSendCommandTuChanged, HotReserveType);
            }
        }

        private void OnSendCommandTuChanged(object sender, OperationStateChangedArgs args)
        {
            var text = StateToText(args);
            // The progress value is passed through from the operation unchanged, and every state
            // change is copied onto the command.
            Command.SetState(args.Operation.State.ToCommandResult(), text, args.Operation.Progress);
            if (Command.IsCompleted())
                Command.Complete();
        }
        protected override string StateToText(OperationStateChangedArgs args)
        {
            var result = base.StateToText(args);
            // Fallback texts show the TU address, formatted as an unsigned number; an Error state
            // gets the SendCommandTUFailed text.
            if (!string.IsNullOrWhiteSpace(result)) return result;
            switch (args.Operation.State)
            {
                case ICommand.OperationState.InWork:
                    result = string.Format(Resources.SendCommandTU, _addressTU);
                    break;
                case ICommand.OperationState.Completed:
                    result = string.Format(Resources.SendCommandTUCompleted, _addressTU);
                    break;
                case ICommand.OperationState.Error:
                    result = string.Format(Resources.SendCommandTUFailed, _addressTU);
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
