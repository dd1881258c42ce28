using System;
using System.IO;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс контекста файловой операции записи файла
    /// </summary>
    public class PutFileContext : FileContext
    {
        /// <summary>
        /// Исполняймый файл
        /// </summary>
        public readonly bool IsExecutable;

        /// <summary>
        /// Содержимое файла
        /// </summary>
        public readonly Stream FileContent;

        /// <summary>
        /// Создает контекст файловой операции записи файла
        /// </summary>
        /// <param name="id">Идентификатор операции</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="fileContent">Содержимое файла</param>
        /// <param name="executable">Исполняемый файл</param>
        public PutFileContext(int id, string fileName, Stream fileContent,
            bool executable) : base(id, fileName)
        {
            // The stream is kept, not copied. Reading it during upload moves its position forward,
            // so the same context cannot upload twice without rewinding the stream.
            FileContent = fileContent;
            IsExecutable = executable;
        }
    }

    /// <summary>
    /// Класс аргументов метода обратного вызова записи файла
    /// </summary>
    public class PutFileCallbackArgs
    {
        /// <summary>
        /// Контекст операции
        /// </summary>
        public readonly PutFileContext Context;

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
        public PutFileCallbackArgs(PutFileContext context)
        {
            // Unlike the remove and download Done constructors, this one sets Progress to 1.
            Context = context;
            Progress = 1;
            State = OperationState.Done;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием "Выполняется"
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="progress">Прогресс выполнения операции ( 0-1 )</param>
        public PutFileCallbackArgs(PutFileContext context, double progress)
        {
            // Progress values come from the source stream's position divided by its length.
            Context = context;
            Progress = progress;
            State = OperationState.Work;
        }

        /// <summary>
        /// Создает аргументы метода обратного вызова с состоянием ошибки выполнения
        /// </summary>
        /// <param name="context">Контекст операции</param>
        /// <param name="error">Ошибка операции</param>
        public PutFileCallbackArgs(PutFileContext context, Exception error)
        {
            // The state is always Failed here. Both connect failures and write failures use this
            // constructor.
            Context = context;
            State = OperationState.Failed;
            Error = error;
        }
    }
}
