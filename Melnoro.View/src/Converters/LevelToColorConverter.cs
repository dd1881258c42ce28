/*
 * Picks a brush for a level using two settable thresholds: above MiddleLevel gives green, above
 * LowLevel gives green-yellow, and anything else gives red.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Melnoro.View.Converters
{
    // переводит значения уровня в цвет, исходя заданных порогов
    [ValueConversion(typeof(int), typeof(Brush))]
    class LevelToColorConverter : IValueConverter
    {
        public object Convert(object value, Type target, object parameter, CultureInfo culture)
        {
            int level;
            // Text that is not an integer leaves level at 0. For example, with MiddleLevel 60 and
            // LowLevel 30, the value 45 maps to green-yellow and 60 maps to green-yellow.
            int.TryParse(value.ToString(), out level);
            if (level > MiddleLevel)
            {
                return Brushes.Green;
            }
            else if (level > LowLevel)
            {
                return Brushes.GreenYellow;
            }
            return Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException("IsNullConverter can only be used OneWay.");
        }

        public int MiddleLevel { get; set; }
        public int LowLevel { get; set; }
    }
}
