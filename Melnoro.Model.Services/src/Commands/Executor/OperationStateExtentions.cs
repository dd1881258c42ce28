/*
 * Maps the state of a channel operation to the result shown on a command, so each executor's
 * state-change handler can copy an operation onto its command in one call.
 */
using System;
using Grid.Commands;
using Melnoro.IKPBasis;
using ICommand = Melnoro.IKPBasis.ICommand;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    /// <summary>
    /// Расширения для класса ICommandOperation:OperationState
    /// </summary>
    internal static class OperationStateExtentions
    {
        /// <summary>
        /// Перевести состояние операции в состояние команды
        /// </summary>
        /// <param name="state">Состояние операции</param>
        /// <returns>Состояние команды</returns>
        public static CommandResult ToCommandResult(this ICommand.OperationState state)
        {
            switch (state)
            {
                case ICommand.OperationState.InWork:
                    return CommandResult.Processing;
                // A cancel still in progress on the channel is already reported to the command as
                // Canceled.
                case ICommand.OperationState.Cancelling:
                    return CommandResult.Canceled;
                case ICommand.OperationState.Completed:
                    return CommandResult.Successed;
                case ICommand.OperationState.Error:
                    return CommandResult.Failed;
                case ICommand.OperationState.Queued:
                    return CommandResult.Queued;
            }
            // Any state not listed throws ArgumentException. The throw happens while the handler
            // is building the SetState arguments, so the command keeps its previous state.
            throw new ArgumentException(string.Format("Неизвестно соотвествие результата команды результату операции {0}", state));
        }
    }
}
