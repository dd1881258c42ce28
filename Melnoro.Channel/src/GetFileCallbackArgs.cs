using System;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс аргументов метода обратного вызова выполнения операции чтения файла
    /// </summary>
    public class GetFileCallbackArgs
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
        /// Содержимое прочитанного файла
        /// </summary>
        public readonly byte[] FileContent;

        /// <summary>
        /// Ошибка выполнения операции
        /// </summary>
        public readonly Exception Error;

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Готово"
        /// </summary>
        /// <param name="context">Контекст операции</param>
        public GetFileCallbackArgs(FileContext context)
        {
            // Progress stays 0 here. This constructor is also used when the file is missing, so
            // Done with a null FileContent means "file not found".
            Context = context;
            State = OperationState.Done;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Выполняется"
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="progress">Прогресс выполнения операции ( 0-1 )</param>
        public GetFileCallbackArgs(FileContext context, double progress)
        {
            // A progress value of 0 is sent before any transfer begins, and values go up to 1 from
            // there.
            Context = context;
            Progress = progress;
            State = OperationState.Work;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Готово", вместе с резалтатом
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="fileContent">Содержимое прочитанного файла</param>
        public GetFileCallbackArgs(FileContext context, byte[] fileContent)
        {
            // Progress is set to 1 here so that the final callback always shows completion.
            Context = context;
            FileContent = fileContent;
            State = OperationState.Done;
            Progress = 1;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием ошибки выполнения
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="state">Состояние операции</param>
        /// <param name="error">Ошибка операции</param>
        public GetFileCallbackArgs(FileContext context, OperationState state, Exception error)
        {
            // The state is given by the caller, and here every call passes Failed.
            Context = context;
            State = state;
            Error = error;
        }
    }
}
