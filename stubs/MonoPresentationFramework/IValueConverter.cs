// Stand-in for WPF's PresentationFramework at run time under Mono: the converter interface that the views' value
// converters (Melnoro.View Melnoro.View.Converters) implement, so that the converters load and convert outside WPF.
using System.Globalization;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
