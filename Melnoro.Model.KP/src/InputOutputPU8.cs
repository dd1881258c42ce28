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
    /// <summary>
    /// Класс от которого наследуемый вход или выход
    /// </summary>
    /// <typeparam name="T">
    /// Представляет IO_CenterBase
    /// </typeparam>
    public abstract class InputOutputPU8<T> : InputOutput where T : IO_CenterBase, new()
    {
        /// <summary>
        /// Максимальное количество центров
        /// </summary>
        private const int MaxCenters = 8;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="device">Устройство, к которому относиться</param>
        /// <param name="inputOutput">MelnoroObject устройства</param>
        internal InputOutputPU8(Device device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            // The slots must exist before UpdatePUData, because CreatePU fills them. There is one
            // slot per centre, indexed 0..7.
            CIO = new object[MaxCenters];
            UpdatePUData(base.UniqueSets);
        }
        /// <summary>
        /// Стандартные уставки
        /// </summary>
        public T[] PUMain
        {
            get
            {
                // Only centre numbers in 0..7 are used. A slot that is still empty yields a null
                // entry in the array.
                return UniqueSets
                    ? (ExtensionsModel.GetNumbersCenters(Centers.OfType<Channels.ChannelPU>(), false)
                        .Where(n => n >= 0 && n < MaxCenters)
                        .Select<int, T>(number => CIO[number] as T).ToArray())
                    : new T[0];
            }
        }

        /// <summary>
        /// Стандартные уставки
        /// </summary>
        public T this[short indexCenter]
        {
            get
            {
                // Index -1 is used by callers to mean "no centre", and DefaultForSelectedPUUpdated
                // handles that before calling here.
                return indexCenter < MaxCenters
                           ? CIO[indexCenter] as T
                           : default(T);
            }
        }

        /// <summary>
        /// Устанавливает обновление на всех центрах уставок или нет
        /// </summary>
        /// <value>
        /// Устанавливаемое значение
        /// </value>
        /// <returns>
        /// Значение
        /// </returns>
        public override bool UniqueSets
        {
            get
            {
                return base.UniqueSets;
            }

            set
            {
                // Turning unique sets on rebuilds all eight per-centre objects. Turning them off
                // drops the wrappers and deletes their child objects from the address space.
                UpdatePUData(value);
                RaisePropertyChanged("UniqueSets");
                RaisePropertyChanged("PUMain");
            }
        }

        public override bool DefaultForSelectedPUUpdated(string property, short indexCenter = -1)
        {
            // Both the plain and the "Pu" suffixed property names map to the same per-centre
            // property.
            var nameProp = property.NameProperty();
            var baseReturn = base.DefaultForSelectedPUUpdated(nameProp, indexCenter); 
            bool result = false;
            // Per-centre defaults are applied only when a centre index is given and that centre's
            // wrapper exists.
            var pu = indexCenter < 0 ? default(T) : this[indexCenter];
            if (pu != null)
            {
                switch (nameProp)
                {
                    case "MeasurementID":
                        pu.Properties.MeasurementID.SetDefault();
                        break;
                    case "Threshold1":
                    case "Threshold1Pu":
                        pu.Properties.Threshold1.Set(null);
                        break;
                    case "Threshold2":
                    case "Threshold2Pu":
                        pu.Properties.Threshold2.Set(null);
                        break;
                    case "Threshold3":
                    case "Threshold3Pu":
                        pu.Properties.Threshold3.Set(null);
                        break;
                    case "Threshold4":
                    case "Threshold4Pu":
                        pu.Properties.Threshold4.Set(null);
                        break;
                    case "Active":
                        pu.Active = false;
                        break;
                    case "AddressIEC":
                    case "AddressPu":
                        // The address default is computed per centre, not taken from a fixed
                        // property default.
                        pu.AddressIEC = this.GetIoaCommonDefault(indexCenter);
                        break;
                    case "Deviation":
                    case "DeviationPu":
                        pu.Properties.Deviation.SetDefault();
                        break;
                    case "CoefficientPu":
                    case "Coefficient":
                        pu.Properties.Coefficient.SetDefault();
                        break;
                    case "Inversion":
                        pu.Properties.Inversion.SetDefault();
                        break;
                    case "PeriodMeasure":
                    case "PeriodMeasurePu":
                        pu.Properties.PeriodMeasure.SetDefault();
                        break;
                    case "ApertValPu":
                    case "ApertVal":
                        pu.Properties.ApertVal.SetDefault();
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return baseReturn || result;
        }

        /// <summary>
        /// Инициализация пороговых значений для Pu
        /// </summary>
        private void InitPU()
        {
            for (short i = 0; i < MaxCenters; i++)
            {
                var pu = this[i];
                // A wrapper can exist with Properties still null (see the parameterless
                // constructor), hence the null checks before clearing thresholds.
                if (pu != null &&
                    pu.Properties?.Threshold1 != null)
                {
                    pu.Properties.Threshold1.Set(null);
                }
                if (pu != null && 
                    pu.Properties?.Threshold2 != null)
                {
                    pu.Properties.Threshold2.Set(null);
                }
                if (pu != null && 
                    pu.Properties?.Threshold3 != null)
                {
                    pu.Properties.Threshold3.Set(null);
                }
                if (pu != null && 
                    pu.Properties?.Threshold4 != null)
                {
                    pu.Properties.Threshold4.Set(null);
                }
                if (pu != null && pu.Properties?.ApertVal != null)
                {
                    pu.Properties.ApertVal.Set(null);
                }
            }
        }

        private void UpdatePUData(bool needToCreateCentersTMData)
        {
            if (needToCreateCentersTMData == true)
            {
                CreatePU();
            }
            else
            {
                DeletePU();
            }
        }
        
        private void DeletePU()
        {
            for (int i = 0; i < MaxCenters; i++)
            {
                CIO[i] = null;
            }
            // ToArray takes a snapshot, because removing objects changes the children being
            // enumerated.
            var res = Object.ChildrenWithTag(TagID.Pu).ToArray();
            foreach (var pu in res)
            {
                RemoveObject(pu);
            }
        }
        
        private void CreatePU()
        {
            for(int i = 0; i < MaxCenters; i++)
            {
                // Parent is set before SetProperties, so the wrapper can reach its input or output
                // as soon as its object is attached.
                var pu = new T { Parent = this };
                pu.SetProperties(ObjectSetsPU(i));
                CIO[i] = pu;
            }
            InitPU();
        }

        private IObjectBase ObjectSetsPU(int indexCenter)
        {
            IObjectDefinition child = null;
            var obj = CenterObject(indexCenter, out child);
            if(obj == null)
            {
                // Centre objects are positioned 1-based, so centre 0 is added at position 1. The
                // existing one is reused if found.
                obj = RightLogicObject.AddObject(Object, child, indexCenter + 1);
            }
            return obj;
        }
    }
}
