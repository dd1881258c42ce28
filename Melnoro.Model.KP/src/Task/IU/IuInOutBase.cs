/*
 * Shared base of the discrete, state and TU/DTU signals of a meter. It keeps their polling and
 * measuring periods, aperture, parameter type and address in the underlying object's properties.
 * The address is one string of the form "extended|main"; the paired getters split it and the
 * setters rebuild it. Pinnum is kept in NumberInput and its setter reports the change.
 * InitIdentifier gives an input without an identifier the lowest free positive number among its
 * siblings, and subclasses reach the owning Meter through Meter() to build their TOI.
 */
using System;
using System.Linq;
using Grid;
using JetBrains.Annotations;
using Grid.Logic;
using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.Model.KP.Task.IU
{
    public abstract class IuInOutBase : InputOutputPU8<IO_CenterIED>
    {
        internal IuInOutBase([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {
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
        /// Период измерений
        /// </summary>
        public int PeriodMeasure
        {
            // Unlike IuAnalogInput, the period is read from this object's own property with no
            // fallback to the parent.
            get { return Properties.PeriodMeasure.Get(-1); }
            set { Properties.PeriodMeasure.Set(value); }
        }

        #region Адреса

        /// <summary>
        /// Номер в измерительном контроллере
        /// </summary>
        public string AdrMain()
        {
            string str = AdrHiadr();
            string[] arr = str.Split('|');
            if (arr.Length > 1)
                str = arr[1];
            return str;
        }

        /// <summary>
        /// Адрес в прикладной программе АСУТП
        /// </summary>
        public string AdrExtended()
        {
            string str = AdrHiadr();
            string[] arr = str.Split('|');
            if (arr.Length == 0) return str;

            str = arr[0];
            return str;
        }

        /// <summary>
        /// Номер в измерительном контроллере
        /// </summary>
        public void SetAdrMain(string adr)
        {
            SetAdrHiadr(AdrExtended() + "|" + adr);
        }

        /// <summary>
        /// Адрес в прикладной программе АСУТП
        /// </summary>
        public void SetAdrExtended(string adr)
        {
            SetAdrHiadr(adr + "|" + AdrMain());
        }

        /// <summary>
        /// Строка хранения адреса
        /// </summary>
        public string AdrHiadr()
        {
            // Defaults to "-1|-1", so with nothing stored both AdrMain and AdrExtended return
            // "-1".
            return Object.Get(PropertyType.IntAddrInOut, "-1|-1");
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
            get { return Properties.TypeParameter.Get(IU_TData.Unknown); }
            set { Properties.TypeParameter.Set(value); }
        }

        #region Переопределение свойств IO
        public override int Pinnum
        {
            get { return Object.Get(PropertyType.NumberInput, 0); }
            set
            {
                // The old value and the property are captured before Set so RaiseChangedPinnum
                // receives the previous number alongside the newly read one.
                var old = Pinnum;
                var prop = Object[PropertyType.NumberInput];
                Object.Set(PropertyType.NumberInput, value);
                RaiseChangedPinnum(prop, old, Pinnum);
            }
        }

        public override int CapacityPins()
        {
            return this.IsHarmonics() ? 50 : this.CountPairsIzm();
        }

        #endregion

        /// <summary>
        /// Поставить в запрос
        /// </summary>
        public bool Change
        {
            // The getter reads property 1393, which the setter writes.
            get { return Object.Get(PropertyType.MonitoredValue, false); }
            set { Object.Set(PropertyType.MonitoredValue, value); }
        }

        /// <summary>
        /// Апертура
        /// </summary>
        public double ApertVal
        {
            get { return Properties.ApertVal.Get(0.0); }
            set { Properties.ApertVal.Set(value); }
        }

        // <summary>
        /// Значение апертуры используется
        /// </summary>
        public bool UseApertVal
        {
            get { return Properties.ApertVal.Assigned; }
            set
            {
                // Enabling stores 0.0, overwriting any earlier aperture; disabling stores null.
                if (value) Properties.ApertVal.Set(0.0);
                else Properties.ApertVal.Set(null);
            }
        }

        internal void InitIdentifier()
        {
            var prop = Properties.Identifier;
            // Leaves the input alone when it has no Identifier property or already holds a
            // positive identifier.
            if (prop == null || prop.Get(0) > 0) return;

            var id = prop.Get(0);
            // Collects the distinct identifiers of all siblings of IuInOutBase type that have the
            // property, so TU, DTU, discrete and state signals share one numbering.
            var numbers = Parent.Children
                    .Where(c => c is IuInOutBase && (c as IuInOutBase).Properties.Identifier != null)
                    .Select(c => (c as IuInOutBase).Properties.Identifier.Get(0))
                    .Distinct()
                    .ToList();
            numbers.Sort((a, b) => a.CompareTo(b));
            // Walking the sorted list, id steps past each number it meets: with identifiers
            // {0,1,2,4}, id goes 0 to 1 to 2 to 3 and stops at the gap, so 3 is stored.
            foreach (var num in numbers)
            {
                if (id == 0) id++;
                if (num > 0 && id == num) id++;
            }
            prop.Set(id);
        }

        /// <summary>
        /// <example>
        /// Доступ к груповому объкту данного ИУ например для получения адреса устройства 
        /// </example>
        /// </summary>
        [NotNull]
        protected Meter Meter()
        {
            // Subclasses call into the result without a null check when building their TOI, so
            // these signals must belong to a Meter.
            return this.Parent as Meter;
        }
    }
}
