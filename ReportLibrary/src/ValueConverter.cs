/*
 * WPF value converters for report views. One maps a nullable bool to Visibility, one shows an enum
 * value's Description attribute, and one filters a list of channel profiles by what the current
 * report allows. The filter reads the report from the ReportViewDlg instance obtained from the
 * service locator. That dialog must therefore be registered and have a ReportDialogViewModel with
 * a current handler as its DataContext.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Grid;
using Measures = Grid.Measures;
using CommonServiceLocator;
using ReportLibrary.ViewModel;

namespace ReportLibrary
{
    [ValueConversion(typeof (bool?), typeof (Visibility))]
    public class BoolNullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? converted = (bool?) value;
            // Both null and false collapse the element; only true shows it.
            if (converted == null || !converted.Value)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            DateTime result;
            if (DateTime.TryParse(value as string, out result))
            {
                return result;
            }
            return DependencyProperty.UnsetValue;
        }
    }
    [ValueConversion(typeof (Enum), typeof (string))]
    public class EnumToDescConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The enum's name is used to find its field. A value with no named field, such as a
            // flags combination, finds none and yields an empty string.
            var fi = value.GetType().GetField(value.ToString());
            if (fi == null)
                return string.Empty;
            var attributes = (DescriptionAttribute[]) fi.GetCustomAttributes(typeof (DescriptionAttribute), false);

            // A field with no Description attribute falls back to the enum name.
            if(attributes.Length==0)
                return value.ToString();

            DescriptionAttribute description = attributes[0];

            if (description != null) return description.Description;
            return string.Empty;
        }

    

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }

    [ValueConversion(typeof (IObservable<ReportChannelProfile>), typeof (IObservable<ReportChannelProfile>))]
    public class AllowedIntervalTypeFilter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            ReportExtended r = ((ReportDialogViewModel)ServiceLocator.Current.GetInstance<ReportViewDlg>().DataContext).CurrentHandler.Report;
            var collection = (ObservableCollection<ReportChannelProfile>) value;
            // A new collection is returned, so the bound source is left unchanged.
            var filteredCollection = new ObservableCollection<ReportChannelProfile>();
            foreach (ReportChannelProfile p in collection)
            {
                // AllowedMeteringTagId takes precedence. When it is set, interval types are
                // ignored and only profiles whose object carries that tag pass.
                if (r.AllowedMeteringTagId != null)
                {
                    if (!ReportStorage.ReportAddressSpace.Dictionary.GetObjectByID(p.ChannelDefinitionID).CheckTag(r.AllowedMeteringTagId.Value))
                    {
                        continue;
                    }
                }
                else
                if (r.AllowedIntervalTypes != null)
                {
                    // A profile is added once for each entry in AllowedIntervalTypes that equals
                    // its interval type. The continue then skips the unconditional add below.
                    foreach (Measures.IntervalType t in r.AllowedIntervalTypes)
                        if (t == p.ChannelDefinitionID.PluginIntervalType())
                            filteredCollection.Add(p);
                    continue;
                }
                

                // Reached when neither restriction is set, or when the tag check passed.
                filteredCollection.Add(p);
            }
            return filteredCollection;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
