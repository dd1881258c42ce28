/*
 * Models an analog input of a meter and keeps its settings in the underlying object's properties.
 * GetToi picks how the input is addressed from the parent Meter. With CEE telemechanics it uses
 * module CEE, the meter's CEE device number and a pin derived from the fixed accounting number.
 * Otherwise it uses module IED, the meter's IU device number and Pinnum. The same choice drives
 * MeasurementID and AllowedAddressSetter. The accounting configuration read at construction
 * decides between GOST and non-GOST numbering in PinnumCee.
 */
using System.Collections.Generic;
using Grid;
using JetBrains.Annotations;
using Grid.Logic;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task.Electricity;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// 	Модель входного сигнала ИУ c типом IGT_AnaInp
    /// </summary>
    public class IuAnalogInput : InputOutputPU8<IuCenterInput>
    {
        /// <summary>
        /// Taken from the controller when the input is built; PinnumCee and AllowedAddressSetter
        /// ask it whether GOST accounting is on.
        /// </summary>
        private readonly AccountingConfig _accounting;

        internal IuAnalogInput([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            _accounting = Controller.Accounting;
        }

        /// <summary>
        /// Период опроса
        /// </summary>
        public int PeriodPolling
        {
            get { return Properties.PeriodPolling.Get(-1); }
            set { Properties.PeriodPolling.Set(value); }
        }

        /// <summary>
        /// Период опроса
        /// </summary>
        [NotNull]
        public Parameter PeriodDelivery
        {
            get
            {
                var mPeriodIU = Properties.PeriodMeasure;
                // Without its own measuring period, the input uses the parent's AuxQueryPeriod
                // parameter, so PeriodMeasure then reads and writes through that parameter.
                if (mPeriodIU == null) return Parent.GetParameter(PropertyType.AuxQueryPeriod);
                return GetParameter(PropertyType.PeriodMeasure);
            }
        }

        /// <summary>
        /// Период измерений
        /// </summary>
        public int PeriodMeasure
        {
            get { return PeriodDelivery.Get(-1); }
            set { PeriodDelivery.Set(value); }
        }

        #region Переопределение свойств IO

        public override int Pinnum
        {
            get
            {
                var prop = Object[PropertyType.NumberInput];
                // When no NumberInput property exists, PinnumCee derives the number instead.
                return prop == null ? PinnumCee() : prop.Get(0);
            }
            set { Object.Set(PropertyType.NumberInput, value); }
        }

        /// <summary>
        /// Номер в сообшении CEE
        /// </summary>
        public override PinnumUchet PinnumUchet
        {
            get { return FixedPinnumCEE(); }
        }

        public override int MeasurementID
        {
            // Builds the full TOI to get its pin, so the result follows the CEE or IED branch of
            // GetToi.
            get { return GetToi().Pinnum; }
        }

        public override int CapacityPins()
        {
            // Harmonic inputs take a fixed block of 50 pins; others take as many as CountPairsIzm
            // reports.
            return this.IsHarmonics() ? 50 : this.CountPairsIzm();
        }

        #endregion

        /// <summary>
        /// Поставить в запрос
        /// </summary>
        public bool Change
        {
            get { return Object.Get(PropertyType.MonitoredValue, false); }
            set { Object.Set(PropertyType.MonitoredValue, value); }
        }

        /// <summary>
        /// Коэффициент
        /// </summary>
        public string Coefficient
        {
            get { return Properties.Coefficient.Get("1"); }
            set { Properties.Coefficient.Set(value); }
        }

        public double Threshold1
        {
            get { return Properties.Threshold1.Get(0.0); }
            set { Properties.Threshold1.Set(value); }
        }

        public double Threshold2
        {
            get { return Properties.Threshold2.Get(0.0); }
            set { Properties.Threshold2.Set(value); }
        }

        public double Threshold3
        {
            get { return Properties.Threshold3.Get(0.0); }
            set { Properties.Threshold3.Set(value); }
        }

        public double Threshold4
        {
            get { return Properties.Threshold4.Get(0.0); }
            set { Properties.Threshold4.Set(value); }
        }

        /// <summary>
        /// Апертура аналогового входа
        /// </summary>
        public double ApertVal
        {
            get { return Properties.ApertVal.Get(0.0); }
            set { Properties.ApertVal.Set(value); }
        }

        /// <summary>
        /// Знаменатель дроби для равномерного распределения по секундам
        /// </summary>
        public uint Denominator
        {
            get { return Properties.Denominator.Get(0U); }
            set { Properties.Denominator.Set(value); }
        }

        #region Свойство UsedNumbers
        public string UsedNumbers
        {
            get { return Properties.UsedNumbers.Get(string.Empty); }
        }

        public HashSet<int> GetUsedNumbers()
        {
            // Parses the comma-separated UsedNumbers text into a set: "1,3-5" yields {1,3,4,5}. A
            // reversed range such as "7-2", or one with an unparsable end such as "8-", adds only
            // its start. Unparsable items are skipped, and repeats collapse in the set.
            var result = new HashSet<int>();
            var arrayStr = UsedNumbers.Split(',');
            if (!arrayStr.IsNullOrEmpty())
                foreach (var item in arrayStr)
                {
                    if (item.Contains("-"))
                    {
                        var numbers = item.Split('-');

                        var start = 0;
                        var finish = 0;
                        // Both ends must parse and finish must not be below start; otherwise only
                        // the first number is kept.
                        if (numbers.Length > 1 && int.TryParse(numbers[0].Trim(), out start) && int.TryParse(numbers[1].Trim(), out finish) && finish >= start)
                        {
                            for (var k = start; k <= finish; k++)
                                result.Add(k);
                        }
                        else if (numbers.Length > 0 && int.TryParse(numbers[0].Trim(), out start))
                            result.Add(start);
                    }
                    else
                    {
                        var k = 0;
                        if (int.TryParse(item, out k))
                            result.Add(k);
                    }
                }

            return result;
        }
        #endregion

        #region Адреса

        /// <summary>
        /// The stored address has the form "extended|main"; this returns the part after the first
        /// '|', or the whole string when there is no separator.
        /// </summary>
        public string AdrMain()
        {
            string str = AdrHiadr();
            string[] arr = str.Split('|');
            if (arr.Length > 1)
                str = arr[1];
            return str;
        }

        public string AdrExtended()
        {
            string str = AdrHiadr();
            string[] arr = str.Split('|');
            if (arr.Length == 0) return str;

            // The text before the first '|', or the whole string when there is no separator.
            str = arr[0];
            return str;
        }

        public void SetAdrMain(string adr)
        {
            // Rebuilds the pair around the current extended part, dropping anything after a second
            // '|': for "A|B|C", SetAdrMain("X") stores "A|X".
            SetAdrHiadr(AdrExtended() + "|" + adr);
        }

        public void SetAdrExtended(string adr)
        {
            SetAdrHiadr(adr + "|" + AdrMain());
        }

        public void SetAdrHiadr(string strHiAdr)
        {
            Object.Set(PropertyType.IntAddrInOut, strHiAdr);
        }

        #endregion

        #region IPropertyOutsideChanges

        public int Archive()
        {
            return Object.GetPropStatic((PropertyType)1432, 0); // Пропись фичи "Архив"
        }
        #endregion

        /// <summary>
        /// Тип параметра
        /// </summary>
        public IU_TData TypeParameter
        {
            get { return Properties.TypeParameter.Get(IU_TData.Float); }
            set { Properties.TypeParameter.Set(value); }
        }

        /// <summary>
        /// Номер РСД.Фиксированное значение. Не читается из свойств
        /// </summary>
        [NotNull]
        private PinnumUchet FixedPinnumCEE()
        {
            // -1 serves as the "not set" default; only a non-negative stored value is used
            // directly, otherwise the number is looked up from the object's name.
            var pinnumUchet = Object.GetPropStatic(PropertyType.NumberInputAccounting, (PinnumUchet)(-1));
            return (int)pinnumUchet > -1 ? pinnumUchet : PinnumUchetExtension.GetTypeByName(Object.Name, pinnumUchet);
        }

        /// <summary>
        /// Можно ли устанавливать адрес для данного сигнала. 
        /// Если справочник не грузится, то номер СЕЕ в сигнале может быть перепутан.
        /// </summary>
        protected override bool AllowedAddressSetter(int indexCenter)
        {
            // Under CEE telemechanics without GOST accounting the address cannot be set; every
            // other case defers to the base rule.
            if (Meter().UseTelemechanicsCEE() && !_accounting.GOST())
                return false;

            return base.AllowedAddressSetter(indexCenter);
        }

        private int PinnumCee()
        {
            // Non-GOST accounting uses just two pin numbers, 1 when the fixed accounting number is
            // 40 or less and 9 otherwise; GOST accounting uses the fixed number itself.
            if (!_accounting.GOST()) return IsType139() ? 1 : 9;

            return (int)FixedPinnumCEE();
        }
        private bool IsType139()
        {
            return (int) FixedPinnumCEE() <= 40;
        }

        [NotNull]
        private Meter Meter()
        {
            // Callers use the result without a null check, so this input must sit under a Meter.
            return this.Parent as Meter;
        }

        #region IO

        public override TOI GetToi()
        {
            var meter = Meter();
            // Fields of the existing Toi object are overwritten and that same object is returned,
            // not a new one.
            if (meter.UseTelemechanicsCEE())
            {
                Toi.Set(EModule.CEE, meter.DevnumCEE());
                Toi.SetPinnum(PinnumCee());
            } 
            else
            {
                Toi.Set(EModule.IED, meter.DevnumIU());
                Toi.SetPinnum(Pinnum);
            }

            return Toi;
        }

        #endregion
    }
}
