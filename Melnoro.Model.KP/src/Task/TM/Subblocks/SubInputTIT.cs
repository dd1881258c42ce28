/*
 * Models one analog (TIT) input of a TIT subblock. It wraps the input's stored properties: four
 * thresholds, four timeouts with their threshold flags, scaling values and the sensor range, each
 * with a default. SetSensorInput copies a sensor description onto these properties and then
 * chooses a sensor range that fits the subblock's 20 mA or 5 mA range. The list of allowed sensor
 * ranges comes from the parent subblock at construction. SubblocTIT.ModificationChange replaces
 * that list later when the modification changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Grid;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.TM;
using Math = System.Math;

namespace Melnoro.Model.KP.Task.TM.Subblocks
{
	public class SubInputTIT : InputOutputPU8<IO_CenterBase>
	{
		internal SubInputTIT(SubblocBase module, IObjectBase inputOutput) : base(module, inputOutput)
		{
			// Copies the range list of the parent's current modification so the input offers only
			// ranges valid for it.
			Properties.OutputRangeOfSensor.Ranges = Subbloc.OutputRangeOfSensor().Ranges;
			Toi.Set(EModule.SubblocTIT, (short)0);
			SetToiInputZeroNumber(ETypePin.TITt);
		}

		/// <summary>
		/// Returns null when the parent is not a SubblocTIT.
		/// </summary>
		public SubblocTIT Subbloc => Parent as SubblocTIT;

		public double Deviation
		{
			get => Properties.Deviation.Get(0.0);
			set
			{
				Properties.Deviation.Set(value);
				RaisePropertyChanged("Deviation");
			}
		}

		public double Threshold1
		{
			get => Properties.Threshold1.Get(0.0);
			set
			{
				Properties.Threshold1.Set(value);
				RaisePropertyChanged("Threshold1");
			}
		}

		public double Threshold2
		{
			get => Properties.Threshold2.Get(0.0);
			set
			{
				Properties.Threshold2.Set(value);
				RaisePropertyChanged("Threshold2");
			}
		}

		public double Threshold3
		{
			get => Properties.Threshold3.Get(0.0);
			set
			{
				Properties.Threshold3.Set(value);
				RaisePropertyChanged("Threshold3");
			}
		}

		public double Threshold4
		{
			get => Properties.Threshold4.Get(0.0);
			set
			{
				Properties.Threshold4.Set(value);
				RaisePropertyChanged("Threshold4");
			}
		}

		public int Timeout1
		{
			get => Properties.Timeout1.Get(0);
			set
			{
				Properties.Timeout1.Set(value);
				RaisePropertyChanged("Timeout1");
			}
		}

		public int Timeout2
		{
			get => Properties.Timeout2.Get(0);
			set
			{
				Properties.Timeout2.Set(value);
				RaisePropertyChanged("Timeout2");
			}
		}

		public int Timeout3
		{
			get => Properties.Timeout3.Get(0);
			set
			{
				Properties.Timeout3.Set(value);
				RaisePropertyChanged("Timeout3");
			}
		}

		public int Timeout4
		{
			get => Properties.Timeout4.Get(0);
			set
			{
				Properties.Timeout4.Set(value);
				RaisePropertyChanged("Timeout4");
			}
		}

		public bool Timeout1Threshold
		{
			get => Properties.Timeout1Threshold.Get(false);
			set
			{
				Properties.Timeout1Threshold.Set(value);
				RaisePropertyChanged("Timeout1Threshold");
			}
		}

		public bool Timeout2Threshold
		{
			get => Properties.Timeout2Threshold.Get(false);
			set
			{
				Properties.Timeout2Threshold.Set(value);
				RaisePropertyChanged("Timeout2Threshold");
			}
		}

		public bool Timeout3Threshold
		{
			get => Properties.Timeout3Threshold.Get(false);
			set
			{
				Properties.Timeout3Threshold.Set(value);
				RaisePropertyChanged("Timeout3Threshold");
			}
		}

		public bool Timeout4Threshold
		{
			get => Properties.Timeout4Threshold.Get(false);
			set
			{
				Properties.Timeout4Threshold.Set(value);
				RaisePropertyChanged("Timeout4Threshold");
			}
		}

		public int Inaccuracy
		{
			get => Properties.Inaccuracy.Get(0);
			set
			{
				Properties.Inaccuracy.Set(value);
				RaisePropertyChanged("Inaccuracy");
			}
		}

		public ESensor OutputRangeOfSensor
		{
			get => Properties.OutputRangeOfSensor.Get(ESensor.Sensor4_20mA);
			set
			{
				Properties.OutputRangeOfSensor.Set(value);
				RaisePropertyChanged("OutputRangeOfSensor");
			}
		}

		public double Coefficient
		{
			get => Properties.Coefficient.Get(1.0);
			set
			{
				Properties.Coefficient.Set(value);
				RaisePropertyChanged("Coefficient");
			}
		}

		public double MinimumInput
		{
			// Returns the smaller of the two stored bounds, so bounds stored in reverse order
			// still read back in order. With Min 10 and Max 4 stored, this reads 4 and
			// MaximumInput reads 10. The defaults are 0 and 5.
			get => Math.Min(Properties.MinimumInput.Get(0.0), Properties.MaximumInput.Get(5.0));
			set
			{
				Properties.MinimumInput.Set(value);
				RaisePropertyChanged("MinimumInput");
			}
		}

		public double MaximumInput
		{
			get => Math.Max(Properties.MaximumInput.Get(5.0), Properties.MinimumInput.Get(0.0));
			set
			{
				Properties.MaximumInput.Set(value);
				RaisePropertyChanged("MaximumInput");
			}
		}

		public bool TransformationEU
		{
			get => Properties.TransformationEU.Get(false);
			set
			{
				Properties.TransformationEU.Set(value);
				RaisePropertyChanged("TransformationEU");
			}
		}

		/// <summary>
		/// Lets outside code refresh bindings on OutputRangeOfSensor after the list of allowed
		/// ranges has changed.
		/// </summary>
		public void RaiseOutputRangeOfSensor()
		{
			RaisePropertyChanged("OutputRangeOfSensor");
		}

		public int InversionOPC
		{
			// Reads -1 when unset. This property and CoefficientOPC raise no change notification.
			get => Properties.InversionOPC.Get(-1);
			set => Properties.InversionOPC.Set(value);
		}

		public string CoefficientOPC
		{
			get => Properties.CoefficientString.Get(string.Empty);
			set => Properties.CoefficientString.Set(value);
		}

		public bool OutputRange5mA()
		{
			// Compares the controller-side value of the sensor range with the string "5" to tell a
			// 5 mA range from any other.
			return Properties.OutputRangeOfSensor.GetValueController() == "5";
		}

		public override TOI GetToi()
		{
			Toi.SetDevnum(Device.Devnum);
			return Toi;
		}

		public void SetSensorInput(bool subblocRange20mA, Sensor sensor)
		{
			// Before a sensor type is read, the sensor is assumed to be the opposite kind from the
			// subblock, so the type-matching branch below cannot be taken without a type.
			var sensorRange20mA = !subblocRange20mA;
			if (sensor != null)
			{
				// Sensor fields act as optional overrides. A blank measure unit and NaN numbers
				// keep the current values, but TransformationEU is always copied.
				if (!string.IsNullOrWhiteSpace(sensor.MeasureUnit))
				{
					MeasureUnit = sensor.MeasureUnit;
				}
				TransformationEU = sensor.TransformationEU;
				if (!double.IsNaN(sensor.Coefficient))
				{
					Coefficient = sensor.Coefficient;
				}
				if (!double.IsNaN(sensor.MinimumInput))
				{
					MinimumInput = sensor.MinimumInput;
				}
				if (!double.IsNaN(sensor.MaximumInput))
				{
					MaximumInput = sensor.MaximumInput;
				}
				if (!double.IsNaN(sensor.TH1))
				{
					Threshold1 = sensor.TH1;
				}
				if (!double.IsNaN(sensor.TH2))
				{
					Threshold2 = sensor.TH2;
				}
				if (!double.IsNaN(sensor.TH3))
				{
					Threshold3 = sensor.TH3;
				}
				if (!double.IsNaN(sensor.TH4))
				{
					Threshold4 = sensor.TH4;
				}
				// A negative type means the sensor names no type. The four types listed are
				// treated as 5 mA-class sensors and all others as 20 mA-class.
				if (sensor.Type >= 0)
				{
					switch (sensor.Type)
					{
						case ESensor.Sensor0_5mA:
						case ESensor.Sensor_0040R:
						case ESensor.Sensor_0062R:
						case ESensor.Sensor_1005R:
							sensorRange20mA = false;
							break;
						default:
							sensorRange20mA = true;
							break;
					}
				}
			}

			// If the sensor type suits the subblock, it is used as is. Otherwise the current range
			// is corrected only when it is the wrong kind. For example, a 20 mA subblock given a
			// Sensor0_5mA sensor fails the match, and if its range is currently 5 mA it is set to
			// Sensor4_20mA.
			if (subblocRange20mA == sensorRange20mA && sensor.Type >= 0)
			{
				OutputRangeOfSensor = sensor.Type;
			}
			else if (subblocRange20mA && OutputRange5mA())
			{
				OutputRangeOfSensor = ESensor.Sensor4_20mA;
			}
			else if (!subblocRange20mA && !OutputRange5mA())
			{
				OutputRangeOfSensor = ESensor.Sensor0_5mA;
			}
		}
	}
}
