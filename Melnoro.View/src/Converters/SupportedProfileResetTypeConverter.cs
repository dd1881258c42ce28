/*
 * Chooses which profile reset types to offer from a boolean flag. False yields every
 * ProfileResetType value, and true yields a fixed array of ten of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.View.Converters
{
    public class SupportedProfileResetTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type makes this cast throw.
            if (!(bool) value)
                return Enum.GetValues(typeof (ProfileResetType));

            // Both branches return an array: Enum.GetValues gives a ProfileResetType array, and
            // this list is copied into a new array on each call.
            return new List<ProfileResetType>
            {
                ProfileResetType.CurrentMonth,
                ProfileResetType.OneLastMonth,
                ProfileResetType.TwoLastMonth,
                ProfileResetType.ThreeLastMonth,
                ProfileResetType.CurrentDay,
                ProfileResetType.OneLastDay,
                ProfileResetType.TwoLastDay,
                ProfileResetType.ThreeLastDay,
                ProfileResetType.FourLastDay,
                ProfileResetType.FiveLastDay                
            }.ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
