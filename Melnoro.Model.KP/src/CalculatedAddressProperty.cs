using System;
using Grid;
using Grid.Logic;
using Thread.Utils;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Параметр типа адрес объекта связи (ЦС), значение которого может быть вычислено
	/// </summary>
	public class CalculatedAddressProperty : MelnoroProperty
	{
		private IPropertyBase _source;
		private Func<int, int> _valueCalculator;
		private Func<int, bool> _allowSetter;

		public CalculatedAddressProperty(ISynchronizable sync, int id, int handle, IPropertyDefinition propertyDefinition, Source source)
			: base(sync, id, handle, propertyDefinition, source)
		{
		}

		public override object Value
		{
			get
			{
				object currentValue = base.Value;
				// A stored value of 0, as int or uint, means "use the calculated value"; any
				// non-zero stored value overrides the calculation.
				if (_valueCalculator != null && IsDefaultValue())
				{
					// AddressObjInf1..AddressObjInf8 map to indices 0..7; any other type passes
					// its own enum value as the index.
					var to = (int)Definition.Type >= (int)PropertyType.AddressObjInf1 && (int)Definition.Type <= (int)PropertyType.AddressObjInf8 ? (int)Definition.Type - (int)PropertyType.AddressObjInf1 : (int)Definition.Type;
					return _valueCalculator(to);
				}
				return currentValue;
			}
			set
			{
				// Zero can always be written, because it returns the property to the calculated
				// value.
				if (_allowSetter == null || (value.Equals(0) || value.Equals((uint)0)))
				{
					base.Value = value;
					return;
				}

				// A non-zero value is stored only for a centre address whose index allowSetter
				// accepts; otherwise the write is silently dropped.
				if (Definition.IsAddressObjInfCenters() && _allowSetter((int)Definition.Type - (int)PropertyType.AddressObjInf1))
				{
					base.Value = value;
				}
			}
		}

		/// <summary>
		/// Задание функции (метода) вычисления значения типа адреса объекта связи (ЦС).
		/// </summary>
		/// <param name="valueCalculator">Функция (метод) вычисления значения типа адреса объекта связи (ЦС) по индексу. Если null, то значение не может быть вычислено.</param>
		/// <param name="sourceCalculated">Источник, на изменения которого подписываемся для оповещения об изменении значения</param>
		/// <param name="allowSetter">Функция (метод) определения возможности изменения значения параметра по индексу. Если null, то значение параметра может быть изменено.</param>
		public void SetValueCalculator(Func<int, int> valueCalculator, IPropertyBase sourceCalculated = null, Func<int, bool> allowSetter = null)
		{
			_allowSetter = allowSetter;
			_valueCalculator = valueCalculator;

			if (sourceCalculated == null)
				return;

			_source = sourceCalculated;
			// Calling this again adds another subscription without removing the earlier one.
			_source.Changed += _source_Changed;
		}

		public void Raise()
		{
			ChangeNotify("Value");
			ChangeNotify("ValueUnit");
			ChangeNotify("ValueDescription");
		}

		/// <summary>
		/// Возвращает признак того, что значение параметра - значение по умолчанию.
		/// </summary>
		/// <returns>Признак того, что значение параметра - значение по умолчанию.</returns>
		public bool IsDefaultValue()
		{
			var currentValue = base.Value;
			return currentValue.Equals(0) || currentValue.Equals((uint)0);
		}

		private void _source_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			Raise();
		}
	}
}
