using System;
using System.Collections.Generic;
using Grid.Commands;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.Services.Commands.Executor
{
    /// <summary>
    /// Фабрика исполнителей команд
    /// </summary>
    public static class ExecutorFactory
    {
        /// <summary>
        /// Создатель команд. Ключ: тип команд, значение: функция, созадющая команду
        /// </summary>
        private static Dictionary<CommandType, Func<IObjectCommand, IChannel, IExecutor>> _creators;

        /// <summary>
        /// Для потокабезопасности
        /// </summary>
        private static readonly object _guard;
        
        /// <summary>
        /// Статический конструктор
        /// </summary>
        static ExecutorFactory()
        {
            // The registry starts empty. Each executor type must be added through Register before
            // commands of that type can be created.
            _creators = new Dictionary<CommandType, Func<IObjectCommand, IChannel, IExecutor>>();
            _guard = new object();
        }

        /// <summary>
        /// Создать исполнитель команды на основе её типа
        /// </summary>
        /// <param name="command">Команда</param>
        /// <param name="channel">Канал обмена с устройством</param>
        /// <returns>Исполнитель команды</returns>
        public static IExecutor Create(IObjectCommand command, IChannel channel)
        {
            lock (_guard)
            {
                // For an unregistered type, the command is first set to Rejected with progress 1
                // and completed, so its owner sees a final state. The exception is thrown after
                // that.
                if (!_creators.ContainsKey(command.Type))
                {
                    command.SetState(CommandResult.Rejected, string.Format(Resources.UnsupportedCommandType, command.CommandData.Name, (int)command.Type), 1);
                    command.Complete();
                    throw new InvalidOperationException(
                        string.Format("Не зарегистрирован исполнитель для типа команды '{0}'", command.Type));
                }

                // The creator runs while the factory lock is held.
                return _creators[command.Type](command, channel);
            }
        }

        /// <summary>
        /// Зарегистрировать функцию, которая будет создавать исполнителя по команде
        /// </summary>
        /// <param name="commandType">Тип команды</param>
        /// <param name="creator">Функция, создающая исполнителя команды</param>
        public static void Register(CommandType commandType, Func<IObjectCommand, IChannel, IExecutor> creator)
        {
            lock (_guard)
            {
                // A later registration for the same type replaces the earlier one.
                _creators[commandType] = creator;
            }
        }
    }
}
