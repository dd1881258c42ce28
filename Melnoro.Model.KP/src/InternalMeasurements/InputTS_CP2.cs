/*
 * Digital input on the MD_SUD module. The constructor fixes the module and pin type, and GetToi
 * copies the current Pinnum into the TOI on each call. The state texts are stored on the object
 * and announced when set.
 */
using Grid.Logic;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.InternalMeasurements
{
	public class InputTS_CP2 : InputOutputPU8<IO_CenterBase>
	{
        internal InputTS_CP2(Controller device, Grid.IObjectBase inputOutput)
			: base(device, inputOutput)
		{
            Toi.Set(EModule.MD_SUD, ETypePin.DIGIT);
		}

		public string TextTrue
		{
		    get { return Object.GetTextTrue(); }
		    set { Object.SetTextTrue(value); RaisePropertyChanged("TextTrue");}
		}

		public string TextFalse
		{
		    get { return Object.GetTextFalse(); }
		    set { Object.SetTextFalse(value); RaisePropertyChanged("TextFalse"); }
		}

        public override TOI GetToi()
        {
            Toi.SetPinnum(Pinnum);
            return Toi;
        }
    }
}
