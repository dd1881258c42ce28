/*
 * An input measurement whose pin number is its default address. That address is offset by Number
 * when the object has a NomerInputIU property. The constructor writes the pin number into Toi, and
 * also the module when the parent is a Controller.
 */
using System;
using Grid;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using ExtensionTOI = Melnoro.IKPBasis.ObjId.ExtensionTOI;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Измерения данных
	/// </summary>
	public class InputMeasurement: InputOutput
	{
		public InputMeasurement(Device parentDevice, IObjectBase inputOutput, EModule module) :
			base(parentDevice, inputOutput)
		{
			if (parentDevice is Controller)
				Toi.Set(module);
			Toi.SetPinnum(Pinnum);
		}

		/// <summary>
		/// Example: base address 100 and Number 3 give 102 when NomerInputIU is present, otherwise
		/// 100.
		/// </summary>
		public override int DefaultAddress => UniqueDefaultAddress ? base.DefaultAddress + Number - 1 : base.DefaultAddress;
		public override IPropertyBase DefaultAddressProperty()
		{
			return Properties.NumberInputOff;
		}

		public override int Pinnum
		{
			get => DefaultAddress;
			// Writes are ignored, so Pinnum always follows DefaultAddress.
			set { }
		}

		public override TOI GetToi() => Toi;

		private bool UniqueDefaultAddress => Object[PropertyType.NomerInputIU] != null;
	}
}
