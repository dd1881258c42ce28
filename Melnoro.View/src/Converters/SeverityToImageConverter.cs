/*
 * One-way converter that maps a Severity to a small status icon. Warning and Error get their
 * shared images; null or any other severity gets an empty BitmapImage, so nothing is drawn.
 */
using System;
using Melnoro.Model.Services.Diagnostics;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Melnoro.View.Converters
{
   [ValueConversion(typeof(Severity), typeof(BitmapImage))]
   public class SeverityToImageConverter :IValueConverter
    {
       /// <summary>
       /// The images are shared static instances, loaded once from the Melnoro.View assembly
       /// resources.
       /// </summary>
       private static readonly BitmapImage ErrorImage =
           new BitmapImage(new Uri("/Melnoro.View;component/Images/Small/ErrorColor.png", UriKind.Relative));

       private static readonly BitmapImage WarningImage =
         new BitmapImage(new Uri("/Melnoro.View;component/Images/Small/WarningColor.png", UriKind.Relative));
     
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new BitmapImage();
            }
            // Unboxing cast: a non-null value that is not a Severity throws InvalidCastException.
            var type = (Severity) value;
            switch (type)
            {
                // Warning is shown with the warning icon, and Error with the error icon.
                case Severity.Warning:
                    return WarningImage;
                    
                case Severity.Error:
                    return ErrorImage;

                default :
                    // A new empty image is created on each call rather than shared.
                    return new BitmapImage();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing back throws, so bindings must be one-way.
            throw new NotImplementedException();
        }
    }
}
