namespace Melnoro.Model.KP.Task.TM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Melnoro.IKPBasis.ObjId;
    using Melnoro.IKPBasis.TM;
    using Melnoro.Model.Iec870;

    /// <summary>
    /// Класс, который описывает датчик, который контролирует какие то значения с объекта.
    /// Например, значения напряжения и тока.
    /// </summary>
    public class Sensor
    {
        /// <summary>
        /// RTU, где присутствует датчик.
        /// </summary>
        public int Devnum;

        /// <summary>
        /// Тип вход-выхода, на которого расположен сенсор.
        /// </summary>
        public EOType Devtype;

        /// <summary>
        /// Номер входа на RTU, где расположен датчик.
        /// </summary>
        public int Pinnum;

        /// <summary>
        /// Тип датчика.
        /// </summary>
        public ESensor Type;

        /// <summary>
        /// Единица измерения.
        /// </summary>
        public string MeasureUnit;

        /// <summary>
        /// Коэффициент.
        /// </summary>
        public double Coefficient;

        /// <summary>
        /// Максимальный уровень входного сигнала.
        /// </summary>
        public double MaximumInput;

        /// <summary>
        /// Минимальный уровень входного сигнала.
        /// </summary>
        public double MinimumInput;

        /// <summary>
        /// Уставка датчика.
        /// </summary>
        public double TH1;

        /// <summary>
        /// Уставка датчика.
        /// </summary>
        public double TH2;

        /// <summary>
        /// Уставка датчика.
        /// </summary>
        public double TH3;

        /// <summary>
        /// Уставка датчика.
        /// </summary>
        public double TH4;

        /// <summary>
        /// Уставка датчика.
        /// </summary>
        public double TH5;

        /// <summary>
        /// Уставка датчика.
        /// </summary>
        public double TH6;

        /// <summary>
        /// Признак, учитывать ли пересчет единиц измерения.
        /// </summary>
        public bool TransformationEU;

        /// <summary>
        /// Погрешность датчика (дискретного).
        /// </summary>
        public double InaccuracyDiscrete;

        /// <summary>
        /// Конструктор датчика.
        /// </summary>
        public Sensor()
        {
            // NaN marks a field as not given, so CopyFromTo and SubInputTI.SetSensorInput can skip
            // it and leave the target's value in place.
            this.TH1 = this.TH2 = this.TH3 = this.TH4 = this.TH5 = this.TH6 = double.NaN;
            this.Coefficient = double.NaN;
            this.MaximumInput = this.MinimumInput = this.InaccuracyDiscrete = double.NaN;
        }

        /// <summary>
        /// Добавить датчик в список.
        /// </summary>
        /// <param name="listSensors">Список датчиков.</param>
        /// <param name="newSensor">Датчик, который добавляют в список.</param>
        public static void AddSensor(IList<Sensor> listSensors, Sensor newSensor)
        {
            // A sensor is keyed by Devnum, Devtype and Pinnum; a second sensor with the same key
            // updates the first instead of being added twice.
            var fSensor = FindSensor(listSensors, newSensor.Devnum, newSensor.Devtype, newSensor.Pinnum);
            if (fSensor == null)
            {
                listSensors.Add(newSensor);
            }
            else
            {
                // Only fields that were given move onto the existing sensor, so a partial
                // description does not wipe earlier values.
                CopyFromTo(newSensor, fSensor);
            }
        }

        /// <summary>
        /// Копировать данные с одного датчика на другого.
        /// </summary>
        /// <param name="from">Датчик, считывающий данные.</param>
        /// <param name="to">Датчик, в который копируются данные.</param>
        public static void CopyFromTo(Sensor from, Sensor to)
        {
            // A null on either side does nothing and throws nothing.
            if (to == null || from == null)
            {
                return;
            }

            // TransformationEU has no "not given" value, so it is always overwritten, even with
            // false.
            to.TransformationEU = from.TransformationEU; // так как это новые данные, то их можно присваивать напрямую

            // A negative Type counts as not given and leaves the target type unchanged.
            if (from.Type >= 0)
            {
                to.Type = from.Type;
            }

            if (!double.IsNaN(from.Coefficient))
            {
                to.Coefficient = from.Coefficient;
            }

            if (!double.IsNaN(from.MinimumInput))
            {
                to.MinimumInput = from.MinimumInput;
            }

            if (!double.IsNaN(from.MaximumInput))
            {
                to.MaximumInput = from.MaximumInput;
            }

            // A null, empty or whitespace unit keeps the existing unit.
            if (!string.IsNullOrWhiteSpace(from.MeasureUnit))
            {
                to.MeasureUnit = from.MeasureUnit;
            }

            if (!double.IsNaN(from.TH1))
            {
                to.TH1 = from.TH1;
            }

            if (!double.IsNaN(from.TH2))
            {
                to.TH2 = from.TH2;
            }

            if (!double.IsNaN(from.TH3))
            {
                to.TH3 = from.TH3;
            }

            if (!double.IsNaN(from.TH4))
            {
                to.TH4 = from.TH4;
            }

            if (!double.IsNaN(from.TH5))
            {
                to.TH5 = from.TH5;
            }

            if (!double.IsNaN(from.TH6))
            {
                to.TH6 = from.TH6;
            }

            if (!double.IsNaN(from.InaccuracyDiscrete))
            {
                to.InaccuracyDiscrete = from.InaccuracyDiscrete;
            }
        }

        /// <summary>
        /// Найти совпадение датчика в списке.
        /// </summary>
        /// <param name="listSensors">Список датчиков.</param>
        /// <param name="devnum">Номер RTU.</param>
        /// <param name="devType">Тип входа-выхода на RTU.</param>
        /// <param name="pinnum">Номер входа на RTU.</param>
        /// <returns>Найденный датчик. Null, если не найден.</returns>
        public static Sensor FindSensor(IEnumerable<Sensor> listSensors, int devnum, EOType devType, int pinnum)
        {
            // A null list gives null, the same as no match.
            if (listSensors == null)
            {
                return null;
            }

            // With duplicate keys in the list, the first match wins.
            return listSensors.FirstOrDefault(s => s.Devnum == devnum && s.Devtype == devType && s.Pinnum == pinnum);
        }

        /// <summary>
        /// Проверка, существуют ли какие-либо уставки.
        /// </summary>
        /// <returns>Возвращает признак наличия уставок. True - уставки есть, False - уставок нет.</returns>
        public bool ExistThresholds()
        {
            // Any of the first four thresholds counts on every device type.
            if (!double.IsNaN(this.TH1) || !double.IsNaN(this.TH2) || !double.IsNaN(this.TH3) || !double.IsNaN(this.TH4))
            {
                return true;
            }

            // TH5 and TH6 count only when Devtype is not PU8; on PU8 they are ignored even when
            // set.
            return (this.Devtype != EOType.PU8) &&
                   (!double.IsNaN(this.TH5) || !double.IsNaN(this.TH6));
        }
    }
}
