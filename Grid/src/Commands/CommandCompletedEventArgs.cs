using System;

namespace Grid.Commands
{
    /// <summary>
    /// Предоставляет данные для события <see cref="IObjectCommand.Completed"/>.
    /// </summary>
    public class CommandCompletedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        ///     Получение команду
        /// </summary>
        public IObjectCommand Command { get; private set; }

        #endregion

        /// <summary>
        ///     Экземпляр событий для команды
        /// </summary>
        /// <param name="command">Команда</param>
        public CommandCompletedEventArgs(IObjectCommand command)
        {
            // The command is stored as given; null is not rejected here, so handlers cannot assume
            // Command is set.
            Command = command;
        }
    }
}
