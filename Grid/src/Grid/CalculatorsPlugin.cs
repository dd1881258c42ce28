/*
 * Contracts for plugging calculators in: a plugin hands the factory a creator paired with a
 * support test, and CreateFor yields calculations for a request; each calculator states the raw
 * data it needs, turns those meterings into current values, and can be cancelled.
 */
using System.Collections;
using System.Collections.Generic;

namespace Grid
{
    public delegate IMeteringCalculator CalculatorCreator(MeteringsRequest3 request);

    /// <summary>
    /// Decides whether the creator registered with it applies to one object's channel under the
    /// given request.
    /// </summary>
    public delegate bool CalculatorSupportFunc(int objectId, ChannelDescription channel, MeteringsRequest3 request);

    /// <summary>
    /// Плагин, регистрирующий калькуляторы.
    /// </summary>
    public interface ICalculatorsPlugin
    {
        void RegisterCalculators(IMeteringCalculatorFactory factory);
    }

    /// <summary>
    /// Калькулятор, высчитывающий текущие значения измерений на основе сырых значений.
    /// </summary>
    public interface IMeteringCalculator
    {
        MeteringsRequest3 RequiredData();

        IEnumerable<Metering2> Calculate(MeteringsRequest3 request, IEnumerable<Metering2> metering);

        void Cancel();
    }

    public interface IMeteringCalculatorFactory
    {
        void Register(CalculatorCreator createFunc, CalculatorSupportFunc supportFunc);

        IEnumerable<Calculation> CreateFor(MeteringsRequest3 requestParams);
    }
}
