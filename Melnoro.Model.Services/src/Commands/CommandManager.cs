using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grid;
using Grid.Commands;
using NLog;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands.Channel;
using Melnoro.Model.Services.Commands.Executor;
using Thread.Utils;
using Common.Strings.Properties;

namespace Melnoro.Model.Services.Commands
{
    /// <summary>
    /// Менеджер команд, отвечающий за организацию порядка выполнения команд
    /// </summary>
    public class CommandManager : ICommandManagerTimeout
    {
        /// <summary>
        /// События завершения выполнения команды
        /// </summary>
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        /// <summary>
        /// Пространство адресов
        /// </summary>
        public readonly IAddressSpace AddressSpace;

        /// <summary>
        /// для потокабезопасности
        /// </summary>
        private readonly object _guard;

        /// <summary>
        /// Время ожидания выполнения команд. Ключ: ИД команды, значение: тайм-аут
        /// </summary>
        private readonly Dictionary<int, long> _commandsTimeoutMs;

        /// <summary>
        /// Список заупущенных исполнителей. Ключ: ид команды, значение: исполнитель
        /// </summary>
        private readonly Dictionary<int, IExecutor> _executors;

        /// <summary>
        /// Список очередей исполнителей для каждого ресурса
        /// </summary>
        private readonly Dictionary<IObjectBase, ExecutorQueue> _commandQueues; 

        /// <summary>
        /// Список новых команд
        /// </summary>
        private readonly Queue<IObjectCommand> _newCommands;

        /// <summary>
        /// Событие генерации новой команды
        /// </summary>
        private readonly AutoResetEvent _newCommandEvent;

        /// <summary>
        /// Флаг окончательного отключения диспетчера команд
        /// </summary>
        private bool _shutdown;

        /// <summary>
        /// Признак тихого режима работы (без MessageBox)
        /// </summary>
        private bool _silent;

        /// <summary>
        /// Тип горячего резерва
        /// </summary>
        private KP_HotReserveType _hotReserveType;

        /// <summary>
        /// Рабочая область
        /// </summary>
        private readonly Workspace _workspace;

        /// <summary>
        /// Задача, обрабатывающая события поступления команд
        /// </summary>
        private readonly System.Threading.Tasks.Task _commandProcessorTask;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="addressSpace">Пространство адресов</param>
        public CommandManager(IAddressSpace addressSpace, Workspace workspace)
        {
            // The constructor ends by starting the processor task, so every collection and the
            // workspace must be assigned before that last step.
            AddressSpace = addressSpace;
            
            _guard = new object();
            _executors = new Dictionary<int, IExecutor>();
            _commandsTimeoutMs = new Dictionary<int, long>();
            _commandQueues = new Dictionary<IObjectBase, ExecutorQueue>();
            _newCommandEvent = new AutoResetEvent(false);
            _newCommands = new Queue<IObjectCommand>();

            // The processor task is started last because it may dequeue a command at once and uses
            // all the fields above.
            _workspace = workspace;
            
            // запуск основной задачи
            _commandProcessorTask = System.Threading.Tasks.Task.Factory.StartNew(NewCommandProcessor, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Отменить команду
        /// </summary>
        /// <param name="command">Команда</param>
        public void CancelCommand(IObjectCommand command)
        {
            CancelCommand(command.Id);
        }

        /// <summary>
        /// Отменить команду по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор команды</param>
        public void CancelCommand(int id)
        {
            lock (_guard)
            {
                // An unknown id, or one whose command has already completed and been removed, is
                // ignored.
                if (!_executors.ContainsKey(id)) return;
                _executors[id].Cancel();
            }
        }

        /// <summary>
        /// Установить тип горячего резерва
        /// </summary>
        /// <param name="hotReserveType">Тип горячего резерва g_ServerRole_Aside</param>
        public void SetHotReserveType(KP_HotReserveType hotReserveType)
        {
            // The role is read only when a command is turned into an executor, so executors that
            // already exist keep the role they were given.
            _hotReserveType = hotReserveType;
        }

        /// <summary>
        /// Добавить команду в очередь команд
        /// </summary>
        /// <param name="command">Команда</param>
        public bool PushCommand(IObjectCommand command)
        {
            lock (_guard)
            {
                // Commands are enqueued under the lock, but the event is set outside it. The
                // processor drains the whole queue on each wake, so several signals merging into
                // one AutoResetEvent signal lose no command.
                _newCommands.Enqueue(command);
            }
            _newCommandEvent.Set();
            return true;
        }

        /// <summary>
        /// Добавить команду в очередь с ожиданием
        /// </summary>
        /// <param name="command">Команда</param>
        /// <param name="timeoutMs">Максимальное время выполнения с командой</param>
        /// <returns></returns>
        public bool PushCommandWithTimeout(IObjectCommand command, long timeoutMs)
        {
            lock (_guard)
            {
                // The timeout is read only when the executor is built, and only a CommandLineExecutor
                // uses it. It is stored before the command is queued, so the processor finds it. The
                // entry is removed when the command completes.
                _commandsTimeoutMs[command.Id] = timeoutMs;
                _newCommands.Enqueue(command);
            }
            _newCommandEvent.Set();
            return true;
        }

        /// <summary>
        /// Выполнить диспоузинг
        /// </summary>
        public void Dispose()
        {
            // The shutdown order matters: set the flag, wake the processor, and wait for it to
            // exit. Channels are closed only after that, so no executor is pushed onto a channel
            // that is closing.
            _shutdown = true;
            _newCommandEvent.Set();
            _commandProcessorTask.Wait();

            lock (_guard)
            {
                foreach (var executorQueue in _commandQueues.Values)
                    executorQueue.Channel.Close();
            }
        }

        /// <summary>
        /// Получить список команд доступных для пользователя с идентификатором userId
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="types">Допустимые типы команд</param>
        /// <returns>Список команд для пользователя</returns>
        public IEnumerable<IObjectCommand> GetCommands(string userId, IEnumerable<CommandType> types)
        {
            lock (_guard)
            {
                // The manager knows only the commands it still holds (waiting or running); a
                // command keeps no user id, so the commands of every user are returned.
                return _executors.Values.Select(e => e.Command)
                    .Where(c => types == null || types.Contains(c.Type))
                    .ToList();
            }
        }

        /// <summary>
        /// Получить канал устройства
        /// </summary>
        /// <param name="objectBase">ID устройства</param>
        /// <param name="hotReserveType"></param>
        /// <param name="createIfNotExist">Создавать, если не существует</param>
        /// <returns>Канал обмена с устройством</returns>
        private IChannel GetChannel(IObjectBase objectBase, KP_HotReserveType hotReserveType, bool createIfNotExist = true)
        {
            // A null object has no channel.
            if (objectBase == null) return null;

            lock (_guard)
            {
                // созданный?
                ExecutorQueue q;

                // A channel is reused only after a queue has been registered for this object.
                // Until then, each call builds a new channel through the factory.
                if (_commandQueues.TryGetValue(objectBase, out q))
                    return q.Channel;
            }

            // StopFor passes false here, so stopping never opens a new channel. A new channel is
            // opened in Aside mode only when the role is g_ServerRole_Aside.
            if (!createIfNotExist)
                return null;

            // не создан, создадим канал через фабрику
            return ChannelFactory.Create(objectBase.GetDevice().AgentForDevice(), _workspace, hotReserveType == KP_HotReserveType.Reserve);
        }

        /// <summary>
        /// Получить очередь исполнителей для ресурса
        /// </summary>
        /// <param name="command"></param>
        /// <param name="channel"></param>
        /// <returns>Очередь исполнителей</returns>
        private ExecutorQueue GetQueue(IObjectCommand command, IChannel channel)
        {
            lock (_guard)
            {
                // There is one queue per object. The channel argument is used only when the queue
                // is first created, so the first command's channel stays with that object.
                ExecutorQueue q;

                // если очередь создана 
                if (_commandQueues.ContainsKey(command.Object))
                {
                    q = _commandQueues[command.Object];
                }
                // если нет - создавать и помещать в очередь
                else
                {
                    q = new ExecutorQueue(channel);
                    _commandQueues[command.Object] = q;
                }

                return q;
            }
        }

        /// <summary>
        /// Обработчик окончания выполнения команды
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCommandComplete(object sender, ExecutorCompletedArgs e)
        {
            lock (_guard)
            {
                // Both maps drop the id. The event is raised outside the lock, so handlers can
                // call back into the manager.
                _executors.Remove(e.Executor.Command.Id);
                _commandsTimeoutMs.Remove(e.Executor.Command.Id);
            }

            CommandCompleted.Raise(new CommandCompletedEventArgs(e.Executor.Command), this); 
        }

        /// <summary>
        /// Обработчик поступления новых команд
        /// </summary>
        private void NewCommandProcessor()
        {
            System.Threading.Thread.CurrentThread.Name = "CommandManager";

            while (!_shutdown)
            {
                // Dispose sets the flag and then the event. This wakes the loop, and it exits
                // after the current drain.
                _newCommandEvent.WaitOne();
                IObjectCommand command = null;
                try
                {
                    // Commands are drained until the queue is empty, one per iteration, because
                    // one signal may stand for several pushes.
                    do
                    {
                        lock (_guard)
                        {
                            command = _newCommands.Count > 0 ? _newCommands.Dequeue() : null;
                        }
                        if (command != null)
                        {
                            PushCommandInternal(command);
                        }
                    } while (command != null);
                }
                catch (Exception ex)
                {
                    // An exception for one command is logged and shown unless in silent mode. That
                    // command is marked Error with progress 0 and completed, so its owner and the
                    // object's executor queue go on, and the loop keeps running: it wakes itself
                    // again, so the commands queued behind that one are drained too.
                    LogManager.GetCurrentClassLogger().Error(ex);
                    if (!_silent)
                    {
                        System.Windows.MessageBox.Show(ex.Message, Resources.Error,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                    if (command != null)
                    {
                        command.SetState(CommandResult.Failed, string.Empty, 0);
                        command.Complete();
                    }
                    _newCommandEvent.Set();
                }
            }
        }

        /// <summary>
        /// Отправить команду
        /// </summary>
        /// <param name="command">Команда</param>
        private void PushCommandInternal(IObjectCommand command)
        {
            ExecutorQueue queue;
            IExecutor executor;
            // Channel lookup, executor creation, registration and the Waiting state all happen
            // under one lock, so CancelCommand finds the executor as soon as the command is
            // Waiting.
            lock (_guard)
            { 
                // получаем канал в котором будем работать
                IChannel channel = GetChannel(command.Object, _hotReserveType);
                
                // читаем команду и создаем исполнитель
                executor = ExecutorFactory.Create(command, channel);

                // The manager subscribes before queueing, so its bookkeeping is cleared even if
                // the executor completes during Push.
                executor.Completed += OnCommandComplete;

                // если executor это CommandLineExecutor -> устанавливаем таймаут из очереди в executor
                if (executor is CommandLineExecutor)
                {
                    long timeout;

                    if (_commandsTimeoutMs.TryGetValue(command.Id, out timeout))
                    {
                        ((CommandLineExecutor)executor).SetTimeoutWaitCmd(timeout);
                    }
                }

                executor.SetHotReserveType(_hotReserveType);
                _executors[command.Id] = executor;

                // Waiting must be set before Push, because every executor's Run returns early
                // unless Result is Waiting.
                command.SetState(CommandResult.Queued, string.Empty, 0);
                queue = GetQueue(command, channel);
            }

            // поставить в очередь
            queue.Push(executor);
        }

        /// <summary>
        /// Остановить исполнение команд для указанного устройства
        /// </summary>
        /// <param name="object"></param>
        public void StopFor(IObjectBase @object)
        {
            // Only an already existing channel is closed. No queue or channel is created here.
            if (@object == null) return;

            lock (_guard)
            {
                var channel = GetChannel(@object, _hotReserveType, false);

                if(channel == null) return;

                channel.Close();
            }

        }
    }
}
