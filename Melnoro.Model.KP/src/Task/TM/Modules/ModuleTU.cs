/*
 * Wraps a TU module object that carries TS inputs as well as TU outputs and states, each found
 * among the module's children by type or by number through the base InputByNumber. It exposes the
 * TS and TU polling period properties and a ControlWorkTU flag whose setter writes the property
 * and then raises a property-change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    public class ModuleTU : ModuleBase
    {
        protected internal ModuleTU(Controller controller, IObjectBase module)
            : base(controller, module)
        {
        }


        /// <summary>
        /// Always false; the setter discards the value, so manual data cannot be turned on for this
        /// module type.
        /// </summary>
        public override bool ManualData { get { return false; } set { } }

        public IPropertyBase PollingPeriodTS
        {
            get { return Object[PropertyType.PropModulTSPollingPeriodTS]; }
        }

        public IPropertyBase PollingPeriodTU
        {
            get { return Object[PropertyType.PropModulTUPollingPeriodTU]; }
        }

        /// <summary>
        /// Reads false when unset. The notification uses the name ControlWorkTU, so listeners on
        /// this wrapper learn of the change.
        /// </summary>
        public bool ControlWorkTU
        {
            get { return ControlWorkTUProperty.Get(false); }
            set
            {
                ControlWorkTUProperty.Set(value);
                RaisePropertyChanged("ControlWorkTU");

            }
        }

        public IPropertyBase ControlWorkTUProperty
        {
            get { return Object[PropertyType.PropModulTUControlWorkTU]; }
        }

        public IEnumerable<ModInputTS> InputsTS()
        {
            return Children.OfType<ModInputTS>();
        }

        public IEnumerable<ModStateTU> StatesTU()
        {
            return Children.OfType<ModStateTU>();
        }

        public IEnumerable<ModOutputTU> OutputsTU()
        {
            return Children.OfType<ModOutputTU>();
        }

        public ModInputTS InputsTSByNumber(int number)
        {
            return InputByNumber<ModInputTS>(number);
        }
        
        public ModOutputTU OutputTUByNumber(int number)
        {
            return InputByNumber<ModOutputTU>(number);
        }

        public ModStateTU StateTUByNumber(int number)
        {
            return InputByNumber<ModStateTU>(number);
        }

	}
}
