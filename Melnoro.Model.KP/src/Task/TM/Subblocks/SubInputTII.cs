namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Разъем дискретных входных устройств для БЭ ТИ-2.
    /// </summary>
    public class SubInputTII : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Конструктор Разъем дискретных входных устройств для БЭ ТИ-2.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем дискретных входных устройств для БЭ ТИ-2.</param>
        internal SubInputTII(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // Unlike the other inputs, the pin number is set straight from Number rather than
            // through SetToiInputZeroNumber.
            this.Toi.Set(EModule.SubblocTII2, (short)0);
            this.Toi.Set(ETypePin.Pinnum, this.Number);
        }

        /// <summary>
        /// Гет: получить период опроса.
        /// Сет: задать период опроса.
        /// </summary>
        public int PeriodMeasure
        {
            get
            {
                // The period is delegated to the parent block; a parent that is not a SubblocTII2
                // makes the cast null and throws.
                return (Parent as SubblocTII2).PeriodMeasure;
            }

            set
            {
                (Parent as SubblocTII2).PeriodMeasure = value;
                RaisePropertyChanged("PeriodMeasure");
            }
        }

        /// <summary>
        /// Гет: получить номер выхода 'Pin'.
        /// Сет: задать номер выхода 'Pin'.
        /// </summary>
        public override int Pinnum
        {
            get
            {
                return Number;
            }

            // The pin always equals Number, so any assigned value is dropped.
            set
            {
                // свойство недоступно
            }
        }

        /// <summary>
        /// Получить уставку для данного разъема.
        /// </summary>
        /// <returns>TOI - идентификатор объекта.</returns>
        public override TOI GetToi()
        {
            Toi.SetDevnum(Device.Devnum);
            return Toi;
        }
    }
}
