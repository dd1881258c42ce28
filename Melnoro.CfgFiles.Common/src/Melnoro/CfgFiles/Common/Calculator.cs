/*
 * Evaluates coefficient formulas as NCalc expressions against a shared parameter dictionary and
 * turns the result into a nullable double or CSV text. CalcCoefficient cleans up the formula text
 * and passes it to Evaluate. CalcCoefficientString formats that result.
 */
using System;
using System.Collections.Generic;
using NLog;
using NCalc;
using Melnoro.Model.KP.Task.IU;

namespace Melnoro.CfgFiles.Common
{
    public class Calculator
    {
        /// <summary>
        /// SetMeterParameters replaces this by reference, so later edits the caller makes to that
        /// dictionary are seen by every following Evaluate call.
        /// </summary>
        Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void SetMeterParameters(Dictionary<string, object> parameters)
        {
            _parameters = parameters;
        }

        public object Evaluate(string formula)
        {
            Expression e = new Expression(formula, EvaluateOptions.None);
            e.Parameters = _parameters;
            // NCalc calls this handler for names it needs resolved, and each such name is answered
            // with 1.0. Names that fail KnownNameKoefficients are also logged as errors.
            e.EvaluateParameter += delegate (string name, ParameterArgs args)
            {
                if (!name.KnownNameKoefficients())
                    LogManager.GetCurrentClassLogger().Error("Неизвестное выражение: " + name);
                args.Result = 1.0;
                return;
            };
            return e.Evaluate();
        }

        public string CalcCoefficientString(IuAnalogInput input)
        {
            double? result = CalcCoefficient(input);
            // A null coefficient, whether from a blank formula or a failure, becomes an empty
            // string rather than null.
            return result?.ToStringCsv() ?? string.Empty;
        }

        public double? CalcCoefficient(IuAnalogInput input)
        {
            try
            {
                // A blank formula, and any exception thrown while evaluating or converting, gives
                // null instead of a value.
                var formula = input.Coefficient;
                if (string.IsNullOrWhiteSpace(formula))
                    return null;

                // Decimal commas become dots, so "0,5" is evaluated as 0.5. The literal "1" or
                // "1.0" then skips NCalc entirely.
                formula = formula.Replace(',', '.');
                if (formula == "1" || formula == "1.0")
                    return 1.0d;

                var val = Evaluate(formula);
                // A result that is not a double, such as an integer, is converted through
                // Convert.ChangeType.
                return val is double ? (double)val : (double)Convert.ChangeType(val, TypeCode.Double);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
