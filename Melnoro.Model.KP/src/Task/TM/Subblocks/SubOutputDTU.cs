namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using System.Collections.Generic;
    using System.Linq;

    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Разъем дискретных двухпозиционных выходных устройств для БЭ ДТУ.
    /// </summary>
    public class SubOutputDTU : InputOutputPU8<IO_CenterIED>, IOutputDtu, IOutputTu
    {
        /// <summary>
        /// Конструктор разъема дискретных двухпозиционных выходных устройств для БЭ ДТУ.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем дискретных двухпозиционных выходных устройств для БЭ ДТУ.</param>
        internal SubOutputDTU(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // A stored number of zero or less means none was chosen, so a default pair is derived
            // from this output's Number.
            if (this.NumberSourceOff <= 0)
            {
                // The off source is the even one of the pair: Number 3 gives (3-1)*2+2 = 6.
                this.NumberSourceOff = ((this.Number - 1) * 2) + 2;
            }

            if (this.NumberSourceOn <= 0)
            {
                // The on source is the odd one: Number 3 gives (3-1)*2+1 = 5, so each output takes
                // two neighbouring TU outputs.
                this.NumberSourceOn = ((this.Number - 1) * 2) + 1;
            }

            // Setting the TOI input number comes after the defaults, once the source numbers are
            // known.
            SetToiInputZeroNumber(ETypePin.NumberInputZeroSourceDTU);
        }

        /// <summary>
        /// Гет: получить список источников, из которых делается выбор.
        /// </summary>
        public IEnumerable<SubOutputTU> Sources
        {
            // Candidates are the TU outputs that are siblings under the same parent, not children
            // of this output.
            get { return this.Parent.ChildrenOfType<SubOutputTU>(); }
        }

        /// <summary>
        /// Номер источника для выключения.
        /// </summary>
        public int NumberSourceOff
        {
            get
            {
                return this.Properties.NumberInputOff.Get(0);
            }

            set
            {
                this.Properties.NumberInputOff.Set(value);
                // The event names SelectedInputOff rather than the property name, so bindings to
                // that name refresh.
                this.RaisePropertyChanged("SelectedInputOff");
            }
        }

        /// <summary>
        /// Номер источника для включения.
        /// </summary>
        public int NumberSourceOn
        {
            get
            {
                return this.Properties.NumberInputOn.Get(0);
            }

            set
            {
                this.Properties.NumberInputOn.Set(value);
                // The event names SelectedInputOn rather than the property name, so bindings to
                // that name refresh.
                this.RaisePropertyChanged("SelectedInputOn");
            }
        }

        /// <summary>
        /// Период опроса.
        /// </summary>
        public int PeriodMeasure
        {
            get
            {
                return this.Properties.PeriodMeasure.Get(0);
            }

            set
            {
                this.Properties.PeriodMeasure.Set(value);
                this.RaisePropertyChanged("PeriodMeasure");
            }
        }

        /// <summary>
        /// Гет: получить источник на выключение.
        /// Сет: задать источник на выключение.
        /// </summary>
        public SubOutputTU SourceOff
        {
            get
            {
                var toSourceToOff = this.NumberSourceOff;
                // When no sibling has the stored number, the getter returns null.
                return this.Sources.FirstOrDefault(i => i.Number == toSourceToOff);
            }

            set
            {
                // Null is ignored, so the setter never clears an assigned source.
                if (value != null)
                {
                    this.NumberSourceOff = value.Number;
                }
            }
        }

        /// <summary>
        /// Гет: получить источник на включение.
        /// Сет: задать источник на включение.
        /// </summary>
        public SubOutputTU SourceOn
        {
            get
            {
                var toSourceToOff = this.NumberSourceOn;
                return this.Sources.FirstOrDefault(i => i.Number == toSourceToOff);
            }

            set
            {
                if (value != null)
                {
                    this.NumberSourceOn = value.Number;
                }
            }
        }

        #region IOutputDTU

        /// <summary>
        /// Гет: получить базовый выход ТУ на выключение.
        /// Сет: задать выход ТУ на выключение.
        /// </summary>
        public IOutputTu BaseSourceOff
        {
            get
            {
                return this.SourceOff;
            }

            set
            {
                // A value that is not a SubOutputTU turns into null here and is then ignored by
                // SourceOff.
                this.SourceOff = value as SubOutputTU;
            }
        }

        /// <summary>
        /// Гет: получить базовый выход ТУ на включение.
        /// Сет: задать выход ТУ на включение.
        /// </summary>
        public IOutputTu BaseSourceOn
        {
            get
            {
                return this.SourceOn;
            }

            set
            {
                this.SourceOn = value as SubOutputTU;
            }
        }

        /// <summary>
        /// Гет: получить всевозможные выходы ТУ для данного ДТУ.
        /// </summary>
        public IEnumerable<IOutputTu> BaseSources
        {
            get { return this.Sources; }
        }

        #endregion IOutputDTU

        #region IOutputTu

        /// <summary>
        /// Гет: получить себя в качестве устройства вывода ТУ.
        /// </summary>
        public InputOutput Self
        {
            get { return this; }
        }

        /// <summary>
        /// Гет: получить текст для значения дискретного выходного устройства "Истина".
        /// Сет: задать текст значения дискретного выходного устройства "Истина".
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
        /// Гет: получить текст для значения дискретного выходного устройства "Ложь".
        /// Сет: задать текст значения дискретного выходного устройства "Ложь".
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

        #endregion

        /// <summary>
        /// Получить уставку для данного параметра с учетом КП.
        /// </summary>
        /// <returns>TOI - идентификатор объекта.</returns>
        public override TOI GetToiCommand()
        {
            // A command uses the same identifier as the state, unlike SubOutputTU, which keeps a
            // separate command TOI.
            return GetToi();
        }

        /// <summary>
        /// Получить уставку для данного параметра.
        /// </summary>
        /// <returns>Входа-выхода.</returns>
        public override TOI GetToi()
        {
            // Devnum is written in again on every call, so the TOI follows the device's current
            // address.
            this.Toi.SetDevnum(this.Device.Devnum);
            return this.Toi;
        }
    }
}
