namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using Grid;

    using Melnoro.Function.KP;
    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Разъем дискретных входных устройств для БЭ ТС-3.
    /// </summary>
    public class SubInputTS3 : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Конструктор Разъем дискретных входных устройств.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем дискретных входных устройств для БЭ ТС-3.</param>
        internal SubInputTS3(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            this.Toi.Set(EModule.SubblocTS3, (short)0);
            this.SetToiInputZeroNumber(ETypePin.NumberInputZeroDiscretInTS3);
        }

        /// <summary>
        /// Гет: получить разрешение на инверсию входа.
        /// Сет: задать разрешение на инверсию входа.
        /// </summary>
        public int InversionOPC
        {
            get
            {
                // The default is -1, outside the usual 0/1 values of an int flag; it reads as "not
                // set".
                return this.Properties.InversionOPC.Get(-1);
            }

            set
            {
                // Inversion and InversionOPC raise no change event, so bound views do not refresh
                // on their own.
                this.Properties.InversionOPC.Set(value);
            }
        }

        /// <summary>
        /// Гет: получить статус инверсии входа.
        /// Сет: задать статус инверсии входа.
        /// </summary>
        public bool Inversion
        {
            get
            {
                return this.Properties.Inversion.Get(false);
            }

            set
            {
                this.Properties.Inversion.Set(value);
            }
        }

        /// <summary>
        /// Гет: получить время переключения по умолчанию.
        /// Сет: задать время переключения по умолчанию.
        /// </summary>
        public int TimeSwitching
        {
            get
            {
                // Both times default to 0 when unset.
                return this.Properties.TimeSwitching.Get(0);
            }

            set
            {
                this.Properties.TimeSwitching.Set(value);
                this.RaisePropertyChanged("TimeSwitching");
            }
        }

        /// <summary>
        /// Гет: получить время удержания импульсных сигналов.
        /// Сет: задать время удержания импульсных сигналов.
        /// </summary>
        public int TimeRetention
        {
            get
            {
                return this.Properties.TimeRetention.Get(0);
            }

            set
            {
                this.Properties.TimeRetention.Set(value);
                this.RaisePropertyChanged("TimeRetention");
            }
        }

        /// <summary>
        /// Гет: получить приоритет сигнала.
        /// Сет: задать приоритет сигнала.
        /// </summary>
        public DicPriority31 PrioritySignal
        {
            get
            {
                // With no stored value, a signal gets the maximum priority.
                return this.Properties.PrioritySignal.Get(DicPriority31.Maksimum);
            }

            set
            {
                this.Properties.PrioritySignal.Set(value);
                this.RaisePropertyChanged("PrioritySignal");
            }
        }

        /// <summary>
        /// Контроль обрыва шлейфа.
        /// </summary>
        public bool ControlBreakLoop
        {
            get
            {
                // Loop-break monitoring is off by default.
                return this.Properties.ControlBreakLoop.Get(false);
            }

            set
            {
                this.Properties.ControlBreakLoop.Set(value);
                this.RaisePropertyChanged("ControlBreakLoop");
            }
        }

        /// <summary>
        /// Гет: получить текст для значения дискретного входного "Истина".
        /// Сет: задать текст значения дискретного входного "Истина".
        /// </summary>
        public string TextTrue
        {
            get
            {
                // The texts live on the underlying object, not in Properties.
                return this.Object.GetTextTrue();
            }

            set
            {
                this.Object.SetTextTrue(value);
                this.RaisePropertyChanged("TextTrue");
            }
        }

        /// <summary>
        /// Гет: получить текст для значения дискретного входного "Ложь".
        /// Сет: задать текст значения дискретного входного "Ложь".
        /// </summary>
        public string TextFalse
        {
            get
            {
                return this.Object.GetTextFalse();
            }

            set
            {
                this.Object.SetTextFalse(value);
                this.RaisePropertyChanged("TextFalse");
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
