/*
 * Tests and sets bits of a PossibilityInterfaceInOscillographyTask flag value.
 */
namespace Melnoro.IKPBasis.Interfaces
{
	public static class PossibilityInterfaceInOscillographyTaskExtensions
	{
		public static bool IsEnabled(this PossibilityInterfaceInOscillographyTask srcData, PossibilityInterfaceInOscillographyTask mask)
		{
			return srcData.HasFlag(mask);
		}

		public static PossibilityInterfaceInOscillographyTask GetUpdateValue(this PossibilityInterfaceInOscillographyTask srcData, bool offOn, PossibilityInterfaceInOscillographyTask mask)
		{
			// Subtraction clears the mask only after HasFlag confirms all of its bits are set; a
			// partly set mask is left unchanged.
			if (offOn)
				srcData |= mask;
			else if (srcData.HasFlag(mask))
				srcData -= mask;

			return srcData;
		}
	}
}
