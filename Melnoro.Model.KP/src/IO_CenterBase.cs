using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP
{
    public class IO_CenterBase : Base
    {
        /// <summary>
        /// Коды свойств номера вывода внутренних измерений КП (IOControllerBase); values inferred,
        /// free property codes
        /// </summary>
        public enum Needs
        {
            PARAM_PIN_NUMBER_IN_CENTER_BASE = 3950,
            PARAM_PIN_NUMBER_IN_PU8 = 3951,
            PARAM_PIN_NUMBER_IN_CENTER_BASE_1016 = 3952,
        }

        /// <summary>
        /// Инициализация pu
        /// </summary>
        /// <param name="param">Параметр для поиска</param>
        /// <param name="inputOutput">Устройство</param>
        internal IO_CenterBase(InputOutput param, IObjectBase inputOutput)
            : base(param, inputOutput)
        {
            Properties = new IO_Properties(inputOutput);
        }

        /// <summary>
        /// Needed for the new() constraint of InputOutputPU8. Properties and Object stay null until
        /// SetProperties is called.
        /// </summary>
        public IO_CenterBase()
            : base(null, null)
        {
        }

        /// <summary>
        /// Свойства
        /// </summary>
        public IO_Properties Properties { get; private set; }

        /// <summary>
        /// Родитель
        /// </summary>
        public InputOutput IOP
        {
            get { return Parent as InputOutput; }
        }

        public bool Active
        {
            // Requires a parent InputOutput. The centre index is derived from this wrapper, so
            // Parent must be set before use.
            get { return IOP.GetActive(this.IndexCenter()); }
            set { IOP.SetActive(this.IndexCenter(), value); }
        }

        /// <summary>
        /// Адрес МЭК
        /// </summary>
        public IPropertyBase AddressIECProperty
        {
            get { return IOP.AddressByNumber(this.IndexCenter()); }
        }

        /// <summary>
        /// Адрес МЭК
        /// </summary>
        public int AddressIEC
        {
            get
            {
                return AddressIECProperty.Get(0);
            }
            set
            {
                AddressIECProperty.Set(value);
                RaisePropertyChanged("AddressIEC");
            }
        }

        /// <summary>
        /// Создает и заменяет свойства и устанавливает объект
        /// </summary>
        /// <param name="inputOutput">Объект, устанавливаемый</param>
        internal void SetProperties(IObjectBase inputOutput)
        {
            // Properties are replaced before the object is swapped, so both point at the same
            // address-space object afterwards.
            Properties = new IO_Properties(inputOutput);
            SetObject(inputOutput);
        }

    }
}
