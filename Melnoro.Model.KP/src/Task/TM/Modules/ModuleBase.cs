/*
 * Base for a controller's modules. It builds display names from the object definition and module
 * number, and it exposes the manual-data flag, device address and selected interface as properties
 * of the underlying object. It also lists its child inputs/outputs and states. InputOutputs hides
 * ModInputDTS children while manual data is on, and a change of interface is pushed to every
 * linked agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using JetBrains.Annotations;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    /// <summary>
    ///     Базовый класс модуля
    /// </summary>
    public class ModuleBase : Device
    {
        internal ModuleBase([NotNull] Controller controller, [NotNull] IObjectBase module) : base(controller, module)
        {
            // Copies the definition's name onto the object when the wrapper is built, overwriting
            // any name the object held.
            Object.Name = Object.Definition.Name;
        }

        public override string Name
        {
            get { return FnController.NameDeviceWithNumber(Object.Definition.Name, Number); }
            // Assignments are ignored; the name is always rebuilt from the definition name and
            // Number, and NameView below likewise ignores assignments.
            set { }
        }

        public override string NameView
        {
            get { return FnController.NameDevice(Name, DeviceAddressProperty); }
            set { }
        }

        /// <summary>
        ///     Использование ручного ввода
        /// </summary>
        public virtual bool ManualData
        {
            get { return ManualDataProperty.Get(false); }
            set { ManualDataProperty.Set(value); }
        }

        public IPropertyBase ManualDataProperty
        {
            get { return Object[PropertyType.ManualData]; }
        }

        /// <summary>
        ///     Адрес устройства
        /// </summary>
        public byte DeviceAddress
        {
            get
            {
                return DeviceAddressProperty.Get((byte)0);
            }
            set { DeviceAddressProperty.Set(value); }
        }

        /// <summary>
        /// Номер модуля
        /// </summary>
        public override short Devnum
        {
            // Derived from Number through ExtensionsModel.DecPlusValue and narrowed by a cast to
            // short.
            get { return (short)ExtensionsModel.DecPlusValue(Number); }
        }

        public override string ToString()
        {
            return NameView + " " + SelectInterface.ToString();
        }


        public override IEnumerable<T> InputOutputs<T>()
        {
            var factListRow = Children.OfType<T>();
            // A sequence that IsNullOrEmpty reports is returned unfiltered. Otherwise ModInputDTS
            // children are dropped while ManualData is true, and every other type passes through.
            // With ManualData on, two ModInputDTS and three other T children yield the three.
            // Because Where is deferred, ManualData is read when the caller enumerates, not when
            // this method is called.
            if (factListRow.IsNullOrEmpty())
                return factListRow;
            return factListRow.Where(x => (x is ModInputDTS && !ManualData ) || !(x is ModInputDTS));

        }

        public KP_Interface SelectInterface
        {
            get { return SelectInterfaceProperty.Get(default(KP_Interface)); }
            set
            {
                // Returns early on an unchanged value, so agents are updated only on a real
                // change.
                if (SelectInterface == value)
                    return;

                SelectInterfaceProperty.Set(value);
                // The foreach casts each linked agent to AgentDevice, so every linked agent must
                // be one; each receives the new interface.
                foreach (AgentDevice a in LinkedAgents)
                    a.SelectInterface = value;
            }
        }

        public IPropertyBase SelectInterfaceProperty
        {
            get { return Object[PropertyType.pSelectInterface]; }
        }

        /// <summary>
        ///     Получить список состояний устройства
        /// </summary>
        public IEnumerable<DevState> States()
        {
            return Children.OfType<DevState>();
        }

        public DevState StateByNumber(int number, ObjId.EOType type)
        {
            // Returns the first state whose pin number and type both match, or null.
            return States().FirstOrDefault(p => p.Pinnum == number && p.NumType == type);
        }
    }
}
