/*
 * Helpers that read a possibly null measure, treating it as zero or as a chosen default.
 */
namespace Diagrams
{
	public static class MeasureExtensions
	{
		public static bool IsNullOrZero(this IMeasure measure)
		{
			return measure == null || measure.Value == 0;
		}

		public static double ValueOrDefault(this IMeasure measure, double defaulValue = 0)
		{
			if (measure == null)
				return defaulValue;

			return measure.Value;
		}
	}
}
