/*
 * Defines a measurement as a kind from MeasureType paired with a double value.
 */
namespace Diagrams
{
	public interface IMeasure
	{
		MeasureType Type { get; }

		double Value { get; }
	}

	public enum MeasureType
	{
		Pa,
		Pb,
		Pc,
		P,
		Qa,
		Qb,
		Qc,
		Q,
		S,
		Ua,
		Ub,
		Uc,
		U,
		Ia,
		Ib,
		Ic,
		I,
		UaUbAngle,
		UbUcAngle,
		UcUaAngle,
		Frequency,
		UL1UL2,
		UL2UL3,
		UL3UL1,
		FL1,
		FL2,
		FL3
		
	}
}
