using System;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс аргументов метода обратного вызова выполнения коммандной строки
    /// </summary>
    public class CommandLineCallbackArgs
    {
        /// <summary>
        /// Контекст операции
        /// </summary>
        public readonly CommandLineContext Context;

        /// <summary>
        /// Состояние операции
        /// </summary>
        public readonly OperationState State;

        /// <summary>
        /// Прогресс выполнения операции ( 0-1 )
        /// </summary>
        public readonly double Progress;

        /// <summary>
        /// Ошибка выполнения операции
        /// </summary>
        public readonly Exception Error;

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Готово"
        /// </summary>
        /// <param name="context">Контекст операции</param>
        public CommandLineCallbackArgs(CommandLineContext context)
        {
            // Done always comes with Progress set to 1.
            Context = context;
            Progress = 1;
            State = OperationState.Done;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Выполняется"
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="progress">Прогресс выполнения операции ( 0-1 )</param>
        public CommandLineCallbackArgs(CommandLineContext context, double progress)
        {
            // Marks a step in progress. The value is stored exactly as given, with no clamping.
            Context = context;
            Progress = progress;
            State = OperationState.Work;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием ошибки выполнения
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="error">Ошибка операции</param>
        public CommandLineCallbackArgs(CommandLineContext context, Exception error)
        {
            // Failed leaves Progress at 0, so callers should read State rather than Progress to
            // judge the outcome.
            Context = context;
            State = OperationState.Failed;
            Error = error;
        }
    }
}
