/*
 * One-way WPF converter that exposes a ProblemType to bindings as its integer value. Null becomes
 * 0, and ConvertBack throws.
 */
using System;
using System.Windows.Data;

using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.Diagnostics 
{
    [ValueConversion(typeof(ProblemType), typeof(Int32))]
    public class ProblemTypeConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return 0;   // Default

            // The unboxing cast throws InvalidCastException if the bound value is not a
            // ProblemType.
            var problemType = (ProblemType)value;
            return (int)problemType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
