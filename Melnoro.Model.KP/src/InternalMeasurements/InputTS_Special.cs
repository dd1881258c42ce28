/*
 * Special input bound to the controller module, index 0, whose pin number is the object's
 * PROP_Number value with a default of 139. The TOI is filled once in the constructor, and GetToi
 * returns it unchanged.
 */
using Melnoro.IKPBasis;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.InternalMeasurements
{
	public class InputTS_Special : InputOutputPU8<IO_CenterBase>
	{
	    internal InputTS_Special(Controller device, Grid.IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            Toi.Set(EModule.MODULE_CONTROLLER, (short)0);
            Toi.SetPinnum(DicPinnum);
        }

        private int DicPinnum
        {
            get { return Object.GetPropStatic(PropertyType.PROP_Number, 139); }
        }

        public override int Pinnum
        {
            get { return DicPinnum; }
        }

        public override TOI GetToi()
	    {
            return Toi;
	    }
    }
}
