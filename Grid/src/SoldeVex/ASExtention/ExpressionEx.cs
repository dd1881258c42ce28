/*
 * Wraps one NCalc expression for a formula, adds a custom last function and evaluates the formula
 * against named parameters. Each call writes the supplied parameters into the same expression
 * instance before evaluating it.
 */
using System.Collections.Generic;
using NCalc;

namespace SoldeVex.ASExtention
{
	public class ExpressionEx : ICalculator
	{
		private readonly Expression _expression;
		private readonly ExpressionExFunctions _expressionFunctions;

		public ExpressionEx(string formula, Grid.IMeteringsStorage meteringsStorage, string timeZoneId)
		{
			if (string.IsNullOrWhiteSpace(formula))
			{
				throw new CalculatorException("Формула не задана");
			}
			_expressionFunctions = new ExpressionExFunctions(meteringsStorage, timeZoneId);
			_expression = new Expression(formula, EvaluateOptions.None);
			InitAdditionalFunctions();
		}

		private void InitAdditionalFunctions()
		{
			// NCalc raises EvaluateFunction for calls it does not know; the handler acts only on
			// the name last.
			_expression.EvaluateFunction += _expressionFunctions.Last;
		}

		public object Calculate(Dictionary<string, object> parameters)
		{
			if (parameters == null)
			{
				throw new CalculatorException("Неверные параметры калькулятора");
			}
			// Parameters stay on the expression between calls, so keys from an earlier call remain
			// unless they are overwritten.
			foreach (var parameter in parameters)
			{
				_expression.Parameters[parameter.Key] = parameter.Value;
			}
			object result = _expression.Evaluate();
			// Turns NCalc's error text into a CalculatorException instead of returning a result.
			if (_expression.Error != null)
			{
				throw new CalculatorException(_expression.Error);
			}
			return result;
		}

		public object Calculate(object parameters)
		{
			// A value that is not a string-to-object dictionary becomes null and is rejected with
			// a CalculatorException.
			return Calculate(parameters as Dictionary<string, object>);
		}
	}
}
