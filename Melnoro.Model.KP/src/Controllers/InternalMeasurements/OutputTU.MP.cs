/*
 * Presents an internal MP control output as a discrete-signal output pin; unlike the KPR output,
 * it keeps the inherited pin number, written into Toi on each GetToi call.
 */
namespace Melnoro.Model.KP.Controllers.InternalMeasurements
{
    using Grid;
    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Внутренний выход ТУ МП
    /// </summary>
    public class OutputTU_MP : InputOutputPU8<IO_CenterBase>
    {
        public OutputTU_MP(Device device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            this.Toi.Set(EModule.DiscreteSignal, ETypePin.Out);
        }

        public override TOI GetToi()
        {
            this.Toi.SetPinnum(this.Pinnum);
            return this.Toi;
        }
    }
}
