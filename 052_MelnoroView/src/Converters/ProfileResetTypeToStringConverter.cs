using System;
using System.Globalization;
using System.Windows.Data;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.View.Converters
{
    [ValueConversion(typeof(ProfileResetType), typeof(string))]
    public class ProfileResetTypeToStringConverter: IValueConverter
    {
        /// <summary>
        /// Unboxing throws unless the value is a ProfileResetType.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = ((ProfileResetType) value);
            switch (type)
            {
                case ProfileResetType.CurMonth:
                    return Strings.Properties.Resources.ProfileResetTypeCurrentMonth;
                case ProfileResetType.CurDay:
                    return Strings.Properties.Resources.ProfileResetTypeCurrentDay;               
                case ProfileResetType.PrevDay:
                    return Strings.Properties.Resources.ProfileResetTypePrevDay;
                case ProfileResetType.Prev2Day:
                    return Strings.Properties.Resources.ProfileResetTypePrev2Day;
                case ProfileResetType.Prev3Day:
                    return Strings.Properties.Resources.ProfileResetTypePrev3Day;
                case ProfileResetType.Prev4Day:
                    return Strings.Properties.Resources.ProfileResetTypePrev4Day;
                case ProfileResetType.Prev5Day:
                    return Strings.Properties.Resources.ProfileResetTypePrev5Day;
                case ProfileResetType.PrevMonth:
                    return Strings.Properties.Resources.ProfileResetTypePrevMonth;
                case ProfileResetType.Prev2Month:
                    return Strings.Properties.Resources.ProfileResetTypePrev2Month;
                case ProfileResetType.Prev3Month:
                    return Strings.Properties.Resources.ProfileResetTypePrev3Month;
                case ProfileResetType.Prev4Month:
                    return Strings.Properties.Resources.ProfileResetTypePrev4Month;
                case ProfileResetType.Prev5Month:
                    return Strings.Properties.Resources.ProfileResetTypePrev5Month;
            }
            // A type with no resource string shows its enum name.
            return type.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
