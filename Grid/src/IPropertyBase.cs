using System;
using System.Collections.Generic;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// Базовая реализация свойства - хранит только атомарные значения
    /// (т.е. строка, число и т.п.)
    /// </summary>
    public interface IPropertyBase : IPropertyBaseEvents
    {
        /// <summary>
        /// Handle is a runtime handle, separate from the stored Id.
        /// </summary>
        int Id { get; }
        OPCBase.IProperty OpcProperty { get; set; }
        int Handle { get; }
        IObjectBase Owner { get; }
        /// <summary>
        /// Определение свойства его возможные
        /// валидные значения, типы разрешенного доступа. Содержит
        /// ссылку на определение объекта.
        /// </summary>
        ///        
        IPropertyDefinition Definition { get; }
        /// <summary>
        /// Dirty marks an unsaved change; Assigned tells whether a value has been set.
        /// </summary>
        bool Dirty { get; set; }
        object Value { get; set; }
        string ValueDescription { get; set; }
        string ValueUnit { get; set; }
        /// <summary>
        /// Ranges can be replaced and raise RangesChanged.
        /// </summary>
        IEnumerable<IValueRange> Ranges { get; set; }
        bool Assigned { get; }

        /// <summary>
        /// Временная метка изменения значения свойства, выраженная во времени UTC.
        /// </summary>
        DateTime Timestamp { get; set; }

        /// <summary>
        /// Характеристика качества атрибута.
        /// </summary>
        Quality Quality { get; set; }

        /// <summary>
        /// Sets value, timestamp and quality together; quality defaults to LocalOverride.
        /// </summary>
        void Set(object value, DateTime? timestamp, Quality quality = Quality.LocalOverride);

        /// <summary>
        /// The extra source argument identifies who made the change.
        /// </summary>
        void Set(object source, object value, DateTime? timestamp = null, Quality quality = Quality.LocalOverride);
    }
}
