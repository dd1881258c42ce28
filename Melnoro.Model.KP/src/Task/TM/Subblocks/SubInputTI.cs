namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using Grid;

    using Melnoro.Function.KP;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.IKPBasis.TM;

    /// <summary>
    /// Разъем аналоговых входных устройств для БЭ ТИ.
    /// </summary>
    public class SubInputTI : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Конструктор Разъем аналоговых входных устройств для БЭ ТИ.
        /// </summary>
        /// <param name="module">Блок.</param>
        /// <param name="inputOutput">Разъем аналоговых входных устройств для БЭ ТИ</param>
        internal SubInputTI(SubblocBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // The module goes into the TOI before the zero-based input number is applied.
            this.Toi.Set(EModule.SubblocTI, (short)0);
            this.SetToiInputZeroNumber(ETypePin.NumberInputZeroAnalog);
        }

        /// <summary>
        /// Гет: получить тип значения сенсора.
        /// </summary>
        public ESensor OutputRangeOfSensor
        {
            // Always positive unipolar, whatever the settings.
            get { return ESensor.PositiveUnipolar; }
        }

        /// <summary>
        /// Гет: получить 1 порог.
        /// Сет: задать 1 порог.
        /// </summary>
        public double Threshold1
        {
            get
            {
                return this.Properties.Threshold1.Get(0.0);
            }

            set
            {
                this.Properties.Threshold1.Set(value);
                this.RaisePropertyChanged("Threshold1");
            }
        }

        /// <summary>
        /// Гет: получить 2 порог.
        /// Сет: задать 2 порог.
        /// </summary>
        public double Threshold2
        {
            get
            {
                return this.Properties.Threshold2.Get(0.0);
            }

            set
            {
                this.Properties.Threshold2.Set(value);
                this.RaisePropertyChanged("Threshold2");
            }
        }

        /// <summary>
        /// Гет: получить 3 порог.
        /// Сет: задать 3 порог.
        /// </summary>
        public double Threshold3
        {
            get
            {
                return this.Properties.Threshold3.Get(0.0);
            }

            set
            {
                this.Properties.Threshold3.Set(value);
                this.RaisePropertyChanged("Threshold3");
            }
        }

        /// <summary>
        /// Гет: получить 4 порог.
        /// Сет: задать 4 порог.
        /// </summary>
        public double Threshold4
        {
            get
            {
                return this.Properties.Threshold4.Get(0.0);
            }

            set
            {
                this.Properties.Threshold4.Set(value);
                this.RaisePropertyChanged("Threshold4");
            }
        }

        /// <summary>
        /// Гет: получить 5 порог.
        /// Сет: задать 5 порог.
        /// </summary>
        public double Threshold5
        {
            get
            {
                return this.Properties.Threshold5.Get(0.0);
            }

            set
            {
                this.Properties.Threshold5.Set(value);
                this.RaisePropertyChanged("Threshold5");
            }
        }

        /// <summary>
        /// Гет: получить 6 порог.
        /// Сет: задать 6 порог.
        /// </summary>
        public double Threshold6
        {
            get
            {
                return this.Properties.Threshold6.Get(0.0);
            }

            set
            {
                this.Properties.Threshold6.Set(value);
                this.RaisePropertyChanged("Threshold6");
            }
        }

        /// <summary>
        /// Гет: получить коэффициент.
        /// Сет: задать коэффициент.
        /// </summary>
        public double Coefficient
        {
            get
            {
                // An unset coefficient reads as 1.0, so values pass through unscaled.
                return this.Properties.Coefficient.Get(1.0);
            }

            set
            {
                this.Properties.Coefficient.Set(value);
                this.RaisePropertyChanged("Coefficient");
            }
        }

        /// <summary>
        /// Гет: получить минимальное входное значение.
        /// Сет: задать минимальное входное значение.
        /// </summary>
        public double MinimumInput
        {
            get
            {
                // With no range stored, the input range is 0.0 to 5.0.
                return this.Properties.MinimumInput.Get(0.0);
            }

            set
            {
                this.Properties.MinimumInput.Set(value);
                this.RaisePropertyChanged("MinimumInput");
            }
        }

        /// <summary>
        /// Гет: получить максимальное входное значение.
        /// Сет: задать максимальное входное значение.
        /// </summary>
        public double MaximumInput
        {
            get
            {
                return this.Properties.MaximumInput.Get(5.0);
            }

            set
            {
                this.Properties.MaximumInput.Set(value);
                this.RaisePropertyChanged("MaximumInput");
            }
        }

        /// <summary>
        /// Получить флаг пересчета единиц измерения.
        /// </summary>
        public bool TransformationEU
        {
            get
            {
                return this.Properties.TransformationEU.Get(false);
            }

            set
            {
                this.Properties.TransformationEU.Set(value);
                this.RaisePropertyChanged("TransformationEU");
            }
        }

        /// <summary>
        /// Получить коэффициент, введенный в OPC.
        /// </summary>
        public string CoefficientOPC
        {
            get
            {
                // This is the text form of the coefficient and is kept apart from the numeric
                // Coefficient; setting it raises no change event.
                return this.Properties.CoefficientString.Get(string.Empty);
            }

            set
            {
                this.Properties.CoefficientString.Set(value);
            }
        }

        /// <summary>
        /// Получить уставку для данного разъема.
        /// </summary>
        /// <returns>TOI - идентификатор объекта.</returns>
        public override TOI GetToi()
        {
            this.Toi.SetDevnum(this.Device.Devnum);
            return this.Toi;
        }

        /// <summary>
        /// Задает входной сигнал датчика.
        /// </summary>
        /// <param name="sensor">Сенсор, передающий значения.</param>
        public void SetSensorInput(Sensor sensor)
        {
            // A null sensor leaves every setting unchanged.
            if (sensor == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(sensor.MeasureUnit))
            {
                this.MeasureUnit = sensor.MeasureUnit;
            }

            // As in Sensor.CopyFromTo, this flag is always copied, because the sensor has no "not
            // given" value for it.
            this.TransformationEU = sensor.TransformationEU;

            // NaN fields were never set on the sensor, so the stored value or default stays.
            if (!double.IsNaN(sensor.Coefficient))
            {
                this.Coefficient = sensor.Coefficient;
            }

            if (!double.IsNaN(sensor.MinimumInput))
            {
                this.MinimumInput = sensor.MinimumInput;
            }

            if (!double.IsNaN(sensor.MaximumInput))
            {
                this.MaximumInput = sensor.MaximumInput;
            }

            if (!double.IsNaN(sensor.TH1))
            {
                this.Threshold1 = sensor.TH1;
            }

            if (!double.IsNaN(sensor.TH2))
            {
                this.Threshold2 = sensor.TH2;
            }

            if (!double.IsNaN(sensor.TH3))
            {
                this.Threshold3 = sensor.TH3;
            }

            if (!double.IsNaN(sensor.TH4))
            {
                this.Threshold4 = sensor.TH4;
            }

            if (!double.IsNaN(sensor.TH5))
            {
                this.Threshold5 = sensor.TH5;
            }

            if (!double.IsNaN(sensor.TH6))
            {
                this.Threshold6 = sensor.TH6;
            }
        }
    }
}
