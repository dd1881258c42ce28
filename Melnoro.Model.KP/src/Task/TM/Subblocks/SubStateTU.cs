namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Разъем, задающий состояние выходной ТУ ДТУ.
    /// </summary>
    public class SubStateTU : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Конструктор разъема, задающего состояние выходной ТУ ДТУ.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем, задающего состояние выходной ТУ ДТУ.</param>
        internal SubStateTU(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // The state input shares the SubblocTU module with SubOutputTU and differs only in its
            // zero-based input type.
            this.Toi.Set(EModule.SubblocTU, (short)0);
            this.SetToiInputZeroNumber(ETypePin.NumberInputZeroStateTU);
        }

        /// <summary>
        /// Получить уставку для данного разъема.
        /// </summary>
        /// <returns>TOI - идентификатор объекта.</returns>
        public override TOI GetToi()
        {
            this.Toi.SetDevnum(this.Device.Devnum);
            return this.Toi;
        }
    }
}
