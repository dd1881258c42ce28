using System.Collections.Generic;
using Melnoro.Model.Services.Commands.Channel;

namespace Melnoro.Model.Services.Commands.Executor
{
    /// <summary>
    /// Очередь исполнителей команд
    /// </summary>
    internal class ExecutorQueue
    {
        /// <summary>
        /// Для потокобезопасности
        /// </summary>
        private readonly object _guard;

        /// <summary>
        /// Очередь команд
        /// </summary>
        private readonly List<IExecutor> _queue;
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="channel">Канал</param>
        public ExecutorQueue(IChannel channel)
        {
            // Executors for one device run strictly one at a time, in push order.
            _guard = new object();
            _queue = new List<IExecutor>();
            Channel = channel;
        }

        /// <summary>
        /// Добавить исполнителя в очередь
        /// </summary>
        /// <param name="executor"></param>
        public void Push(IExecutor executor)
        {
            // The handler is attached before adding, so a completion that happens inside Run still
            // advances the queue.
            executor.Completed += executor_Completed;
            lock (_guard)
            {
                _queue.Add(executor);

                // Only the head of the queue is started. Later executors wait until earlier ones
                // complete.
                if (_queue.Count != 1)
                    return;
            }
            // Run goes outside the lock: a cancel completes its command under the executor's lock and then
            // takes this one, so a Run under it (this lock, then the executor's) deadlocked with the cancel.
            executor.Run();
        }

        /// <summary>
        /// Канал обмена с сетевым ресурсом
        /// </summary>
        public IChannel Channel { get; private set; }

        /// <summary>
        /// Обработчик завершения работы экзекутора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void executor_Completed(object sender, ExecutorCompletedArgs e)
        {
            IExecutor next;
            lock (_guard)
            {
                // A completion that arrives after the queue is empty is ignored.
                if (_queue.Count <= 0) return;
                _queue.Remove(e.Executor);

                if (_queue.Count <= 0) return;
                next = _queue[0];
            }
            // The next head is started (outside the lock, as in Push). Its Run does nothing if its command is
            // no longer Waiting, for example after it was cancelled.
            next.Run();
        }
    }
}
