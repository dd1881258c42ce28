/*
 * Two WPF value converters turn a flag mask into a comma-separated list of the set indexes, and
 * parse such a list back into a mask. ByteToStringsConverter works on a byte with 8 center flags,
 * and UintToStringsConverter works on a uint with 17 group flags. When the mask is zero, both show
 * a resource text, and both accept that text back as the empty mask. Both parse the list with the
 * shared ToggleIndexes helper.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Melnoro.Strings.Properties;
using Melnoro.Model.KP;
using Melnoro.Strings;


namespace Valnevia.Controls.CenterGroupGui
{
    class ByteToStringsConverter : IValueConverter
    {
          public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringVal = "";
            // The unboxing cast needs a boxed byte, and any other boxed type throws
            // InvalidCastException. Each true flag at position i adds i to the list, so flags at 0
            // and 2 give "0, 2".
            var selectedGroups = MasksCenters.ArrayToMaskCenters((byte)value);
            for (int i = 0; i < selectedGroups.Count(); i++)
            {
                if (selectedGroups.ElementAt(i))
                    stringVal = String.IsNullOrEmpty(stringVal) ? i.ToString() : String.Format(stringVal + ", " + i.ToString());
            }
            // The zero test is made on the raw mask, not on the list that was built, so a zero
            // mask always shows the resource text.
            if ((byte)value != 0)
                return stringVal;
            else
                return global::Melnoro.Strings.Properties.Resources.CentersDoesNotSelected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There are eight flags, one per center index, so an index of 8 or more makes parsing
            // fail.
            var tempVal = new bool[8];
            var selVal = value as string;
            if (selVal == null || selVal.Equals(global::Melnoro.Strings.Properties.Resources.CentersDoesNotSelected))
                return MasksCenters.MaskCentersFromArray(tempVal);
            // Each comma part must be an index 0 to 7; int.TryParse tolerates the space after
            // the comma. A repeated index toggles the bit off again.
            if (!ToggleIndexes(selVal, tempVal))
                return DependencyProperty.UnsetValue;
            return MasksCenters.MaskCentersFromArray(tempVal);
        }

        /// <summary>
        /// Toggles the flag of each comma part of selVal; false when a part is not an index of
        /// tempVal.
        /// </summary>
        internal static bool ToggleIndexes(string selVal, bool[] tempVal)
        {
            foreach (var number in selVal.Split(','))
            {
                int index;
                // An empty part, such as the one after the trailing comma in "1,", fails TryParse.
                // Earlier parts are already toggled in tempVal by then, so both callers throw the
                // array away when this returns false.
                if (!int.TryParse(number, out index) || index < 0 || index >= tempVal.Length)
                    return false;
                // The index is checked against tempVal.Length, so the same helper checks 8 flags
                // for centers and 17 for groups.
                tempVal[index] = !tempVal[index];
            }
            return true;
        }

    
    }
        class UintToStringsConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var stringVal = "";
                // The unboxing cast needs a boxed uint. The text has the same format as
                // ByteToStringsConverter.
                var selectedGroups = MasksCenters.ArrayToMaskGroups((uint)value);
                for (int i = 0; i < selectedGroups.Count() ; i++)
                {
                    if (selectedGroups.ElementAt(i))
                        stringVal = String.IsNullOrEmpty(stringVal) ? i.ToString() : String.Format(stringVal + ", " + i.ToString());
                }
                if ((uint)value != 0)
                    return stringVal;
                else
                    return global::Melnoro.Strings.Properties.Resources.GroupsDoesNotSelected;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // There are seventeen flags, so group indexes 0 to 16 parse and 17 fails.
                var tempVal = new bool[17];
                var selVal = value as string;
                if (selVal == null || selVal.Equals(global::Melnoro.Strings.Properties.Resources.GroupsDoesNotSelected))
                    return MasksCenters.MaskGroupsFromArray(tempVal);
                // DependencyProperty.UnsetValue tells WPF binding that no value was produced, so
                // the source keeps its old mask.
                if (!ByteToStringsConverter.ToggleIndexes(selVal, tempVal))
                    return DependencyProperty.UnsetValue;
                return MasksCenters.MaskGroupsFromArray(tempVal);
            }
        }
}
