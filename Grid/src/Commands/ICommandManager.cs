using System;
using System.Collections.Generic;

namespace Grid.Commands
{
    /// <summary>
    /// Менеджер команд выполняющихся объектами сетевой модели
    /// </summary>
    public interface ICommandManager
    {
        /// <summary>
        /// Останавливает все команды для объекта
        /// </summary>
        void StopFor( IObjectBase @object );

    
        /// <summary>
        /// Отменить выполнение команды
        /// </summary>
        /// <param name="id">уникальный индентификатор команды</param>
        void CancelCommand( int id );

        /// <summary>
        /// Отменить выполнение команды
        /// </summary>
        /// <param name="command">команда</param>
        void CancelCommand( IObjectCommand command );

        /// <summary>
        /// Положить и выполнить команду в очередь
        /// </summary>
        /// <param name="command">команда</param>
        bool PushCommand( IObjectCommand command );

        /// <summary>
        /// Вернуть команды
        /// </summary>
        /// <param name="userId">ID пользователя. Задается пустой строкой "" для выбора команд всех пользоваетелей.</param>
        /// <param name="types">перечень типов команд. Не задается (null) для выбора команд всех типов.</param>      
        IEnumerable<IObjectCommand> GetCommands(string userId, IEnumerable<CommandType> types);

        /// <summary>
        /// Комманда выполнена
        /// </summary>
        event EventHandler<CommandCompletedEventArgs> CommandCompleted;
    }
}
