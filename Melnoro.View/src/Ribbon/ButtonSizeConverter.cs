/*
 * Maps the view model's ribbon ButtonSize to Telerik's RibbonView ButtonSize for bindings.
 * ConvertBack throws NotImplementedException, so the converter supports only one-way conversion.
 */
using System;
using System.Windows.Data;
using Melnoro.ViewModel.Main.Ribbon;

namespace Melnoro.View.Ribbon
{
    [ValueConversion(typeof(ButtonSize), typeof(Telerik.Windows.Controls.RibbonView.ButtonSize))]
    public class ButtonSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value maps to Small and so never reaches the unboxing cast below.
            if(value == null) return Telerik.Windows.Controls.RibbonView.ButtonSize.Small;
            switch ((ButtonSize)value)
            {
                case ButtonSize.Small:
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Small;
                case ButtonSize.Medium:
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Medium;
                // Every value other than Small and Medium maps to Large, including Large itself
                // and any undefined numeric enum value.
                default:
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
