/*
 * Models an internal telemeasurement input of a KPR controller whose pin number is a stored offset
 * plus the inherited pin number, so a group of inputs can be numbered from one base. Settings live
 * in the wrapped object and are read with a fixed default per key. MaskOsc and MaskEnvelope each
 * pack five flags, exposed as ActiveOsc1..5 and ActiveEnvelope1..5, whose setters update the mask
 * through BitOperations and raise change notices. GetToi recomputes the pin on every call and
 * stores it in the inherited Toi, whose module the constructor has already set to KPR.
 */
namespace Melnoro.Model.KP.Controllers.InternalMeasurements
{
    using System;
    using Grid;
    using Grid.Logic;
    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Внутренний телеизмерительный вход
    /// </summary>
    public class InputTITNumbered_KPR : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Every instance starts on the KPR module (its own IOAs as pins) with a zero second argument; the pin number is
        /// set later, in GetToi.
        /// </summary>
        public InputTITNumbered_KPR(Device device, IObjectBase inputOutput) : base(device, inputOutput)
        {
            // Unlike the MP output, which uses EModule.DiscreteSignal with ETypePin.Out, this
            // input is placed on EModule.KPR.
            this.Toi.Set(EModule.KPR, (short)0);
        }

        /// <summary>
        /// Получение номера ТИТ
        /// </summary>
        public override int Pinnum
        {
            // The pin is the stored offset plus the inherited pin number. An offset of 100 and a
            // base pin of 5 give 105; with no stored offset, the 1023 fallback gives 1023 +
            // base.Pinnum.
            get { return this.DicPinnum + base.Pinnum; }
        }

        public override TOI GetToi()
        {
            // Pinnum is recomputed on each call, so a changed offset or base pin shows up in the
            // next returned Toi; reading Toi directly skips this update.
            this.Toi.SetPinnum(this.Pinnum);
            return this.Toi;
        }

        #region Свойства измерения

        /// <summary>
        /// Признак периодической отправки ТС  
        /// </summary>
        public bool UsePeiodicEvents
        {
            // Each plain setting keeps its value in the wrapped object under a Properties key,
            // with the second argument as the default; these setters raise no change notice,
            // unlike the mask and flag setters below.
            get { return this.Object.Get(Properties.UsePeiodicEvents, false); }
            set { this.Object.Set(Properties.UsePeiodicEvents, value); }
        }

        /// <summary>
        /// Периодический событийный вывод ТИТ.
        /// </summary>
        public int PeiodicEvents
        {
            // An int under its own key with default 0, independent of the UsePeiodicEvents switch.
            get { return this.Object.Get(Properties.PeiodicEvents, defaultval: 0); }
            set { this.Object.Set(Properties.PeiodicEvents, value); }
        }

        /// <summary>
        /// Зона нечувствительности.
        /// </summary>
        public double Hysteresis
        {
            get { return this.Object.Get(Properties.Hysteresis, 0.0); }
            set { this.Object.Set(Properties.Hysteresis, value); }
        }

        /// <summary>
        /// Постоянная времени фильтра.
        /// </summary>
        public int AveragingTime
        {
            get { return this.Object.Get(Properties.AveragingTime, 0); }
            set { this.Object.Set(Properties.AveragingTime, value); }
        }

        /// <summary>
        /// Признак использования относительного приращения.
        /// </summary>
        public bool UseRelativeDeviation
        {
            get { return this.Object.Get(Properties.UseRelativeDeviation, false); }
            set { this.Object.Set(Properties.UseRelativeDeviation, value); }
        }

        /// <summary>
        /// Относительный порог.
        /// </summary>
        public double RelativeDeviation
        {
            // Stored under the Deviation key rather than one named after this property, so
            // Properties.Deviation and this property are the same value.
            get { return this.Object.Get(Properties.Deviation, 0.0); }
            set { this.Object.Set(Properties.Deviation, value); }
        }

        /// <summary>
        /// Возможность вывода ЭВТИТ по пороговому приращению.
        /// </summary>
        public bool UseThreshold
        {
            get { return this.Object.Get(Properties.UseThreshold, false); }
            set { this.Object.Set(Properties.UseThreshold, value); }
        }

        /// <summary>
        /// Пороги приращения.
        /// </summary>
        public double Threshold1
        {
            // The four thresholds use separate keys with 0.0 defaults; setting one does not check
            // it against the others or against UseThreshold.
            get { return this.Object.Get(Properties.Threshold1, 0.0); }
            set { this.Object.Set(Properties.Threshold1, value); }
        }

        public double Threshold2
        {
            get { return this.Object.Get(Properties.Threshold2, 0.0); }
            set { this.Object.Set(Properties.Threshold2, value); }
        }

        public double Threshold3
        {
            get { return this.Object.Get(Properties.Threshold3, 0.0); }
            set { this.Object.Set(Properties.Threshold3, value); }
        }

        public double Threshold4
        {
            get { return this.Object.Get(Properties.Threshold4, 0.0); }
            set { this.Object.Set(Properties.Threshold4, value); }
        }

        /// <summary>
        /// Относительный приоритет.
        /// </summary>
        public int Priority
        {
            // Stored under the PrioritySignal key, with default 0.
            get { return this.Object.Get(Properties.PrioritySignal, 0); }
            set { this.Object.Set(Properties.PrioritySignal, value); }
        }

        /// <summary>
        /// Маска пяти сигналов.
        /// </summary>
        public byte MaskOsc
        {
            // The cast to byte keeps the low eight bits; the 0xff default has every bit set when
            // no mask is stored.
            get { return (byte)this.Object.Get(Properties.MaskOsc, defaultval: 0xff); }
            set
            {
                this.Object.Set(Properties.MaskOsc, value);
                // Raised after the value is stored, so handlers read the new byte; each ActiveOsc
                // setter reaches here first, then raises its own name.
                this.RaisePropertyChanged("MaskOsc");
            }
        }

        /// <summary>
        /// Маски оцифровок.
        /// </summary>
        public bool ActiveOsc1
        {
            // ActiveOsc1 to ActiveOsc5 use indexes 0 to 4. Setting ActiveOsc1 to true calls
            // SetActiveOsc(0, true), which passes MaskOsc, 0 and true to BitOperations, stores the
            // result through MaskOsc (raising MaskOsc), and then raises ActiveOsc1.
            get { return this.GetActiveOsc(0); }
            set
            {
                this.SetActiveOsc(0, value);
                this.RaisePropertyChanged("ActiveOsc1");
            }
        }

        public bool ActiveOsc2
        {
            get { return this.GetActiveOsc(1); }
            set
            {
                this.SetActiveOsc(1, value);
                this.RaisePropertyChanged("ActiveOsc2");
            }
        }

        public bool ActiveOsc3
        {
            get { return this.GetActiveOsc(2); }
            set
            {
                this.SetActiveOsc(2, value);
                this.RaisePropertyChanged("ActiveOsc3");
            }
        }

        public bool ActiveOsc4
        {
            get { return this.GetActiveOsc(3); }
            set
            {
                this.SetActiveOsc(3, value);
                this.RaisePropertyChanged("ActiveOsc4");
            }
        }

        public bool ActiveOsc5
        {
            get { return this.GetActiveOsc(4); }
            set
            {
                this.SetActiveOsc(4, value);
                this.RaisePropertyChanged("ActiveOsc5");
            }
        }

        /// <summary>
        /// Маска пяти сигналов Огибающей.
        /// </summary>
        public byte MaskEnvelope
        {
            get { return (byte)this.Object.Get(Properties.MaskEnvelope, defaultval: 0xff); }
            set
            {
                this.Object.Set(Properties.MaskEnvelope, value);
                this.RaisePropertyChanged("MaskEnvelope");
            }
        }

        /// <summary>
        /// Маски оцифровок Огибающей.
        /// </summary>
        public bool ActiveEnvelope1
        {
            get { return this.GetActiveEnvelope(0); }
            set
            {
                this.SetActiveEnvelope(0, value);
                this.RaisePropertyChanged("ActiveEnvelope1");
            }
        }

        public bool ActiveEnvelope2
        {
            get { return this.GetActiveEnvelope(1); }
            set
            {
                this.SetActiveEnvelope(1, value);
                this.RaisePropertyChanged("ActiveEnvelope2");
            }
        }

        public bool ActiveEnvelope3
        {
            get { return this.GetActiveEnvelope(2); }
            set
            {
                this.SetActiveEnvelope(2, value);
                this.RaisePropertyChanged("ActiveEnvelope3");
            }
        }

        public bool ActiveEnvelope4
        {
            get { return this.GetActiveEnvelope(3); }
            set
            {
                this.SetActiveEnvelope(3, value);
                this.RaisePropertyChanged("ActiveEnvelope4");
            }
        }

        public bool ActiveEnvelope5
        {
            get { return this.GetActiveEnvelope(4); }
            set
            {
                this.SetActiveEnvelope(4, value);
                this.RaisePropertyChanged("ActiveEnvelope5");
            }
        }

        /// <summary>
        /// Установка битовой маски сигналлов огибающей
        /// </summary>
        /// <param name="index">index сигнала</param>
        /// <param name="active">использовать признак</param>
        private void SetActiveEnvelope(int index, bool active)
        {
            // An index outside 0 to 4 returns early with MaskEnvelope unchanged and no
            // MaskEnvelope notice; the public flags pass only 0 to 4.
            if (index < 0 || index > 4)
            {
                return;
            }

            // Reads the current mask, updates one index and writes back through the setter, so
            // storage and the MaskEnvelope notice happen together.
            this.MaskEnvelope = Melnoro.Common.Maths.BitOperations.UpdatedMaskByValue(this.MaskEnvelope, index, active);
        }

        private bool GetActiveEnvelope(int index)
        {
            // Reads the stored mask directly, with no range check; the 4 is passed unchanged to
            // BitOperations.
            return Melnoro.Common.Maths.BitOperations.GetBitValueByIndex(this.MaskEnvelope, index, 4);
        }

        /// <summary>
        /// Установка битовой маски сигналлов оцифровки
        /// </summary>
        /// <param name="index">index сигнала</param>
        /// <param name="active">использовать признак</param>
        private void SetActiveOsc(int index, bool active)
        {
            // Same 0 to 4 guard as for the envelope; an index out of range changes nothing.
            if (index < 0 || index > 4)
            {
                return;
            }

            // Goes through the MaskOsc setter, so storing and raising MaskOsc stay in one place.
            this.MaskOsc = Melnoro.Common.Maths.BitOperations.UpdatedMaskByValue(this.MaskOsc, index, active);
        }

        private bool GetActiveOsc(int index)
        {
            // Mirrors GetActiveEnvelope, but reads MaskOsc.
            return Melnoro.Common.Maths.BitOperations.GetBitValueByIndex(this.MaskOsc, index, 4);
        }

        /// <summary>
        /// Признак фиксации максимума.
        /// </summary>
        public bool FixMaximum
        {
            // The maximum and minimum flags and their periods are stored independently, so a
            // period is kept while its flag is off.
            get { return this.Object.Get(Properties.FixMaximum, false); }
            set { this.Object.Set(Properties.FixMaximum, value); }
        }

        /// <summary>
        /// Признак фиксации минимума.
        /// </summary>
        public bool FixMinimum
        {
            get { return this.Object.Get(Properties.FixMinimum, false); }
            set { this.Object.Set(Properties.FixMinimum, value); }
        }

        /// <summary>
        /// Период фиксации максимума .
        /// </summary>
        public uint FixMaximumPeriod
        {
            // Unsigned, with default 0U, so a negative period cannot be stored.
            get { return this.Object.Get(Properties.FixMaximumPeriod, defaultval: 0U); }
            set { this.Object.Set(Properties.FixMaximumPeriod, value); }
        }

        /// <summary>
        /// Период фиксации минимума.
        /// </summary>
        public uint FixMinimumPeriod
        {
            get { return this.Object.Get(Properties.FixMinimumPeriod, defaultval: 0U); }
            set { this.Object.Set(Properties.FixMinimumPeriod, value); }
        }

        /// <summary>
        /// Смещение для нумерации ТИТ
        /// </summary>
        private int DicPinnum
        {
            // Read by PropertyType through FnProperty.GetPropStatic, not Object.Get, with 1023 as
            // the fallback; this is the offset that Pinnum adds base.Pinnum to.
            get { return FnProperty.GetPropStatic<int>(this.Object, PropertyType.DicPinnum, 1023); }
        }

        #endregion Свойства измерения
    }
}
