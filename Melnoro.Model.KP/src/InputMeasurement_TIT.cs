/*
 * Input measurement whose constructor, after the base setup, marks Toi with the TIT pin type and
 * keeps the pin number already assigned.
 */
using Melnoro.Function.KP;
using Melnoro.IKPBasis.ObjId;
using ExtensionTOI = Melnoro.IKPBasis.ObjId.ExtensionTOI;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Технологическая информация
	/// </summary>
	public class InputMeasurement_TIT: InputMeasurement
	{
		public InputMeasurement_TIT(Device parentDevice, Grid.IObjectBase inputOutput, EModule module) :
			base(parentDevice, inputOutput, module)
		{
			Toi.Set(ETypePin.TIT, Toi.Pinnum);
		}
	}
}
