using System;
using System.Collections.Generic;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// Объект, представляющий определение свойства.
    /// </summary>
    public interface IPropertyDefinition
    {
        #region Properties
        /// <summary>
        /// Идентификатор.
        /// </summary>
        int ID { get; }
        /// <summary>
        /// Идентификатор базового свойства
        /// </summary>
        int BaseID { get; }

        /// <summary>
        /// Название.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Тип свойства.
        /// </summary>
        PropertyType Type { get; }

        /// <summary>
        /// Тип для хранения значения свойства.
        /// </summary>
        Type TypeOfValue { get; }

        /// <summary>
        /// Тип значения.
        /// </summary>
        PropertyValueType ValueType { get; }

        /// <summary>
        /// Категория свойства.
        /// </summary>
        PropertyValueCategory ValueCategory { get; }

        /// <summary>
        /// Единица измерения.
        /// </summary>
        IMeasureUnit Unit { get; }
        /// <summary>
        /// Defines the Enumerator of the OPC specification value, in case the property is an OPCProperty.
        /// </summary>
        IEnumDefinition ValueEnum { get; }

        /// <summary>
        /// Значение по умолчанию.
        /// </summary>
        object DefaultValue { get; }

        /// <summary>
        /// Минимальная возможное значение.
        /// </summary>
        Double MinValue { get; }

        /// <summary>
        /// Максимально возможное значение.
        /// </summary>
        Double MaxValue { get; }

        /// <summary>
        /// Список границ для числовых значений.
        /// </summary>
        string ConstraintSet { get; }

        /// <summary>
        /// Тип доступа.
        /// </summary>
        AccessRight AccessRight { get; }

        /// <summary>
        /// Свойство опк.
        /// </summary>
        int OPCPropertyID { get; }

        /// <summary>
        /// Список меток.
        /// </summary>
        IEnumerable<ITag> Tags { get; }

        /// <summary>
        /// Список границ для диапазонных значений.
        /// </summary>
        IEnumerable<IValueRange> Ranges { get; }

        /// <summary>
        /// Спецификации протоколов.
        /// </summary>
        IEnumerable<IProtocolSpecification> ProtocolSpecifications { get; }

        /// <summary>
        /// Размер группы сортировки.
        /// </summary>
        int SortGroup { get; }
        #endregion
    }
}
