using System;
using Melnoro.IKPBasis.IKP;

namespace Melnoro.IKPBasis.ICommand
{
    /// <summary>
    /// Only Ready is numbered, and the rest follow implicitly from WaitingInQueue = 1 up to
    /// ReturnedToQueue = 6. Inserting a state earlier renumbers every later one.
    /// </summary>
    public enum KPCommandState
    {
        // Буфер не занят, можно принимать команды
        Ready = 0,
        
        // В очереди на выполнение
        WaitingInQueue,
        
        //Выполняется
        Executing,
        
        //Отменена
        Canceled,
        
        //Успешно выполнена
        Completed,
        
        // Завершена с ошибкой
        Error, //выполнилась с ошибкой
        
        // Возврат в очередь
        ReturnedToQueue,
        CompletedOnError = 7,
    }

    /// <summary>
    /// Types are numbered implicitly 0 to 7 in this order, and ReadFileByName is 0 and so the
    /// default. Insert new types only at the end to keep the numbers.
    /// </summary>
    public enum CommandType
    {
        ReadFileByName,     // Чтение файла с КП по имени
        ReadFileByNumber,   // Чтение файла с КП по номеру
        WriteFileByName,    // Передача файла в КП по имени
        WriteFileByNumber,  // Передача файла в КП по номеру
        Restart,            // Перезапуск КП
        CancelCommand,      // Отмена выполнения команды
        ExecuteCommand,     // Отправка команды
        ReadValue,          // Чтение значения
        KP_COMMANDTYPE_READFILE = 8,
        KP_COMMANDTYPE_READFILE_BY_NUMBER = 9,
        KP_COMMANDTYPE_RESTART = 10,
        KP_COMMANDTYPE_SYSTEM = 11,
        KP_COMMANDTYPE_VALUE = 12,
        KP_COMMANDTYPE_WRITEFILE = 13,
        KP_COMMANDTYPE_WRITEFILE_BY_NUMBER = 14,
    }

    /// <summary>
    /// Progress stays within 0 to 1.0. Data and ResultData need not be present for ExecuteCommand,
    /// so check them before use.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Id команды
        /// </summary>
        int ID { get; }
        /// <summary>
        /// КП, на котором выполнется команда
        /// </summary>
        IKP2 KP { get; }
        /// <summary>
        /// Тип команды
        /// </summary>
        CommandType Type { get; }
        /// <summary>
        /// Данные, которые нужно передать в КП (при Type == CommandType.ExecuteCommand - данные не обязательны)
        /// </summary>
        byte[] Data { get; }
        /// <summary>
        /// Данные, полученные из КП (при Type == CommandType.ExecuteCommand - данные не обязательны)
        /// </summary>
        byte[] ResultData { get; }
        /// <summary>
        /// Прогресс выполнения операции (0 - 1.0)
        /// </summary>
        double Progress { get; }
        /// <summary>
        /// Состояние операции
        /// </summary>
        KPCommandState State { get; }
        /// <summary>
        /// Сообщение документирующее состояние операции
        /// </summary>
        string StateText { get; }
        #region EVENTS ✉
        /// <summary>
        /// Отправляется при изменении состояния операции
        /// </summary>
        event EventHandler<CommandStateChangeArgs> OnStateChange;
        /// <summary>
        /// Отправляется при закрытии команды
        /// </summary>
        event EventHandler<OnCloseArgs> OnCloseEvent;
        #endregion EVENTS
        /// <summary>
        /// Отменить выполнение операции
        /// </summary>
        /// <returns>В случае успеха возвращает true</returns>
        bool Cancel();
        /// <summary>
        /// Освободить буффер команды
        /// </summary>
        void Delete();
    }
}
