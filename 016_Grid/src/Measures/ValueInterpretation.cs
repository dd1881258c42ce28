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
		Indication = 1
	}
}
