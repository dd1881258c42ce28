/*
 * One-way WPF converter that turns a problem Severity into a display label. Warning and Error map
 * to localized resource strings, any other value falls back to the enum member's name, and null
 * gives an empty string. ConvertBack throws, so the converter only suits one-way bindings.
 */
using System;
using System.Windows.Data;

using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.Diagnostics 
{
    [ValueConversion(typeof(Severity), typeof(string))]
    public class SeverityConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var severity = (Severity)value;
            switch (severity)
            {
                case Severity.Warning:
                    return Resources.ProblemSeverityWarning;
                case Severity.Error:
                    return Resources.ProblemSeverityError;
                default:
                    // Any severity without a localized string is shown by its enum name, so new
                    // members still display something.
                    return severity.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
