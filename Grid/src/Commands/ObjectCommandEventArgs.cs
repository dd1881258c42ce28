using System;

namespace Grid.Commands
{
    /// <summary>
    /// Предоставляет общую логику для событий команд.
    /// </summary>
    public class ObjectCommandEventArgsBase : EventArgs
    {
        /// <summary>
        /// Получает команду.
        /// </summary>
        public IObjectCommand Command { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ObjectCommandEventArgsBase"/>.
        /// </summary>
        /// <param name="command">Команда.</param>
        public ObjectCommandEventArgsBase(IObjectCommand command)
        {
            // Both event argument types share this base so they expose the same Command. The
            // derived classes add no data; being separate types, they give StateChanged and
            // Completed handlers distinct signatures. Null is stored as given.
            Command = command;
        }
    }

    /// <summary>
    /// Предоставляет данные для событий <see cref="IObjectCommand.StateChanged"/>.
    /// </summary>
    public class ObjectCommandStateChangedEventArgs : ObjectCommandEventArgsBase
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ObjectCommandStateChangedEventArgs"/>.
        /// </summary>
        /// <param name="command">Команда.</param>
        public ObjectCommandStateChangedEventArgs(IObjectCommand command) : base(command)
        {
        }
    }

    /// <summary>
    /// Предоставляет данные для событий <see cref="IObjectCommand.Completed"/>.
    /// </summary>
    public class ObjectCommandCompleteEventArgs : ObjectCommandEventArgsBase
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ObjectCommandCompleteEventArgs"/>.
        /// </summary>
        /// <param name="command">Команда.</param>
        public ObjectCommandCompleteEventArgs(IObjectCommand command) : base(command)
        {
        }
    }
}
