/*
 * Digital input on the MD_CTS module. Its polling period is the controller-wide CTS setting,
 * shared by all such inputs, and the serial port comes from PROP_CON_BUS_NUM with a default of 0.
 * GetToi refreshes the pin number on each call.
 */
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.InternalMeasurements
{
    public class InputTS_CTS : InputOutputPU8<IO_CenterBase>
    {
        internal InputTS_CTS(Controller device, Grid.IObjectBase inputOutput) : base(device, inputOutput)
        {
            Toi.Set(EModule.MD_CTS, ETypePin.DIGIT);
        }

        public Grid.IPropertyBase PeriodPolling
        {
            get { return Controller.Config.Properties.CTSTSPeriod; }
        }

        public int SerialPort
        {
            get { return Object.GetPropStatic(PropertyType.PROP_CON_BUS_NUM, 0);}
        }

        public override TOI GetToi()
        {
            Toi.SetPinnum(Pinnum);
            return Toi;
        }
    }
}
