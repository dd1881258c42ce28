using System;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Melnoro.View.Converters
{
    class ColumnNameConverter : IValueConverter
    {
        /// <summary>
        /// Reverse conversion is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
