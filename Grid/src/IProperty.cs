using System;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// An editable property of an IObject.
    /// </summary>
    public interface IProperty
    {
        #region Properties

        /// <summary>
        /// Writable here, unlike the read-only Id on IPropertyBase.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Объект, к которому привязано свойство.
        /// </summary>
        IObject Owner { get; set; }

        /// <summary>
        /// Определение.
        /// </summary>
        IPropertyDefinition Definition { get; }

        /// <summary>
        /// Грязненько установить в true для возможности изменения значения
        /// </summary>
        bool Dirty { get; set; }

        /// <summary>
        /// Скрыто.
        /// </summary>
        bool Hidden { get; set; }

        /// <summary>
        /// Значение свойства. Содержит оригинальное значение, т.е. то, которое было считано из БД.
        /// Может содержать число, строку, байтовый массив, объект, дату и время, перечисление.
        /// </summary>
        object Value { get; set; }
        /// <summary>
        /// True when the property holds no value.
        /// </summary>
        bool IsValueNull { get; }
        /// <summary>
        /// Временная метка обновления свойства в формате времени UTC.
        /// </summary>
        DateTime Timestamp { get; set; }

        /// <summary>
        /// Характеристики качества атрибута.
        /// </summary>
        Quality Quality { get; set; }

        /// <summary>
        /// Defines the Enumerator of the OPC specification value.
        /// </summary>
        IEnumDefinition ValueEnum { get; set; }

        /// <summary>
        /// If the value has the equi-value in the enum its equal to the Value property. 
        /// Otherwise is -1.
        /// </summary>
        int OPCEnumValue { get; set; }

        /// <summary>
        /// Index of the value within the plugin-side value list.
        /// </summary>
        int OPCValueIndex { get; set; }
        /// <summary>
        /// Значение DescriptionValuse
        /// </summary>
        string ValueDescription { get; set; }
        /// <summary>
        /// Для комбинированных свойств которые содержат ед измерения
        /// </summary>
        string ValueUnit { get; }

        #endregion

        #region Methods
        /// <summary>
        /// Сохранение изменений.
        /// </summary>
        void SaveChanges();
        #endregion

        /// <summary>
        /// Separate events for value, timestamp and quality changes; Changed is the general change
        /// event.
        /// </summary>
        event EventHandler<PropertyValueChangedArg> ValueChanged;
        event EventHandler<PropertyValueTimestampChangedArg> TimestampChanged;
        event EventHandler<PropertyQualityChangedArg> QualityChanged;
        event EventHandler<PropertyChangedArg> Changed;
    }
}
