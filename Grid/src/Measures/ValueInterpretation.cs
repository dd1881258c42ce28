using System;
using System.ComponentModel;

namespace Grid.Measures
{
	[Serializable]
	public enum ValueInterpretation
	{
		// Не редактировать нумерацию!
		[Description("Расход")]
		ConsumptionWithK = 0,

		[Description("Показание")]
		Indication = 1,
		/// <summary>
		/// Interpretations the reports use that the list lacked, from 2 on.
		/// </summary>
		Absolute = 2,
		Relative = 3,
		CurrentValue = 4,
		Equal = 5
	}
}
