using System;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс аргументов метода обратного вызова удаления файла
    /// </summary>
    public class RemoveFileCallbackArgs
    {
        /// <summary>
        /// Контекст операции
        /// </summary>
        public readonly FileContext Context;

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
        public RemoveFileCallbackArgs(FileContext context)
        {
            // Progress stays 0 here. Done is the only signal that the removal has finished.
            Context = context;
            State = OperationState.Done;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Выполняется"
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="progress">Прогресс выполнения операции ( 0-1 )</param>
        public RemoveFileCallbackArgs(FileContext context, double progress)
        {
            // RemoveFile sends only progress 0 through this constructor.
            Context = context;
            Progress = progress;
            State = OperationState.Work;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием ошибки выполнения
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="state">Состояние операции</param>
        /// <param name="error">Ошибка операции</param>
        public RemoveFileCallbackArgs(FileContext context, OperationState state, Exception error)
        {
            // The state is given by the caller, and every call passes Failed.
            Context = context;
            State = state;
            Error = error;
        }
    }
}
