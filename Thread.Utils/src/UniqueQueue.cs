/*
 * A FIFO queue that rejects an item when the supplied key function yields a key that is already
 * waiting. A key becomes accepted again once Get dequeues its item. The queue and the key set are
 * updated together, so each key in the set belongs to exactly one queued item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thread.Utils
{
    public class UniqueQueue<Data, Id>
    {
        private readonly Func<Data, Id> GetId;
        private readonly Queue<Data> _queue;
        private readonly HashSet<Id> _set;

        public UniqueQueue(Func<Data, Id> getId)
        {
            _queue = new Queue<Data>();
            _set = new HashSet<Id>();

            GetId = getId;
        }

        public bool Add(Data item)
        {
            var id = GetId(item);
            if (_set.Contains(id))
                return false;

            _set.Add(id);
            _queue.Enqueue(item);
            return true;
        }

        public bool Add(IEnumerable<Data> items)
        {
            bool added = false;
            // Null items are skipped. The result is true if at least one item was new.
            foreach (var item in items.Where(item => item != null))
            {
                added |= Add(item);
            }

            return added;
        }

        /// <summary>
        /// Dequeues up to maxCount items in order and releases their keys. An empty queue, or a
        /// maxCount of 0, returns an empty array.
        /// </summary>
        public Data[] Get(int maxCount = 60000)
        {
            var size = Math.Min(_queue.Count, maxCount);
            Data[] events = new Data[size];
            
            for (int index = 0; index < size; index++)
            {
                var aeData = _queue.Dequeue();
                events[index] = aeData;
                _set.Remove(GetId(aeData));
            }

            return events;
        }

        public bool IsEmpty { get { return _queue.Count == 0; } }
    }
}
