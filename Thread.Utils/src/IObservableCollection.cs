using System.Collections.Generic;
using System.Collections.Specialized;

namespace Thread.Utils
{
    /// <summary>
    /// Интерфейс для коллекции нотификаций
    /// </summary>
    /// <typeparam name="T">Тип элементов</typeparam>
    public interface IObservableCollection<T> : IList<T>
    {
        /// <summary>Добавить множество элементов</summary>
        void  AddRange(IEnumerable<T> items);
        /// <summary>Приостановить нотификации</summary>
        void  SuspendNotifications();
        /// <summary>Возобновить нотификации</summary>
        void  ResumeNotifications();

        /// <summary>
        /// Declared here so holders of the interface can subscribe; ObservableCollection's public
        /// event satisfies it.
        /// </summary>
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
