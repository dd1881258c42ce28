namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Выход телеуправления.
    /// </summary>
    public class SubOutputTU : InputOutputPU8<IO_CenterBase>, IOutputTu
    {
        /// <summary>
        /// Идентификатор объекта для команды.
        /// </summary>
        private readonly TOI cmdToi;

        /// <summary>
        /// Конструктор выхода телеуправления.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем дискретных двухпозиционных выходных устройств для БЭ ТИ / ТИ-2.</param>
        internal SubOutputTU(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            Toi.Set(EModule.SubblocTU, (short)0);
            SetToiInputZeroNumber(ETypePin.NumberInputZeroOutputTU);
            // The command TOI is cloned after the pin is set, so it starts with the same pin as
            // the state TOI.
            this.cmdToi = Toi.Clone();
            // The pin number is copied into the Hierarchy10Wu slot of the command TOI only; the
            // state TOI stays unchanged.
            this.cmdToi.Set(ETypePin.Hierarchy10Wu, Toi.Pinnum);
        }

        /// <summary>
        /// Гет: получить время удержания выхода в активном состоянии.
        /// Сет: задать время удержания выхода в активном состоянии.
        /// </summary>
        public int HoldTime
        {
            get
            {
                // The hold time defaults to 40 when unset.
                return this.Properties.HoldTime.Get(40);
            }

            set
            {
                this.Properties.HoldTime.Set(value);
                this.RaisePropertyChanged("HoldTime");
            }
        }

        /// <summary>
        /// Гет: получить себя в качестве базового устройства вывода ТУ.
        /// </summary>
        public InputOutput Self
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Получить уставку для данного разъема с учетом КП.
        /// </summary>
        /// <returns>TOI - идентификатор объекта.</returns>
        public override TOI GetToiCommand()
        {
            // The command TOI keeps its own Devnum, so it is refreshed on each call, just as Toi
            // is.
            cmdToi.SetDevnum(Device.Devnum);
            return cmdToi;
        }

        /// <summary>
        /// Получить уставку для данного разъема.
        /// </summary>
        /// <returns>Входа-выхода.</returns>
        public override TOI GetToi()
        {
            Toi.SetDevnum(Device.Devnum);
            return Toi;
        }
    }
}
