namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using System;

    using Grid;

    using Melnoro.Function.KP;
    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Разъем дискретных входных устройств для БЭ ДТУ.
    /// </summary>
    public class SubInputTS2 : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Конструктор Разъем дискретных входных устройств для БЭ ДТУ.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем дискретных входных устройств для БЭ ДТУ.</param>
        internal SubInputTS2(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // The TS2 input uses the SubblocTS2 module; TS3 uses SubblocTS3.
            this.Toi.Set(EModule.SubblocTS2, (short)0);
            this.SetToiInputZeroNumber(ETypePin.NumberInputZeroDiscretInTS2);
        }

        /// <summary>
        /// Гет: получить время переключения по умолчанию.
        /// Сет: задать время переключения по умолчанию.
        /// </summary>
        public byte TimeSwitching
        {
            get
            {
                // The switching time is a byte here, unlike the int in TS3, so values are limited
                // to 0–255.
                return this.Properties.TimeSwitching.Get((byte)0);
            }

            set
            {
                this.Properties.TimeSwitching.Set(value);
                this.RaisePropertyChanged("TimeSwitching");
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
                return this.Properties.PrioritySignal.Get(DicPriority31.Maksimum);
            }

            set
            {
                this.Properties.PrioritySignal.Set(value);
                this.RaisePropertyChanged("PrioritySignal");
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
        /// Гет: получить разрешение на инверсию входа.
        /// Сет: задать разрешение на инверсию входа.
        /// </summary>
        public int InversionOPC
        {
            get
            {
                // The default is -1, meaning not set, the same as in SubInputTS3.
                return this.Properties.InversionOPC.Get(-1);
            }

            set
            {
                this.Properties.InversionOPC.Set(value);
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
