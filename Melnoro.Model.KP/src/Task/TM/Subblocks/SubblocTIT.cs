/*
 * Models a TIT analog subblock whose hardware modification decides which properties exist and how
 * many inputs it has. Choosing the TIT modification fixes the reported version at 52, hides the
 * version property, limits the inputs to numbers 1 to 24 and clears the inputs' range lists. Other
 * modifications keep a stored version that enables ModeSend from 72. Property-changed handlers
 * hooked up in the constructor keep inputs and UI bindings in step when the modification or
 * version property changes.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.TM;

namespace Melnoro.Model.KP.Task.TM.Subblocks
{
	public class SubblocTIT : SubblocBase
	{
		protected internal SubblocTIT(Controller controller, IObjectBase module) : base(controller, module)
		{
			ModificationProp.Changed += ModificationOnChanged;
			Object[PropertyType.VersionTIT].Changed += VersionOnChanged;
		}

        public byte Version
        {
            // Reports 52 for the TIT modification. Otherwise it reads the stored version, which
            // defaults to 65.
            get { return Modification == TITModification.TIT ? (byte)52 : (byte)VersionProperty.Get(65); }
            set
            {
                // Values up to 53 select the TIT modification. A higher value moves a TIT subblock
                // to TIT2_20.
                if (value <= 53)
                {
                    Modification = TITModification.TIT;
                }
                else if (Modification == TITModification.TIT)
                {
                    Modification = TITModification.TIT2_20;
                }

                int version;
                // The stored version is one of 70, 71, 72 or 73. For example, 65 is stored as 70
                // and 90 as 73.
                if (value >= 73)
                {
                    version = 73;
                }
                else if (value == 72)
                {
                    version = 72;
                }
                else if (value == 71)
                {
                    version = 71;
                }
                else
                {
                    version = 70;
                }
                VersionProperty.Set(version);
            }
        }

        /// <summary>
        /// Null for the TIT modification, which has no version setting. VersionVisibility depends
        /// on this.
        /// </summary>
        public IPropertyBase VersionProperty => this.Modification == TITModification.TIT ? (IPropertyBase) null : this.Object[PropertyType.VersionTIT];

        /// <summary>
        /// Null below version 72, so send-mode settings exist only from version 72 on.
        /// </summary>
        public IPropertyBase ModeSend => this.Version < (byte)72 ? (IPropertyBase) null : this.Object[PropertyType.MODE_SEND];

        public bool VersionVisibility => this.VersionProperty != null;

        public string Information
        {
            // Returns a fixed capability text chosen by the modification, and then by version from
            // 72 and 73 upward.
            get
            {
	            if (Modification == TITModification.TIT)
	            {
		            return "24 входа, 4 порога, 2 тайм-аута, все каналы по событию";
	            }
	            if (Version >= 73) return "48 входов, 4 порога, 4 тайм-аута, события по каналам";
	            else if (Version >= 72) return "48 входов, 4 порога, 2 тайм-аута, события по каналам";
	            return "48 входов, 4 порога, 2 тайм-аута, все каналы по событию";
            }
        }

        public uint PeriodMeasure
        {
            set
            {
                this.PeriodMeasureProp.Set((object)value);
            }
            get
            {
                return this.PeriodMeasureProp.Get(0U);
            }
        }

        public IPropertyBase PeriodMeasureProp => this.Object[PropertyType.PeriodMeasure];

        public TITModification Modification
        {
            set
            {
                this.ModificationProp.Set((object)value);
            }
            get
            {
                // Reads TIT2_20 when the modification has never been set.
                return this.ModificationProp.Get(TITModification.TIT2_20);
            }
        }

        public IPropertyBase ModificationProp => this.Object[PropertyType.TIT_Modification];

        public IEnumerable<SubInputTIT> AnalogInputs()
        {
            return this.InputOutputs<SubInputTIT>();
        }

        public SubInputTIT AnalogInputByNumber(int number)
        {
            return this.InputByNumber<SubInputTIT>(number);
        }

        public override IEnumerable<T> InputOutputs<T>()
        {
            var inputs = Children.OfType<T>();
            // Only SubInputTIT lists are filtered: under the TIT modification inputs numbered
            // above 24 are left out, while other child types pass unchanged.
            if (Modification == TITModification.TIT && typeof(T) == typeof(SubInputTIT))
            {
                return inputs.Where(i => ((SubInputTIT) (object) i).Number <= 24);
            }

            return inputs;
        }

        public IPropertyDefinition OutputRangeOfSensor()
        {
            // Only the TIT2_5 modification uses the OutputRangeOfSensorTIT20 definition. Every
            // other modification uses the general OutputRangeOfSensor definition.
            var tit = Modification == TITModification.TIT2_5;
            return Object.PropertyStaticByType(tit ? PropertyType.OutputRangeOfSensorTIT20 : PropertyType.OutputRangeOfSensor);
        }

        public void ModificationChange()
        {
            var ranges = OutputRangeOfSensor().Ranges;
            foreach (var sti in AnalogInputs())
            {
                // Inputs under the TIT modification get a null range list instead of the computed
                // ranges.
                sti.Properties.OutputRangeOfSensor.Ranges = Modification == TITModification.TIT ? null : ranges;
            }
        }

        private void VersionOnChanged(object sender, PropertyBaseChangedEventArg args)
        {
            RaisePropertyChanged("Information");
			RaisePropertyChanged("ModeSend");
        }

        private void ModificationOnChanged(object sender, PropertyBaseChangedEventArg args)
        {
            // Runs only when the value actually changed, so setting the same modification again
            // does not reset the inputs' range lists.
            if (args.ValueChanged)
            {
                ModificationChange();
                RaisePropertyChanged("VersionProperty");
                RaisePropertyChanged("VersionVisibility");
                RaisePropertyChanged("Information");
            }
        }
	}
}
