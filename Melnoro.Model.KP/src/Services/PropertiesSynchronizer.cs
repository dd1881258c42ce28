using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace Melnoro.Model.KP.Services
{
    /// <summary>
    /// Статический сервисный класс предназначен для синхронизации значений свойств
    /// </summary>
    static class PropertiesSynchronizer
    {
        /// <summary>
        /// Maps each source property to the properties that receive its value; a source is
        /// subscribed to Changed only while its list is non-empty.
        /// </summary>
        private static readonly Dictionary<IPropertyBase, List<IPropertyBase>> SyncMap;
        private static readonly object Guard;

        /// <summary>
        /// Статический конструктор инициализирует объекты синхронизации исостояние класса
        /// </summary>
        static PropertiesSynchronizer()
        {
            SyncMap = new Dictionary<IPropertyBase, List<IPropertyBase>>();
            Guard = new object();
        }

        /// <summary>
        /// Добавление пары связанных свойств на синхронизацию
        /// </summary>
        /// <param name="left">Свойство слева</param>
        /// <param name="right">Свойство справа</param>
        /// <param name="direction">Направление синхронизации</param>
        /// <exception cref="System.ArgumentNullException">Одно из свойств не задано</exception>
        public static void Add(IPropertyBase left, IPropertyBase right, SynchronizationDirection direction)
        {
            // Linking a property to itself is ignored; this check runs before the null checks, so
            // two nulls return quietly instead of throwing.
            if (left == right)
            {
                return;
            }

            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            lock (Guard)
            {
                // The left-to-right link is added and its value copied first, so with
                // Bidirectional the right value then copied back equals the left one and the left
                // value wins.
                if (direction == SynchronizationDirection.LeftToRight || direction == SynchronizationDirection.Both)
                {
                    Add(left, right);

                    right.Value = left.Value;
                }

                if (direction == SynchronizationDirection.RightToLeft || direction == SynchronizationDirection.Both)
                {
                    Add(right, left);

                    left.Value = right.Value;
                }
            }
        }

        /// <summary>
        /// Удаление пары свойств связанных на синхронизацию
        /// </summary>
        /// <param name="first">Первое свойство</param>
        /// <param name="second">Второе свойство</param>
        public static void Remove(IPropertyBase first, IPropertyBase second)
        {
            lock (Guard)
            {
                // Both directions are removed, whichever direction was added; a pair that was
                // never linked is ignored.
                Remove(SyncMap, first, second);
                Remove(SyncMap, second, first);
            }
        }

        /// <summary>
        /// Добавляет связь между свойствами
        /// </summary>
        /// <param name="source">Источник значения</param>
        /// <param name="destination">Получатель значения</param>
        private static void Add(IPropertyBase source, IPropertyBase destination)
        {
            // This may create an empty list for the source; it is filled by the Add below, so no
            // empty entry stays behind.
            var destinations = GetDestinations(source);

            if (destinations.Contains(destination))
            {
                return;
            }

            // The handler is attached only with the first destination, so a source never gets more
            // than one subscription.
            if (destinations.Count == 0)
            {
                source.Changed += OnSourceChanged;
            }

            destinations.Add(destination);
        }

        /// <summary>
        /// Обработчик изменения свойства
        /// </summary>
        /// <param name="sender">источник изменения</param>
        /// <param name="e">данные события</param>
        private static void OnSourceChanged(object sender, PropertyBaseChangedEventArg e)
        {
            lock (Guard)
            {
                var source = e.Property;

                // A source without an owner is treated as detached: its map entry is dropped and
                // nothing is propagated. The handler itself stays attached to the source.
                if (source.Owner == null)
                {
                    SyncMap.Remove(e.Property);

                    return;
                }

                // Only changes raised by the property itself are forwarded. Values that arrived
                // through Set from another property are not passed on again, which stops
                // Bidirectional pairs from echoing back and forth.
                if (sender != source)
                {
                    return;
                }

                foreach (var destination in GetDestinations(source))
                {
                    // Value, timestamp and quality are copied together, with the source passed as
                    // the origin of the change.
                    destination.Set(source, source.Value, source.Timestamp, source.Quality);
                }
            }
        }

        /// <summary>
        /// Возвращает список синхронизации
        /// </summary>
        /// <param name="source">Источник изменений</param>
        /// <returns>Список связанных с источником получателей</returns>
        private static List<IPropertyBase> GetDestinations(IPropertyBase source)
        {
            List<IPropertyBase> destinations;

            if(!SyncMap.TryGetValue(source, out destinations))
            {
                destinations = new List<IPropertyBase>();

                // Lookups always create an entry. Callers that only read the map still leave an
                // empty list behind for the source.
                SyncMap[source] = destinations;
            }

            return destinations;
        }

        /// <summary>
        /// Удаление связи из карты
        /// </summary>
        /// <param name="syncMap">Карта слежения и связи свойств</param>
        /// <param name="source">Источник данных</param>
        /// <param name="destination">Получатель</param>
        private static void Remove(Dictionary<IPropertyBase, List<IPropertyBase>> syncMap, IPropertyBase source, IPropertyBase destination)
        {
            List<IPropertyBase> propertyBases;
            
            if (syncMap.TryGetValue(source, out propertyBases))
            {
                propertyBases.Remove(destination);

                if (propertyBases.Count == 0)
                {
                    // The handler is removed only when the last destination goes, matching the
                    // subscription made in Add.
                    source.Changed -= OnSourceChanged;

                    syncMap.Remove(source);
                }
            }
        }
    }
}
