/*
 * Maps a profile reset type to its localized display text for one-way bindings. Values without a
 * resource string fall back to the enum name, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.View.Converters
{
    /// <summary>
    /// The attribute only declares the source and target types for tooling; the method body does
    /// its own casting.
    /// </summary>
    [ValueConversion(typeof(ProfileResetType), typeof(string))]
    public class ProfileResetTypeToStringConverter: IValueConverter
    {
        /// <summary>
        /// Unboxing throws unless the value is a ProfileResetType.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = ((ProfileResetType) value);
            // Each listed member returns its own resource string, so adding a member here also
            // needs a matching resource entry.
            switch (type)
            {
                case ProfileResetType.CurrentMonth:
                    return Strings.Properties.Resources.ProfileResetTypeCurrentMonth;
                case ProfileResetType.CurrentDay:
                    return Strings.Properties.Resources.ProfileResetTypeCurrentDay;               
                // The numbered Last members map to the matching Prev resources. For example,
                // OneLastDay gives ProfileResetTypePrevDay and ThreeLastDay gives
                // ProfileResetTypePrev3Day.
                case ProfileResetType.OneLastDay:
                    return Strings.Properties.Resources.ProfileResetTypePrevDay;
                case ProfileResetType.TwoLastDay:
                    return Strings.Properties.Resources.ProfileResetTypePrev2Day;
                case ProfileResetType.ThreeLastDay:
                    return Strings.Properties.Resources.ProfileResetTypePrev3Day;
                case ProfileResetType.FourLastDay:
                    return Strings.Properties.Resources.ProfileResetTypePrev4Day;
                case ProfileResetType.FiveLastDay:
                    return Strings.Properties.Resources.ProfileResetTypePrev5Day;
                // Months follow the same pattern as days. For example, TwoLastMonth gives
                // ProfileResetTypePrev2Month.
                case ProfileResetType.OneLastMonth:
                    return Strings.Properties.Resources.ProfileResetTypePrevMonth;
                case ProfileResetType.TwoLastMonth:
                    return Strings.Properties.Resources.ProfileResetTypePrev2Month;
                case ProfileResetType.ThreeLastMonth:
                    return Strings.Properties.Resources.ProfileResetTypePrev3Month;
                case ProfileResetType.FourLastMonth:
                    return Strings.Properties.Resources.ProfileResetTypePrev4Month;
                case ProfileResetType.FiveLastMonth:
                    return Strings.Properties.Resources.ProfileResetTypePrev5Month;
            }
            // A type with no resource string shows its enum name.
            return type.ToString();
        }

        /// <summary>
        /// This converter is one-way only. Any two-way binding that writes back through it throws
        /// NotImplementedException here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
