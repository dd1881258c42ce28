/*
 * One-way converter that displays a Telerik grid column by its Name.
 */
using System;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Melnoro.View.Converters
{
    class ColumnNameConverter : IValueConverter
    {
        /// <summary>
        /// A grid column gives its name; any other value its text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var column = value as GridViewColumn;
            if (column != null)
                return column.Name;
            // A null value gives null rather than an empty string.
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing back throws, so only one-way bindings can use this converter.
            throw new NotImplementedException();
        }
    }
}
