/*
 * Holds a sensor's raw code range and converts linearly between raw codes and engineering units,
 * mapping xnull..xmax onto minEU..maxEU scaled by kf.
 */
using System;

namespace Melnoro.CfgFiles.Common
{
    public class SensorXRange
    {
        //filed preset
        public int xmax;
        public int xmin;
        public int xnull;
        public int xrmax;
        public int xrmin;

        public static double ConversionToEU(SensorXRange sensor,long value,double maxEU,double minEU,double kf)
        {
            // Example: xnull 0, xmax 1000, minEU 0, maxEU 10, kf 1 and value 500 give 500*10/1000
            // = 5.
            return Math.Round((value - sensor.xnull)*(maxEU - minEU)*kf/(sensor.xmax - sensor.xnull) + minEU*kf, 3);
        }

        public static short ConversionFromEU(SensorXRange sensor, double valueEU,double maxEU,double minEU,double kf)
        {
            double value = (valueEU/kf - minEU)*(sensor.xmax - sensor.xnull)/(maxEU - minEU) + sensor.xnull;
            // The result is clamped to xrmin..xrmax, then truncated to short; 5 EU with the
            // example above gives 500.
            if (value > sensor.xrmax)
                value = sensor.xrmax;
            else
            {
                if (value < sensor.xrmin)
                    value = sensor.xrmin;
            } 
            return (short) value;
        }
    }
}
