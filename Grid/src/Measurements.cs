/*
 * Defines a small hierarchy of measurement records. The base sample holds a value, a timestamp and
 * a 16-bit quality. The integral kind adds a period and a difference, and the other subclasses add
 * nothing but a distinct type.
 */
using System;

namespace Grid
{
    public class Measurement
    {
        public double Value { get; set; }

        public DateTime Timestamp { get; set; }

        public Int16 Quality { get; set; }
    }

    public class IntegralMeasurement : Measurement
    {
        public int Period { get; set; }
        public double Difference { get; set; }
    }

    public class DifferentialMeasurement : Measurement
    {
    }

    public class DiscreteMeasurement : DifferentialMeasurement
    {
    }

    public class Oscilogram: Measurement
    {
    }
}
