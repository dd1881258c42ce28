/*
 * Special input whose TOI is bound to the controller module with index 0 and whose pin number is
 * the object's PROP_Number value, defaulting to 1. The TOI is filled once in the constructor;
 * GetToi returns it unchanged, and only KAP and KTS centers are listed as supported.
 */
using System.Collections.Generic;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.InternalMeasurements
{
    public class InputTIT_Special : InputOutputPU8<IO_CenterBase>
	{
	    internal InputTIT_Special(Controller device, Grid.IObjectBase inputOutput) : base(device, inputOutput)
        {
            Toi.Set(EModule.MODULE_CONTROLLER, (short)0);
            Toi.SetPinnum(DicPinnum);
        }

        private int DicPinnum
        {
            get { return Object.GetPropStatic(PropertyType.PROP_Number, 1); }
        }

        public override int Pinnum
        {
            get { return DicPinnum; }
        }

        public override IEnumerable<TypeServer> SupportedCenterTypes()
        {
            return new List<TypeServer>() { TypeServer.KAP, TypeServer.KTS };
        }

        public override TOI GetToi()
	    {
            return Toi;
	    }
    }
}
