using System;
using System.ComponentModel;
using Grid;
using Thread.Utils;

namespace Melnoro.Model.KP.Objects.Properties
{
    /// <summary>
    /// Specify object property to use it then for UI purposes.
    /// Can be useful.
    /// Also if any property is from Grid, use Parameter.SourceProperty to access to Grid-based property info.
    /// </summary>
    public class Parameter
    {
        #region Fields

        /// <summary>
        /// Свойство параметра.
        /// </summary>
        private readonly IPropertyBase _sourceProperty;

        /// <summary>
        /// Требуемое изменение значения свойства (некоторые параметры требуют преобразования значения)
        /// Например для секунд в минуты
        /// </summary>
        private TypeTransformOfValue _typeTransform;

        /// <summary>
        /// Unit shown whenever the seconds-to-minutes transform is set, whatever unit the source
        /// defines.
        /// </summary>
        private const string UnitMin = @"мин";

        #endregion

        /// <summary>
        /// Создать экземпляр класса <see cref="Parameter"/>.
        /// </summary>
        /// <param name="owner">Объект-владелец.</param>
        /// <param name="property">Свойство-источник.</param>
        public Parameter(Base owner, IPropertyBase property)
        {
            // A null property leaves the parameter empty: Name, Value and Definition then return
            // null, while SetValue, GetTypedValue and GetProtocolSpecification dereference the
            // field directly.
            if (property == null)
                return;

            _sourceProperty = property;

            // Only MelnoroProperty exposes a problem count, so other property types never raise
            // ProblemsCountChanged.
            if (_sourceProperty is MelnoroProperty parameterValue)
                parameterValue.ProblemsCountChanged += Property_ProblemsCountChanged;

            // Holds a reference from the source property to this parameter for as long as the
            // property lives; nothing here unsubscribes.
            _sourceProperty.Changed += OnSourcePropertyChanged;

            // Calculated address properties report changes through INotifyPropertyChanged, which
            // is forwarded to the same Changed event.
            if (_sourceProperty is CalculatedAddressProperty numberProperty)
                numberProperty.PropertyChanged += Parameter_PropertyChanged;
        }

        /// <summary>
        /// Задать преобразование значения свойства для параметра
        /// </summary>
        /// <param name="type">Перечисление типов преобразования значений свойств</param>
        public void SetValueTransformType(TypeTransformOfValue type)
        {
            _typeTransform = type;
        }

        /// <summary>
        /// Задать значение свойства.
        /// </summary>
        /// <param name="value">Новое значение свойства.</param>
        /// <returns>
        /// <c>true</c> — ошибка, <c>false</c> — ошибки нет.
        /// </returns>
        public virtual bool SetValue(object value)
        {
            // Returns the problem state after the assignment, so a rejected value still reports
            // true rather than throwing.
            _sourceProperty.Value = value;

            return HaveProblems;
        }

        /// <summary>
        /// Получить значение свойства.
        /// </summary>
        /// <typeparam name="T">Тип приводимого значения свойства.</typeparam>
        /// <param name="defaultValue">Значение по умолчанию.</param>
        /// <returns>Значение свойства.</returns>
        public T GetTypedValue<T>(T defaultValue = default(T))
        {
            return _sourceProperty.Get(defaultValue);
        }

        /// <summary>
        /// Получить спецификацию протокола свойства.
        /// </summary>
        /// <param name="protocolName">Наименование протокола.</param>
        /// <returns>Спецификация протокола(например 945).</returns>
        public string GetProtocolSpecification(string protocolName)
        {
            return _sourceProperty.ProtocolSpecification(protocolName);
        }

        /// <summary>
        /// Свойство-источник.
        /// </summary>
        public IPropertyBase SourceProperty => _sourceProperty;

        /// <summary>
        /// Определение свойства-источника.
        /// </summary>
        public IPropertyDefinition Definition => _sourceProperty?.Definition;

        /// <summary>
        /// Stays at the enum default until SetValueTransformType is called.
        /// </summary>
        public TypeTransformOfValue TypeTransformValue => _typeTransform;

        /// <summary>
        /// Значение свойства-источника.
        /// </summary>
        public object Value => _sourceProperty?.Value;

        /// <summary>
        /// Свойство-источник.
        /// </summary>
        public string Name => _sourceProperty?.Definition.Name;

        /// <summary>
        /// Единица измерения.
        /// </summary>
        public string UnitMeasurement => GetUnitMeasurement();

        /// <summary>
        /// Имеет проблемы(не указан или не прошел валидацию).
        /// </summary>
        public bool HaveProblems
        {
            get
            {
                // Non-Melnoro properties never report problems.
                return _sourceProperty is MelnoroProperty parameter && parameter.HaveProblems;
            }
        }

        /// <summary>
        /// Событие изменения свойства-источника.
        /// </summary>
        public event EventHandler<ParameterChangedEventArgs> Changed;

        /// <summary>
        /// Событие изменения проблемы свойства-источника
        /// </summary>
        public event EventHandler<ParameterChangedEventArgs> ProblemsCountChanged;

        /// <summary>
        /// Обработать изменение свойства-источника.
        /// </summary>
        /// <param name="sender">Свойство-источник.</param>
        /// <param name="e">Аргументы изменения свойства-источника.</param>
        protected virtual void OnSourcePropertyChanged(object sender, PropertyBaseChangedEventArg e)
        {
            Changed.Raise(new ParameterChangedEventArgs(this), this);
        }

        #region Event Handlers

        /// <summary>
        /// Обработать изменение свойства параметра.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Аргументы изменения свойстав параметра.</param>
        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value are forwarded; other property names are ignored.
            if (e.PropertyName == "Value")
                Changed.Raise(new ParameterChangedEventArgs(this), this);
        }

        /// <summary>
        /// Обработать событие изменения проблемы(не указан или не прошел валидацию).
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Аргументы события.</param>
        private void Property_ProblemsCountChanged(object sender, EventArgs e)
        {
            ProblemsCountChanged.Raise(new ParameterChangedEventArgs(this), this);
        }

        #endregion

        /// <summary>
        /// Получить единицу измерения значения свойства.
        /// </summary>
        /// <returns>Единица измерения значения свойства.</returns>
        private string GetUnitMeasurement()
        {
            // The transform takes precedence over the definition's own unit.
            if (_typeTransform == TypeTransformOfValue.SecondsToMin)
            {
                return UnitMin;
            }

            // A missing definition, a missing unit, or an empty unit name all give an empty string
            // rather than null.
            if (SourceProperty?.Definition?.Unit ==
                null || String.IsNullOrEmpty(SourceProperty.Definition.Unit.Name))
                return String.Empty;

            return SourceProperty.Definition.Unit.Name;
        }
    }
}
