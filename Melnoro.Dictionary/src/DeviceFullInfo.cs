using System.Collections.Generic;

namespace Melnoro.Dictionary
{
    /// <summary>
    ///     Доп информация об приборе (структура)
    /// </summary>
    public class DeviceFullInfo : DeviceInfo
    {
        public int SequenceWords = 0;

        public int SequenceBytes = 0;

        // Для XLM-1.0
        public string Constant;

        // Параметры (наборы измерений)
        private IList<MeasurementInfo> _measurements;

        /// <summary>
        /// Null until the first SetMeasurement call, not an empty sequence.
        /// </summary>
        public IEnumerable<MeasurementInfo> Measurements => _measurements;

        public void SetMeasurement(MeasurementInfo meas)
        {
            // Null measurements are ignored.
            if (meas == null) return;
            if (_measurements == null)
                _measurements = new List<MeasurementInfo>();

            _measurements.Add(meas);
        }
    }
}
