/*
 * Input measurement whose constructor, after the base constructor has set up Toi, marks Toi with
 * the TS pin type and keeps the existing pin number.
 */
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.ObjId;
using ExtensionTOI = Melnoro.IKPBasis.ObjId.ExtensionTOI;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Телесигнализация
	/// </summary>
	public class InputMeasurement_TS: InputMeasurement
	{
		public InputMeasurement_TS(Device parentDevice, Grid.IObjectBase inputOutput, EModule module) :
			base(parentDevice, inputOutput, module)
		{
			Toi.Set(ETypePin.TS, Toi.Pinnum);
		}
	}
}
