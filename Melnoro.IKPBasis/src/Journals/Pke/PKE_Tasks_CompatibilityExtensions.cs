/*
 * Gives the Russian display name for each listed PKE_Tasks_Compatibility value and an empty string
 * for any value not listed.
 */
namespace Melnoro.IKPBasis.Journals.Pke
{
	public static class PKE_Tasks_CompatibilityExtensions
	{
		#region Константы
		private const string FrequencyTypeName = "Отклонения частоты";
		private const string DiffVTypeName = "Отклонения напряжения";
		private const string UniSinTypeName = "Несинусоидальность";
		private const string UnSymmetryTypeName = "Симметричные составляющие";
		private const string V_RmsTypeName = "Провалы и перенапряжения";
		#endregion

		public static string TypeName(this PKE_Tasks_Compatibility type)
		{
			switch (type)
			{
				case (PKE_Tasks_Compatibility.Frequency):
					return FrequencyTypeName;

				case (PKE_Tasks_Compatibility.DiffV):
					return DiffVTypeName;

				case (PKE_Tasks_Compatibility.UniSin):
					return UniSinTypeName;

				case (PKE_Tasks_Compatibility.UnSymmetry):
					return UnSymmetryTypeName;

				case (PKE_Tasks_Compatibility.V_Rms):
					return V_RmsTypeName;

				// Unknown values give an empty string instead of an exception, so a blank label
				// means the value has no name here.
				default:
					return string.Empty;
			}
		}
	}
}
