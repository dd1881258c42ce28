/*
 * Controller input/output offered only to Cees centers. The constructor fixes Toi to the
 * OUTMSTREE1 module and pin number 1. Pinnum reads back from Toi, and AddressObjectInfo returns
 * the IOA_Object_Info property.
 */
using System.Collections.Generic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// ИВКЭ
	/// </summary>
	public class Input_MeterTI: InputOutputPU8<IO_CenterBase>
	{
		internal Input_MeterTI(Controller device, Grid.IObjectBase inputOutput): base(device, inputOutput)
		{
			Toi.Set(EModule.OUTMSTREE1);
			Toi.SetPinnum(1);
		}

		public override int Pinnum => Toi.Pinnum;

		public Grid.IPropertyBase AddressObjectInfo()
		{
			return Object[Grid.PropertyType.IOA_Object_Info];
		}

		public override IEnumerable<TypeServer> SupportedCenterTypes()
		{
			return new List<TypeServer>(new[] { TypeServer.Cees });
		}

		public override TOI GetToi() => Toi;
	}
}
