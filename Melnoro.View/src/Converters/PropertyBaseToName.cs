/*
 * One-way converter that shows an IPropertyBase as the description of its value. It returns null
 * for anything that is not an IPropertyBase, an empty string while the property is not Assigned,
 * and GetValueDescription otherwise.
 */
using System;
using System.Windows.Data;
using Grid;

namespace Melnoro.View.Converters
{
    internal class PropertyBaseToName : IValueConverter
    {
        private IPropertyBase property;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            property = value as IPropertyBase;
            if (property == null)
            {
                return null;
            }
            return !property.Assigned ? string.Empty : property.GetValueDescription();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Writing back throws, so bindings must be one-way.
            throw new NotImplementedException();
        }
    }
}
