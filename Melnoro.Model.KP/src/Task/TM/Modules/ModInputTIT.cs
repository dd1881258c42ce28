/*
 * Holds the settings of measuring inputs that take a scaled numeric value. CenterInputTIT keeps
 * only the coefficient, deviation and four thresholds for a center IED input, while ModInputTIT
 * wraps a module input with the full set of measuring settings in its object's Properties.
 * ModInputTIT's constructor picks the identifier's module kind from the parent type, sets the pin
 * type and resets the thresholds. SetSensorInput then copies values from a Sensor, skipping NaN
 * fields, and derives Inaccuracy from the sensor's discrete inaccuracy and range. Setters write
 * through and raise a notification named after the property, except the two OPC binding
 * properties, which raise none.
 */
using System;
using System.Collections.Generic;
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    /// <summary>
    /// Its parameterless constructor passes a null module and object to the base. When unset,
    /// Coefficient reads 1.0 and the other values read 0.0.
    /// </summary>
    public class CenterInputTIT : IO_CenterIED
    {
        // пустой конструктор
        public CenterInputTIT() : base(null, null) { }
        /// <summary>
        /// Read as a double here, whereas ModInputTIT reads the same Deviation property as an int.
        /// </summary>
        public double Deviation
        {
            get { return Properties.Deviation.Get(0.0); }
            set
            {
                Properties.Deviation.Set(value);
                RaisePropertyChanged("Deviation");
            }
        }

        public double Coefficient
        {
            get { return Properties.Coefficient.Get(1.0); }
            set
            {
                Properties.Coefficient.Set(value);
                RaisePropertyChanged("Coefficient");
            }
        }

        public double Threshold1
        {
            get { return Properties.Threshold1.Get(0.0); }
            set
            {
                Properties.Threshold1.Set(value);
                RaisePropertyChanged("Threshold1");
            }
        }

        public double Threshold2
        {
            get { return Properties.Threshold2.Get(0.0); }
            set
            {
                Properties.Threshold2.Set(value);
                RaisePropertyChanged("Threshold2");
            }
        }

        public double Threshold3
        {
            get { return Properties.Threshold3.Get(0.0); }
            set
            {
                Properties.Threshold3.Set(value);
                RaisePropertyChanged("Threshold3");
            }
        }

        public double Threshold4
        {
            get { return Properties.Threshold4.Get(0.0); }
            set
            {
                Properties.Threshold4.Set(value);
                RaisePropertyChanged("Threshold4");
            }
        }
    }

    public class ModInputTIT : InputOutputPU8<CenterInputTIT>
    {
        /// <summary>
        /// The value SetSensorInput writes to Inaccuracy when the sensor gives no positive
        /// inaccuracy or the range is not positive.
        /// </summary>
        private const int InaccuracyDontUse = 0;

        internal ModInputTIT([NotNull] ModuleBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // A ModuleUSO parent marks the identifier as ModuleUSO, and any other parent marks it
            // as ModuleTIT. The second argument starts at 0, and SetToiInputZeroNumber then
            // applies the InputTIT pin type.
            Toi.Set(
                Parent is ModuleUSO ? ObjId.EModule.ModuleUSO : ObjId.EModule.ModuleTIT,
                (short)0);
            SetToiInputZeroNumber(ObjId.ETypePin.InputTIT);
            // Runs on every construction, so threshold values already stored on the object are
            // replaced by null whenever a wrapper is built.
            InitValues();
        }
        public double Threshold1
        {
            get { return Properties.Threshold1.Get(0.0); }
            set
            {
                Properties.Threshold1.Set(value);
                RaisePropertyChanged("Threshold1");
            }
        }

        public double Threshold2
        {
            get { return Properties.Threshold2.Get(0.0); }
            set
            {
                Properties.Threshold2.Set(value);
                RaisePropertyChanged("Threshold2");
            }
        }

        public double Threshold3
        {
            get { return Properties.Threshold3.Get(0.0); }
            set
            {
                Properties.Threshold3.Set(value);
                RaisePropertyChanged("Threshold3");
            }
        }

        public double Threshold4
        {
            get { return Properties.Threshold4.Get(0.0); }
            set
            {
                Properties.Threshold4.Set(value);
                RaisePropertyChanged("Threshold4");
            }
        }

        public int FilterTime
        {
            get { return Properties.FilterTime.Get(0); }
            set
            {
                Properties.FilterTime.Set(value);
                RaisePropertyChanged("FilterTime");
            }
        }

        public int Deviation
        {
            get { return Properties.Deviation.Get(0); }
            set
            {
                Properties.Deviation.Set(value);
                RaisePropertyChanged("Deviation");
            }
        }

        public int TimeSuppressionThreshold
        {
            get { return Properties.TimeSuppressionThreshold.Get(0); }
            set
            {
                Properties.TimeSuppressionThreshold.Set(value);
                RaisePropertyChanged("TimeSuppressionThreshold");
            }
        }

        public int TimeSuppressionOfRejection
        {
            get { return Properties.TimeSuppressionOfRejection.Get(0); }
            set
            {
                Properties.TimeSuppressionOfRejection.Set(value);
                RaisePropertyChanged("TimeSuppressionOfRejection");
            }
        }

        public int PeriodPollingTIT
        {
            // Stored on the parent module's object rather than on this input's, so all inputs of
            // one module share a single polling period. It reads 1 when unset.
            get { return Parent.Object.Get(Properties.PeriodPollingTIT, 1); }
            set
            {
                Parent.Object.Set(Properties.PeriodPollingTIT, value);
                RaisePropertyChanged("PeriodPollingTIT");
            }
        }

        public int AveragingTime
        {
            get { return Properties.AveragingTime.Get(0); }
            set
            {
                Properties.AveragingTime.Set(value);
                RaisePropertyChanged("AveragingTime");
            }
        }

        public int Inaccuracy
        {
            get { return Properties.Inaccuracy.Get(0); }
            set
            {
                Properties.Inaccuracy.Set(value);
                RaisePropertyChanged("Inaccuracy");
            }
        }

        public int PeriodMeasure
        {
            get { return Properties.PeriodMeasure.Get(0); }
            set
            {
                Properties.PeriodMeasure.Set(value);
                RaisePropertyChanged("PeriodMeasure");
            }
        }

        public PriorityQueueQnx PriorityQueue
        {
            // Reads P2 when unset, unlike ModInputDTS and ModOutputTU, which fall back to the
            // enum's default value.
            get { return Properties.PriorityQueue.Get(PriorityQueueQnx.P2); }
            set
            {
                Properties.PriorityQueue.Set(value);
                RaisePropertyChanged("PriorityQueue");
            }
        }
        public ESensor OutputRangeOfSensor
        {
            get { return Properties.OutputRangeOfSensor.Get(default(ESensor)); }
            set
            {
                Properties.OutputRangeOfSensor.Set(value);
                RaisePropertyChanged("OutputRangeOfSensor");
            }
        }

        public double Coefficient
        {
            get { return Properties.Coefficient.Get(1.0); }
            set
            {
                Properties.Coefficient.Set(value);
                RaisePropertyChanged("Coefficient");
            }
        }
        public double MinimumInput
        {
            // Reconciles the stored pair so the minimum never exceeds the maximum: a stored
            // minimum of 7 and maximum of 5 read back as MinimumInput 5 and MaximumInput 7. Unset
            // values read 0.0 and 5.0.
            get { return Math.Min(Properties.MinimumInput.Get(0.0), Properties.MaximumInput.Get(5.0)); }
            set
            {
                // Stored unchecked. Ordering against MaximumInput happens only in the two getters.
                Properties.MinimumInput.Set(value);
                RaisePropertyChanged("MinimumInput");
            }
        }

        public double MaximumInput
        {
            get { return Math.Max(Properties.MaximumInput.Get(5.0), Properties.MinimumInput.Get(0.0)); }
            set
            {
                Properties.MaximumInput.Set(value);
                RaisePropertyChanged("MaximumInput");
            }
        }

        public bool TransformationEU
        {
            get { return Properties.TransformationEU.Get(false); }
            set
            {
                Properties.TransformationEU.Set(value);
                RaisePropertyChanged("TransformationEU");
            }
        }

        // параметры привязки к объектам OPC
        public int InversionOPC
        {
            // Reads -1 when unset. Neither this setter nor CoefficientOPC's raises a change
            // notification.
            get { return Properties.InversionOPC.Get(-1); }
            set { Properties.InversionOPC.Set(value); }
        }

        public string CoefficientOPC
        {
            // Backed by the CoefficientString property, which is separate from the numeric
            // Coefficient.
            get { return Properties.CoefficientString.Get(string.Empty); }
            set { Properties.CoefficientString.Set(value); }
        }

        /// <summary>
        /// Copies settings from sensor and leaves a field unchanged when the sensor's value is NaN,
        /// or blank in the case of MeasureUnit. A null sensor changes nothing, and xMaxRangeSensor
        /// serves as the divisor in the inaccuracy scaling below.
        /// </summary>
        public void SetSensorInput(Sensor sensor, int xMaxRangeSensor)
        {
            if (sensor != null)
            {
                if (!string.IsNullOrWhiteSpace(sensor.MeasureUnit)) MeasureUnit = sensor.MeasureUnit;
                // Copied unconditionally, unlike the neighbouring fields.
                TransformationEU = sensor.TransformationEU;
                if (!double.IsNaN(sensor.Coefficient)) Coefficient = sensor.Coefficient;
                // The minimum is written before the maximum with no check between them; the
                // getters reconcile an inverted pair.
                if (!double.IsNaN(sensor.MinimumInput)) MinimumInput = sensor.MinimumInput;
                if (!double.IsNaN(sensor.MaximumInput)) MaximumInput = sensor.MaximumInput;
                if (!double.IsNaN(sensor.TH1)) Threshold1 = sensor.TH1;
                if (!double.IsNaN(sensor.TH2)) Threshold2 = sensor.TH2;
                if (!double.IsNaN(sensor.TH3)) Threshold3 = sensor.TH3;
                if (!double.IsNaN(sensor.TH4)) Threshold4 = sensor.TH4;

                // A negative sensor type leaves both OutputRangeOfSensor and Inaccuracy as they
                // were.
                if ((int)sensor.Type >= 0)
                {
                    OutputRangeOfSensor = sensor.Type;
                    // Requires a positive inaccuracy and a positive range, which also keeps the
                    // divisor below from being zero.
                    if (!double.IsNaN(sensor.InaccuracyDiscrete) && xMaxRangeSensor > 0 &&
                        sensor.InaccuracyDiscrete > 0.0)
                    {
                        // Adds 0.5, scales by 1000, divides by the range and truncates. An
                        // inaccuracy of 2.0 with range 100 gives (2.5*1000)/100 = 25, while 0.1
                        // with range 4000 gives 600/4000 = 0.15, which truncates to 0.
                        Inaccuracy = (int)(((sensor.InaccuracyDiscrete + 0.5) * 1000) / xMaxRangeSensor);
                    }
                    else
                    {
                        // Also reached when the range is zero or negative, so such a range stores
                        // 0 rather than being used as a divisor.
                        Inaccuracy = InaccuracyDontUse;
                    }
                }
            }

        }

        /// <summary>
        ///     Установить по умолчанию параметры
        /// </summary>
        private void InitValues()
        {
            Properties.Threshold1.Set(null);
            Properties.Threshold2.Set(null);
            Properties.Threshold3.Set(null);
            Properties.Threshold4.Set(null);
        }
        public override ObjId.TOI GetToi()
        {
            // Stamps the device number into the stored Toi on every call. Device must be set, or
            // the access throws NullReferenceException.
            Toi.SetDevnum(Device.Devnum);
            return Toi;
        }
    }
}
