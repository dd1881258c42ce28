/*
 * Contracts for building a calculator from a formula object and evaluating it with an untyped
 * parameter object.
 */
using Grid;

namespace SoldeVex.ASExtention
{
    /// <summary>
    /// интерфейс вычислительного блока
    /// </summary>
    public interface ICalculator
    {
        object Calculate(object parameters);
    }

    public interface ICalculatorsFactory
    {
        ICalculator CreateCalculator(IObjectBase formulaObject);
    }
}
