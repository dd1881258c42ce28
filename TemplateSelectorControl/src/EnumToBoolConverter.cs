/*
 * Converts bool to int and back: only a boxed true becomes 1 and everything else becomes 0.
 * ConvertBack returns true for an int above zero, or for text that parses as one, so 2 or "3" give
 * true, while null, 0 or "abc" give false.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace TemplateSelectorControl
{
	class EnumToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value is bool && (bool)value) ? 1 : 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return false;
			if (value is int) return (int)value > 0;
			int intValue;
			return int.TryParse(value.ToString(), out intValue) && intValue > 0;
		}
	}
}
