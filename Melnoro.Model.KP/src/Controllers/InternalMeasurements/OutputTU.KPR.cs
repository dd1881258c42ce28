namespace Melnoro.Model.KP.Controllers.InternalMeasurements
{
    using Grid;
    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Внутренний выход ТУ КПР
    /// </summary>
    public class OutputTU_KPR : InputOutputPU8<IO_CenterBase>
    {
        public OutputTU_KPR(Device device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            // The KPR output is on the KPR module (its own IOAs as pins) with a zero second argument.
            this.Toi.Set(EModule.KPR, (short)0);
        }

        public override int Pinnum
        {
            // A fixed offset of 950 is added to the base pin. A base pin of 3 gives pin 953.
            get { return 950 + base.Pinnum; }
        }

        public override TOI GetToi()
        {
            // The TOI is refreshed with the offset pin number before it is returned.
            this.Toi.SetPinnum(this.Pinnum);
            return this.Toi;
        }
    }
}
