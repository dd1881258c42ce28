/*
 * Two-way converter between a byte of center flags and a comma-separated list of the positions
 * whose flag is set. The CentersDoesNotSelected resource text stands for zero.
 */
using System;
using System.Linq;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using System.Windows.Data;

namespace Melnoro.View.Converters
{
 internal class ByteToStringsConverter:IValueConverter
    {
     public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var temp = String.Empty;
            var sl = Melnoro.Model.KP.MasksCenters.ArrayToMaskCenters((byte)value);
            for (int i = 0; i < sl.Count(); i++)
            {
                if (sl.ElementAt(i))
                {
                    // Positions are appended in ascending order, so true entries at positions 0
                    // and 2 produce "0, 2".
                    temp = string.IsNullOrEmpty(temp) ? i.ToString() : string.Format(temp + ", " + i);
                }
            }
            
           return ((byte)value != 0)?temp: Resources.CentersDoesNotSelected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var sl = new bool[8];
            var centersString = value as String;
            if (centersString == null || centersString.Equals(Resources.CentersDoesNotSelected))
            {
                return Melnoro.Model.KP.MasksCenters.MaskCentersFromArray(sl);
            }
            var res = centersString.Split(',');
            foreach (var s in res)
            {
                // Each listed number toggles its position, so a number given twice ends up
                // cleared. Convert.ToInt32 accepts the space after each comma. A number outside 0
                // to 7 throws IndexOutOfRangeException, and non-numeric text throws
                // FormatException.
                sl[System.Convert.ToInt32(s)] = !(sl[System.Convert.ToInt32(s)]);
            }
            return Melnoro.Model.KP.MasksCenters.MaskCentersFromArray(sl);
        }
    }
}
