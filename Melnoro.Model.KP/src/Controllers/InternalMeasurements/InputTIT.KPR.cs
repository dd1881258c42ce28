/*
 * Exposes an internal telemeasurement input of a KPR controller as a bindable model over its
 * wrapped object. Each plain setting is read and written through this.Object, with a fixed default
 * per key. Two byte masks, MaskOsc and MaskEnvelope, each back five boolean flags; a flag setter
 * rewrites its mask through BitOperations and then raises change notices for both the mask and the
 * flag. The pin number comes from the DicPinnum property alone, and GetToi writes it into the
 * inherited Toi on every call, after the constructor has already fixed the module to KPR.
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
    public class InputTIT_KPR : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// The base constructor runs first, so Toi already exists when the module is set here. The
        /// pin number stays unset until GetToi runs.
        /// </summary>
        public InputTIT_KPR(Device device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            // Every instance starts on the KPR module (its own IOAs as pins) with a zero second argument.
            this.Toi.Set(EModule.KPR, (short)0);
        }

        /// <summary>
        /// Ignores the inherited pin number and returns the stored DicPinnum value as is, so with
        /// nothing stored the pin is the 1023 fallback; the numbered KPR input adds base.Pinnum
        /// instead.
        /// </summary>
        public override int Pinnum
        {
            get { return this.DicPinnum; }
        }

        public override TOI GetToi()
        {
            // Pinnum is re-read on each call, so a DicPinnum changed after construction shows up
            // in the next returned Toi; reading Toi without going through GetToi can give an unset
            // or outdated pin.
            this.Toi.SetPinnum(this.Pinnum);
            return this.Toi;
        }

        #region Свойства измерения

        /// <summary>
        /// Признак периодической отправки ТС  
        /// </summary>
        public bool UsePeiodicEvents
        {
            // Like every plain setting here, the value lives in the wrapped object under a
            // Properties key, with the second argument as the default; these setters raise no
            // change notice, unlike the mask and flag setters further down.
            get { return this.Object.Get(Properties.UsePeiodicEvents, false); }
            set { this.Object.Set(Properties.UsePeiodicEvents, value); }
        }
        
                /// <summary>
        /// Периодический событийный вывод ТИТ.
        /// </summary>
        public int PeiodicEvents
        {
            // Stored as an int with default 0, under its own key, separate from the
            // UsePeiodicEvents switch above.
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
            // Kept under the Deviation key rather than a key named after this property, so any
            // code reading Properties.Deviation sees this same value.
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
            // Each of the four thresholds has its own key and a 0.0 default; none is checked
            // against the others or against UseThreshold when set.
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
            // The cast keeps only the low eight bits of the stored value; the 0xff default has
            // every bit set when nothing is stored.
            get { return (byte)this.Object.Get(Properties.MaskOsc, defaultval: 0xff); }
            set
            {
                this.Object.Set(Properties.MaskOsc, value);
                // The setter stores first and notifies after, so a handler that reads MaskOsc sees
                // the new byte; every ActiveOsc setter passes through here and so raises MaskOsc
                // before its own name.
                this.RaisePropertyChanged("MaskOsc");
            }
        }

        /// <summary>
        /// Маски оцифровок.
        /// </summary>
        public bool ActiveOsc1
        {
            // ActiveOsc1 to ActiveOsc5 use indexes 0 to 4 of MaskOsc. Clearing ActiveOsc3, for
            // example, calls SetActiveOsc(2, false), which hands the current mask, 2 and false to
            // BitOperations, writes the result back through MaskOsc, and only then raises
            // ActiveOsc3.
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
            // Any index outside 0 to 4 leaves MaskEnvelope untouched and raises nothing from here;
            // the five public flags pass only 0 to 4, so the guard matters only for other callers.
            if (index < 0 || index > 4)
            {
                return;
            }

            // Read-modify-write: the current mask is read through the getter, one index is
            // updated, and the new byte is stored through the setter, which raises MaskEnvelope.
            this.MaskEnvelope = Melnoro.Common.Maths.BitOperations.UpdatedMaskByValue(this.MaskEnvelope, index, active);
        }

        private bool GetActiveEnvelope(int index)
        {
            // Reads straight from the stored mask with no range check, unlike the setter; the 4 is
            // passed unchanged to BitOperations.
            return Melnoro.Common.Maths.BitOperations.GetBitValueByIndex(this.MaskEnvelope, index, 4);
        }

        /// <summary>
        /// Установка битовой маски сигналлов оцифровки
        /// </summary>
        /// <param name="index">index сигнала</param>
        /// <param name="active">использовать признак</param>
        private void SetActiveOsc(int index, bool active)
        {
            // Same 0 to 4 guard as the envelope setter; an index out of range changes nothing and
            // raises no MaskOsc notice.
            if (index < 0 || index > 4)
            {
                return;
            }

            // Writes through the MaskOsc property, so storing the byte and raising MaskOsc happen
            // in one place.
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
            // Maximum and minimum fixing each have an on/off flag and a separate period, all
            // stored independently, so a period is kept while its flag is off.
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
        /// Период фиксации максимума.
        /// </summary>
        public uint FixMaximumPeriod
        {
            // The period is a uint with default 0U, so a negative period cannot be stored.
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
        /// Номер входа ТИТ
        /// </summary>
        private int DicPinnum
        {
            // Fetched through FnProperty.GetPropStatic by PropertyType rather than through
            // Object.Get, with 1023 passed as the fallback; Pinnum returns this value unchanged.
            get { return FnProperty.GetPropStatic<int>(this.Object, PropertyType.DicPinnum, 1023); }
        }

        #endregion Свойства измерения
    }
}
