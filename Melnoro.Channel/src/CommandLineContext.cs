using System;

namespace Melnoro.Channel
{
    /// <summary>
    /// Класс контекста операции выполнения коммандной строки
    /// </summary>
    public class CommandLineContext : BaseContext
    {
        /// <summary>
        /// Only code inside this assembly reads the callback, so callers supply it through the
        /// constructor and cannot replace it later.
        /// </summary>
        internal readonly Action<CommandLineCallbackArgs> Callback;

        /// <summary>
        /// Создает контекст операции выполнения коммандной строки
        /// </summary>
        /// <param name="id">Внешний идентификатор операции</param>
        /// <param name="commandLine">Коммандная строка</param>
        /// <param name="waitAnswer">Ожидать ли вывод2</param>
        /// <param name="callback">Метод обратного вызова</param>
        public CommandLineContext(int id, string commandLine, bool waitAnswer,
            Action<CommandLineCallbackArgs> callback)
            : this(id, commandLine, waitAnswer, null, callback)
        {
        }

        /// <summary>
        /// Создает контекст операции выполнения коммандной строки
        /// </summary>
        /// <param name="id">Внешний идентификатор операции</param>
        /// <param name="commandLine">Коммандная строка</param>
        /// <param name="waitAnswer">Ожидать ли вывод2</param>
        /// <param name="waitAnswerTimeMs">Время ожидания освобождения потока ответа после того, как началаась обработка ответа, по истечению этого времени поток ответа считается бесхозным и очищается</param>
        /// <param name="callback">Метод обратного вызова</param>
        public CommandLineContext(int id, string commandLine, bool waitAnswer, long? waitAnswerTimeMs,
            Action<CommandLineCallbackArgs> callback)
            : base(id)
        {
            // This constructor never sets WaitExTimeMs, so it stays null. The shorter constructor
            // also passes null for WaitAnswerTimeMs, which means neither wait limit is set.
            CommandLine = commandLine;
            WaitAnswer = waitAnswer;
            WaitAnswerTimeMs = waitAnswerTimeMs;
            Callback = callback;
        }

        /// <summary>
        /// Создает контекст операции выполнения коммандной строки
        /// </summary>
        /// <param name="id">Внешний идентификатор операции</param>
        /// <param name="commandLine">Коммандная строка</param>
        /// <param name="waitAnswer">Ожидать ли вывод2</param>
        /// <param name="waitAnswerTimeMs">Время ожидания освобождения потока ответа после того, как началаась обработка ответа, по истечению этого времени поток ответа считается бесхозным и очищается</param>
        /// <param name="waitExTimeMs">Время ожидания завершения процесса, по истечению этого времени процесс прерывается</param>
        /// <param name="callback">Метод обратного вызова</param>
        public CommandLineContext(int id, string commandLine, bool waitAnswer, long? waitAnswerTimeMs,
            long? waitExTimeMs, Action<CommandLineCallbackArgs> callback)
            : base(id)
        {
            // This is the only constructor that sets both limits. Either one may still be null,
            // and a null means that limit was not given.
            CommandLine = commandLine;
            WaitAnswer = waitAnswer;
            WaitAnswerTimeMs = waitAnswerTimeMs;
            WaitExTimeMs = waitExTimeMs;
            Callback = callback;
        }

        /// <summary>
        /// Коммандная строка
        /// </summary>
        public string CommandLine { get; }

        /// <summary>
        /// Ожидать ли вывод2
        /// </summary>
        public bool WaitAnswer { get; }

        /// <summary>
        /// Время ожидания освобождения потока ответа после того, как началаась обработка ответа, по истечению этого времени поток ответа считается бесхозным и очищается
        /// </summary>
        public long? WaitAnswerTimeMs { get; }

        /// <summary>
        /// Время ожидания завершения процесса, по истечению этого времени процесс прерывается
        /// </summary>
        public long? WaitExTimeMs { get; }

        /// <summary>
        /// Ответ выполнения коммандной строки 
        /// </summary>
        public string Answer { get; internal set; }
    }
}
