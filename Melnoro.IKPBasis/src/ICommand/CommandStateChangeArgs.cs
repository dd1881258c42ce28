using System;

namespace Melnoro.IKPBasis.ICommand
{
    /// <summary>
    /// класс аргументов события состояния команды
    /// </summary>
    public class CommandStateChangeArgs : EventArgs
    {
        /// <summary>
        /// определяет команду
        /// </summary>
        public ICommand Command { get; private set; }
        /// <summary>
        /// определяет состояние команды
        /// </summary>
        public KPCommandState State { get; private set; }
        /// <summary>
        /// определяет состояние текстом
        /// </summary>
        public string StateText { get; private set; }
        /// <summary>
        /// определяет прогресс состояния команды
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Progress is stored as given with no range check.
        /// </summary>
        public CommandStateChangeArgs(ICommand command, KPCommandState state, string state_text, double progress)
        {
            Command = command;
            State = state;
            StateText = state_text;
            Progress = progress;
        }
    }
}
