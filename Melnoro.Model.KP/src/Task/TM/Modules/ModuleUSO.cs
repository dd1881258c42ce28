/*
 * Wraps a USO module that combines TS inputs, TU outputs and states, DTS inputs and TIT analog
 * inputs, all found among its children. Besides these lookups, it keeps the sensor output range
 * list of every analog input in step with the Modification property. The constructor subscribes to
 * Modification changes and to changes in the child collection, then applies the current value
 * once. Each of these three triggers calls SetRanges, which rewrites the ranges on all analog
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Grid;
using Melnoro.Common.Maths;

namespace Melnoro.Model.KP.Task.TM.Modules {
    public class ModuleUSO : ModuleBase {
        protected internal ModuleUSO(Controller controller, IObjectBase module)
            : base(controller, module) {
            ((IPropertyBaseEvents)Modification).Changed += ModificationOnChanged;
            Children.CollectionChanged += ChildrenOnCollectionChanged;
            SetRanges(Modification.Value);
        }

        /// <summary>
        /// Reapplies ranges to all analog inputs whenever children are added or removed, so a newly
        /// added input gets the same ranges as the rest.
        /// </summary>
        private void ChildrenOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            SetRanges(Modification.Value);
        }

        public IPropertyBase Modification {
            get { return Object[PropertyType.PropModulUSOModification]; }
        }

        public IPropertyBase PollingPeriodTIT {
            get { return Object[PropertyType.PropModulTITPollingPeriodTIT]; }
        }

        public IPropertyBase PollingPeriodTS {
            get { return Object[PropertyType.PropModulTSPollingPeriodTS]; }
        }

        public IPropertyBase PollingPeriodTU {
            get { return Object[PropertyType.PropModulTUPollingPeriodTU]; }
        }

        /// <summary>
        /// The setter only writes the property; no change notification is raised here.
        /// </summary>
        public Boolean ControlWorkTU {
            get { return ControlWorkTUProperty.Get(false); }
            set { ControlWorkTUProperty.Set(value); }
        }

        public IPropertyBase ControlWorkTUProperty {
            get { return Object[PropertyType.PropModulTUControlWorkTU]; }
        }

        public IEnumerable<ModInputTS> InputsTS() {
            return Children.OfType<ModInputTS>();
        }

        public IEnumerable<ModStateTU> StatesTU() {
            return Children.OfType<ModStateTU>();
        }

        public IEnumerable<ModOutputTU> OutputsTU() {
            return Children.OfType<ModOutputTU>();
        }

        public IEnumerable<ModInputTIT> AnalogInputs() {
            return Children.OfType<ModInputTIT>();
        }

        public ModInputTIT AnalogInputByNumber(int number) {
            return InputByNumber<ModInputTIT>(number);
        }

        public ModInputTS InputsTSByNumber(int number) {
            return InputByNumber<ModInputTS>(number);
        }

        public ModOutputTU OutputTUByNumber(int number) {
            return InputByNumber<ModOutputTU>(number);
        }

        public IEnumerable<ModInputDTS> InputsTS3() {
            return Children.OfType<ModInputDTS>();
        }

        public ModStateTU StateTUByNumber(int number) {
            return InputByNumber<ModStateTU>(number);
        }

        private void ModificationOnChanged(object sender, PropertyBaseChangedEventArg args) {
            SetRanges(args.NewValue);
        }
        /// <summary>
        /// Compares with a boxed uint 20. When Modification is exactly 20u, every analog input's
        /// Ranges is set to null; otherwise it is set to the static range list of the sensor output
        /// range property type. A boxed int 20 would not match, and newValue must not be null
        /// because Equals is called on it.
        /// </summary>
        private void SetRanges(object newValue) {
            var ranges = Object.PropertyStaticByType(PropertyType.PropModInputTITOutputRangeOfSensor).Ranges;

            foreach (var input in AnalogInputs()) {
                input.Properties.OutputRangeOfSensor.Ranges = newValue.Equals(20u) ? null : ranges;
            }
        }
    }
}
