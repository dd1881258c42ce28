/*
 * State inputs of a device, whose object identifier carries the owning device's number, set each
 * time GetToi is called. DevState additionally sets the pin type and pin number from the object's
 * properties when constructed.
 */
using System;
using Grid;
using Grid.Logic;
using PropId = Melnoro.IKPBasis.ObjId.PropId;

namespace Melnoro.Model.KP.Task.TM
{
	public class IOState : InputOutputPU8<IO_CenterIED>
	{
		internal IOState(Device module, IObjectBase inputOutput)
			: base(module, inputOutput) { }

		public override Melnoro.IKPBasis.ObjId.TOI GetToi()
		{
		    // The device number is written on every call, so the returned identifier tracks the
		    // device's current number.
		    Toi.SetDevnum(Device.Devnum);
		    return Toi;
		}
	}

    public class DevState : IOState
    {
        internal DevState(Device module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // Virtual inputs get the virtual state-meter pin type, others the plain state pin.
            // Both use the pin number from the NUMIO property.
            Toi.Set(
                NumType == Melnoro.IKPBasis.ObjId.EOType.EO_VIRTUAL ? Melnoro.IKPBasis.ObjId.ETypePin.VirtualStateMeter : Melnoro.IKPBasis.ObjId.ETypePin.PinState,
                GetPinnum());
        }

        /// <summary>
        /// Reads ENUMIO on each access and treats a missing property as virtual.
        /// </summary>
        public Melnoro.IKPBasis.ObjId.EOType NumType { get { return FnProperty.GetPropStatic(Object, PropId.ENUMIO, Melnoro.IKPBasis.ObjId.EOType.EO_VIRTUAL); } }
        public override int Pinnum { get { return GetPinnum(); } }

        private int GetPinnum()
        {
            // A missing NUMIO property gives pin 0.
            return FnProperty.GetPropStatic(Object, PropId.NUMIO, 0);
        }
    }
}
