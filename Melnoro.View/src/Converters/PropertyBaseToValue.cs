/*
 * Two-way converter for the Value of an IPropertyBase. Convert stores the property in a field and
 * shows its Value. ConvertBack writes the edited value into the property from the latest Convert
 * call on this instance and returns that property as the new source.
 */
using System;
using System.Windows.Data;
using Grid;

namespace Melnoro.View.Converters
{
    internal class PropertyBaseToValue : IValueConverter
    {
        private IPropertyBase property;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            property = value as IPropertyBase;
            if (property == null)
            {
                return null;
            }
            return property.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (property == null)
            {
                // Before any successful Convert there is no property to write into, so the source
                // is left unchanged.
                return Binding.DoNothing;
            }
            property.Value = value;
            return property;
        }
    }

}
