/*
 * Creates formula calculators: it reads the formula text from an object's ConditionFormula
 * property and builds an ExpressionEx bound to the metering storage and time zone given at
 * construction.
 */
using Grid;

namespace SoldeVex.ASExtention
{
	public class CalculatorsFactory : ICalculatorsFactory
	{
		private readonly IAddressSpace _addressSpace;
		private readonly IMeteringsStorage _meteringsStorage;
		private readonly string _timeZoneId;

		public ICalculator CreateCalculator(IObjectBase formulaObject)
		{
			if (formulaObject == null)
			{
				throw new CalculatorException("Не определен объект-формула");
			}
			return new ExpressionEx(GetFormula(formulaObject), _meteringsStorage, _timeZoneId);
		}

		/// <summary>
		/// Returns null when the property is missing or its value is not a string; ExpressionEx
		/// then rejects the null formula with a CalculatorException.
		/// </summary>
		private static string GetFormula(IObjectBase formulaObject)
		{
			IPropertyBase formulaProperty = formulaObject[PropertyType.ConditionFormula];
			if (formulaProperty == null)
			{
				return null;
			}

			return formulaProperty.Value as string;
		}

		public CalculatorsFactory(IAddressSpace addressSpace, IMeteringsStorage meteringsStorage, string timeZoneId)
		{
			_addressSpace = addressSpace;
			_meteringsStorage = meteringsStorage;
			_timeZoneId = timeZoneId;
		}
	}
}
