using System;
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Strings.Properties;
using Thread.Utils;

namespace Melnoro.Model.Services.Commands.Executor
{
    /// <summary>
    /// Базовый класс исполнителя команды
    /// </summary>
    public class CommandExecutorBase : IExecutor
    {
        #region Fields
        #endregion

        #region Constructors
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="requiredType">Требуемый тип команды</param>
        /// <param name="command">Команда</param>
        /// <param name="channel">Канал обмена</param>
        public CommandExecutorBase(CommandType requiredType, IObjectCommand command, IChannel channel)
        {
            // A command of a different type is refused, so each subclass always works with its own
            // type.
            if (command.Type != requiredType)
            {
                throw new ArgumentException(string.Format("Тип команды '{0}' не является типом '{1}'", command.Type, requiredType), "command");
            }

            Guard = new object();
            Command = command;
            Channel = channel;

            // The executor's Completed event is raised from the command's own completion, whatever
            // path completed it.
            Command.Completed += Command_Completed;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Команда
        /// </summary>
        public IObjectCommand Command { get; private set; }

        /// <summary>
        /// Событие об окончании выполнения команды
        /// </summary>
        public event EventHandler<ExecutorCompletedArgs> Completed;

        /// <summary>
        /// Для потокобезопасности
        /// </summary>
        protected object Guard { get; private set; }

        /// <summary>
        /// Канал обмена с сетевым ресурсом
        /// </summary>
        protected IChannel Channel { get; private set; }

        /// <summary>
        /// Текущая операция
        /// </summary>
        protected IOperation Operation { get; set; }

        /// <summary>
        /// Тип горячего резерва
        /// </summary>
        protected KP_HotReserveType HotReserveType { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Запустить выполнение команды
        /// </summary>
        public virtual void Run()
        {
            lock (Guard)
            {
                // Subclasses call this only after checking that Operation is null, so it acts as a
                // guard against starting twice.
                if (Operation != null)
                    throw new InvalidOperationException("Команда уже исполняется");
            }
        }

        /// <summary>
        /// Отменить выполнение команды
        /// </summary>
        public void Cancel()
        {
            lock (Guard)
            {
                // A command not yet started is completed right away as Cancelled. A running one is
                // cancelled through the channel, and its completion arrives through the operation
                // callback.
                if (Operation == null)
                {
                    Command.SetState(CommandResult.Canceled, Resources.CommandIsCanceled);
                    Command.Complete();
                    return;
                }

                Channel?.Cancel(Operation);
            }
        }

        /// <summary>
        /// Преобразовать состояние операции в текст
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected virtual string StateToText(OperationStateChangedArgs args)
        {
            return args.Operation.StateMessage;
        }

        /// <summary>
        /// Реакция на завершение выполнения команды
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Command_Completed(object sender, ObjectCommandCompleteEventArgs e)
        {
            // The sender passed on is the command, not the executor. The executor itself is in the
            // event arguments.
            Completed.Raise(new ExecutorCompletedArgs(this), sender);
        }


        /// <summary>
        /// This must be called before Run, because Run passes HotReserveType to the channel.
        /// </summary>
        public void SetHotReserveType(KP_HotReserveType hotReserveType)
        {
            HotReserveType = hotReserveType;
        }
        #endregion
    }
}
