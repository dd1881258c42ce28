namespace Grid.Commands
{
    using System;
    /// <summary>
    /// Представляет выполняющуюся/выполненную объектом команду
    /// </summary>
    public interface IObjectCommand
    {
        /// <summary>
        /// Уникальный индентификатор команды
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Объект, выполняющий команду
        /// </summary>
        IObjectBase Object { get; }

        /// <summary>
        /// Данные команды
        /// </summary>
        IObjectBase CommandData { get; }
        
        /// <summary>
        /// Результат выполнения команды объектом. 
        /// Пока команда не выполнена - всегда == CommandResult.Queued
        /// </summary>
        CommandResult Result { get; }

        /// <summary>
        /// Данные, возвращаемые объектом после выполнения команды
        /// </summary>
        IObjectBase ResultData { get; }

        /// <summary>
        /// Состояние устройства. NLS
        /// </summary>
        string State { get; }

        /// <summary>
        /// Тип команды
        /// </summary>
        CommandType Type { get; }

        /// <summary>
        /// Период выполнения команды в секундах
        /// </summary>
        int Period { get; }

        /// <summary>
        /// Прогресс выполнения команды
        /// </summary>
        double Progress { get; }

        /// <summary>
        /// Состояние команды изменилось
        /// </summary>
        event EventHandler<ObjectCommandStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Команда выполнена
        /// </summary>
        event EventHandler<ObjectCommandCompleteEventArgs> Completed;
    }
    /// <summary>
    /// Интерфейс для установки свойств команды из сторонних сборок
    /// </summary>
    public interface IObjectCommandInternals
    {
        /// <summary>
        /// Установить ID
        /// </summary>
        /// <param name="id">Идентификатор</param>
        void SetId(int id);

        /// <summary>
        /// Установить результат
        /// </summary>
        /// <param name="result">результат выполнения команды</param>
        void SetResult(CommandResult result);

        /// <summary>
        /// Установить состояние пока команда в процессе
        /// </summary>
        /// <param name="state">состояние</param>
        void SetState(string state);

        /// <summary>
        /// Установить период выполния команды
        /// </summary>
        /// <param name="period">Период</param>
        void SetPeriod(int period);

        /// <summary>
        /// Установить прогресс выполнения команды
        /// </summary>
        /// <param name="progress">Прогресс</param>
        void SetProgress(double progress);

        /// <summary>
        /// Установить Комманду
        /// </summary>
        /// <param name="result">Результат выполнения комманды</param>
        /// <param name="state">Состояние выполнения команды</param>
        /// <param name="progress">Прогресс</param>
        void SetState(CommandResult result, string state, double progress);

        /// <summary>
        /// Команда выполнена
        /// </summary>
        void Complete();
    }
}
