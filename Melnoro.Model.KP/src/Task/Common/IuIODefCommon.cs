using System;
using System.Collections.Generic;
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Task.IU;

namespace Melnoro.Model.KP.Task.Common
{
    /// <summary>
    /// Common signal, either built automatically from a template or added by hand with a fixed TOI,
    /// name and pin count.
    /// </summary>
    public class IuIODefCommon : IuIOBase
    {
        private readonly string _name;
        private readonly string _measureUnit;
        private readonly int _countPins;
        private readonly Func<short> _getterDevnum;

        /// <summary>
        /// Конструктор при автоматическом обогащении всех входов устройства сигналами общего вида (КЭА, ЭК и тп) для отображения их в мнемошеме. 
        /// Такие входы находятся в списке: IOObjectFactory.CommonPropertysEnergy и являются шаблонами для создания объектов типа базы. 
        /// </summary>
        internal IuIODefCommon([NotNull] Device device, [NotNull] IObjectBase inputOutput)
            : base(device, inputOutput, true)
        {
        }

        /// <summary>
        /// Конструктор при ручном добавлении входа устройству. 
        /// Специфическое свойства объекта из справочника Template.device.inside.deviceio.device_impulse.input_device_impulse.
        /// </summary>
        /// <param name="parentDevice">Устройство к которому подключается вход</param>
        /// <param name="getterDevnum">Функция для получения Devnum по типу устройства</param>
        /// <param name="name">Наименование устройства,если разделено через '|' первая часть - имя, вторая - единица измерения</param>
        /// <param name="toi">Однозначный идентификатор</param>
        /// <param name="countPins">Количество сигналов, которое находится в паке</param>
        public IuIODefCommon([NotNull] Device parentDevice, Func<short> getterDevnum, string name, TOI toi, int countPins = 1)
            : base(parentDevice, parentDevice.Object, false)
        {    
            // For example, "Energy|kWh" gives the name "Energy" and the unit "kWh". Without '|'
            // the unit is null.
            var pos = name.IndexOf('|');
            _name = pos >= 0 ? name.Substring(0, pos) : name;
            _measureUnit = pos >= 0 ? name.Substring(pos + 1) : null;
            Toi = toi;                     
            _countPins = countPins;
            _getterDevnum = getterDevnum;            
        }

        public override IEnumerable<TypeServer> SupportedCenterTypes()
        {
            return new List<TypeServer> { TypeServer.CETC };
        }

        #region  IModelForPropertyEditor
        public override string Name
        {
            // For hand-added signals the name is fixed, and the setter ignores values.
            get { return AutoTOI ? base.Name : _name; }
            set { }
        }

        public override string Description
        {
            get { return base.Description; }
            set { if (AutoTOI) base.Description = value; }
        }

        public override string MeasureUnit
        {
            get { return AutoTOI ? base.MeasureUnit : _measureUnit; }
            set { }
        }

        #endregion

        #region IO
        public override IPropertyBase AddressByNumber(int indexCenter)
        {
            if (AutoTOI) return base.AddressByNumber(indexCenter);

            // Only signals on the central board have an address property. Other modules get null.
            return Toi.Module == EModule.IED ? Object[PropertyType.StartAddressTIT] : null;
        }

        public override TOI GetToi()
        {
            if (AutoTOI) return base.GetToi();

            // The device number is fetched on every call, with 0 when there is no getter.
            Toi.SetDevnum(_getterDevnum?.Invoke() ?? 0);           
            Toi.SetPinnum(Pinnum);
            return Toi;
        }

        public override int CapacityPins()
        {
            return AutoTOI ? base.CapacityPins() : _countPins;
        }
        #endregion
    }
}
