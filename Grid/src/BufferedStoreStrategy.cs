/*
 * Stores property changes in the background rather than on each change. A change call queues the
 * changed property at most once while it waits. A single long-running task then writes the queue
 * in batches of up to 1000 through UpdateProperties. All queue state is guarded by one lock, and
 * the task stops itself when it finds the queue empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Grid
{
    public class BufferedStoreStrategy : InstantStoreStrategy
    {
        /// <summary>
        /// Holds the property objects, not their values. A batch writes whatever Value, Quality and
        /// Timestamp each property has when it is taken off the queue.
        /// </summary>
        private readonly Queue<IPropertyBase> _writeQueue;
        /// <summary>
        /// Ids now in _writeQueue, used to drop repeat pushes for a property that is already
        /// waiting.
        /// </summary>
        private readonly HashSet<int> _propsInQueue;
        private readonly object _guard;
        
        /// <summary>
        /// True while a writer task is running or about to start; it is read and written only under
        /// _guard.
        /// </summary>
        private bool _writeThreadStarted;

        public BufferedStoreStrategy(IAddressSpaceStorage storage)
            : base(storage)
        {
            _writeQueue = new Queue<IPropertyBase>();
            _propsInQueue = new HashSet<int>();
            _guard = new object();
        }

        /// <summary>
        /// Отправляет новые значения свойства в хранилище
        /// </summary>
        /// <param name="property">Изменившееся свойство</param>
        /// <param name="newValue">Значение свойства</param>
        /// <param name="newTimestamp">Время значения свойства</param>
        /// <param name="newQuality">Качество свойства</param>
        public override void PushPropertyChanges(IPropertyBase property, object newValue, DateTime newTimestamp, Quality newQuality)
        {
            //Свойства с id < 0 - виртуальные, в базу их не сохраняем
            if (property.Id < 0)
                return;
            // Queuing and the started check share the lock with the writer's exit check. So a push
            // that arrives as the writer exits sees the flag false and starts a new task.
            lock(_guard)
            {
                // The newValue, newTimestamp and newQuality arguments are not used; the queued
                // property itself is read later.
                if (_propsInQueue.Contains(property.Id))
                    return;
                _propsInQueue.Add(property.Id);
                _writeQueue.Enqueue(property);
                if (!_writeThreadStarted)
                {
                    _writeThreadStarted = true;
                    Task.Factory.StartNew(WriteProperies, TaskCreationOptions.LongRunning);
                }
            }
        }

        /// <summary>
        /// Loops until it finds the queue empty under the lock. Example: 2500 queued properties are
        /// written as 1000, 1000 and 500, and the next pass clears the flag and exits.
        /// </summary>
        private void WriteProperies()
        {
            while(true)
            {
                var props = new List<IPropertyBase>(1000);
                // сбрасываем флаг и выходим, если изменений больше нет
                lock(_guard)
                {
                    // The flag is cleared in the same locked step that finds the queue empty, so
                    // no push can slip in between.
                    if (_writeQueue.Count == 0)
                    {
                        _writeThreadStarted = false;
                        break;
                    }
                    for (int i = 0; i < 1000; i++)
                    {
                        if (_writeQueue.Count == 0)
                            break;
                        var prop = _writeQueue.Dequeue();
                        props.Add(prop);
                        // The id leaves the dedup set when it is dequeued. A change made while
                        // this batch is being written queues the property again.
                        _propsInQueue.Remove(prop.Id);
                    }
                }

                try
                {
                    // Each row is keyed by the owner's id and the definition's Type cast to int.
                    var args = props.Select(p => 
                            new AddressSpaceStorage.UpdatePropertyArgs
                            {
                                ObjectId = p.Owner.Id,
                                PropertyTypeId = (int)p.Definition.Type,
                                Quality = p.Quality,
                                Timestamp = p.Timestamp,
                                Value = p.Value,
                            }).ToArray();
                    // This runs outside the lock, so pushes can continue while storage is written.
                    _storage.UpdateProperties(args);
                }
                catch (Exception ex)
                {
                    // On failure, each property in the batch gets a journal entry and one error is
                    // logged. The batch is not put back on the queue.
                    foreach (IPropertyBase prop in props)
                    {
                        Valnevia.Journal.JournalWriter.Put(
                            Common.Strings.Properties.Resources.AddressSpace,
                            Valnevia.Journal.Code.ChangePropertyFail,
                            prop.Owner.FullName() + "." + prop.Definition.Name,
                            ex.Message);
                    }
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при записи свойств в базу");
                }
            }
        }
    }
}
