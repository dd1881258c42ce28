using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Thread.Utils
{
    /// <summary>
    /// One run of adjacent Add or Remove changes merged into a single event. OldStartingIndex stays
    /// writable because a removal just in front of the run moves the run's start.
    /// </summary>
    class CollectionChangeInfo<T>
    {
        /// <summary>
        /// Тип операции
        /// </summary>
        public readonly NotifyCollectionChangedAction Action;
        /// <summary>
        /// Добавленные элементы
        /// </summary>
        public readonly List<T> NewItems;
        /// <summary>
        /// Индекс первого добавленного элемента (любое число, если NewItems == null)
        /// </summary>
        public readonly int NewStartingIndex;
        /// <summary>
        /// Удалённые элементы
        /// </summary>
        public readonly List<T> OldItems;
        /// <summary>
        /// Индекс первого удаленного элемента (любое число, если OldItems == null)
        /// </summary>
        public int OldStartingIndex;
        private CollectionChangeInfo(NotifyCollectionChangedAction action, List<T> newItems, int newStartingIndex, List<T> oldItems, int oldStartingIndex)
        {
            Action = action;
            NewItems = newItems;
            NewStartingIndex = newStartingIndex;
            OldItems = oldItems;
            OldStartingIndex = oldStartingIndex;
        }

        /// <summary>
        /// The item list starts empty for the caller to fill; the unused side is null with index
        /// -1.
        /// </summary>
        public static CollectionChangeInfo<T> CreateAdd(int index)
        {
            return new CollectionChangeInfo<T>(NotifyCollectionChangedAction.Add, new List<T>(), index, null, -1);
        }
        /// <summary>
        /// Mirror of CreateAdd: OldItems starts empty, NewItems is null and the new index is -1.
        /// </summary>
        public static CollectionChangeInfo<T> CreateRemove(int index)
        {
            return new CollectionChangeInfo<T>(NotifyCollectionChangedAction.Remove, null, -1, new List<T>(), index);
        }
    }
}
