using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Grid
{
    /// <summary>
    /// A property's value to a check box state and back: numbers are true when not zero (a VARIANT true is -1).
    /// </summary>
    public class BooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;
            if (value is bool) return value;
            var text = value as string;
            if (text != null)
            {
                bool flag;
                if (bool.TryParse(text, out flag)) return flag;
                double number;
                return double.TryParse(text, NumberStyles.Float, culture, out number) && number != 0;
            }
            return System.Convert.ToDouble(value, culture) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ? value : false;
        }
    }

    /// <summary>
    /// A byte array to hex text in byte pairs ("0A 1B") and back; text that is not whole hex bytes is not written back.
    /// </summary>
    public class HexStrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            if (bytes == null) return value?.ToString() ?? string.Empty;
            return string.Join(" ", bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as string ?? string.Empty).Replace(" ", string.Empty);
            if (text.Length % 2 != 0) return Binding.DoNothing;
            var bytes = new byte[text.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(text.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                    return Binding.DoNothing;
            }
            return bytes;
        }
    }

    /// <summary>An integer value to its text and back; text that is not an integer is not written back.</summary>
    public class Int64ToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : System.Convert.ToInt64(value, culture).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long number;
            return long.TryParse(value as string, NumberStyles.Integer, culture, out number) ? number : Binding.DoNothing;
        }
    }

    /// <summary>An integer value to decimal and back.</summary>
    public class Int64ToDecimal : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? (object)null : System.Convert.ToDecimal(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Binding.DoNothing : System.Convert.ToInt64(Math.Round(System.Convert.ToDecimal(value, culture)));
        }
    }

    /// <summary>An integer value to double (the UpDown's value) and back, rounded to the nearest integer.</summary>
    public class Int64ToDouble : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? (object)null : System.Convert.ToDouble(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Binding.DoNothing : System.Convert.ToInt64(Math.Round(System.Convert.ToDouble(value, culture)));
        }
    }

    /// <summary>
    /// A property's quality to one of two objects: the first while the quality is uncertain, the second otherwise.
    /// </summary>
    public class UncertainToObjectConverter : IValueConverter
    {
        private readonly object _uncertain;
        private readonly object _otherwise;

        public UncertainToObjectConverter(object uncertain, object otherwise)
        {
            _uncertain = uncertain;
            _otherwise = otherwise;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Quality)) return _otherwise;
            return ((Quality)value & Quality.Mask) == Quality.Uncertain ? _uncertain : _otherwise;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class StringNumberExtensions
    {
        /// <summary>The text as a number in the culture's format, or null when it is not one.</summary>
        public static double? ConvertToDoubleNull(this string text, CultureInfo culture, NumberFormatInfo format)
        {
            double number;
            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, format, out number)) return number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
            return null;
        }
    }
}
