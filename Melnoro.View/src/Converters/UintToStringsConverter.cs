/*
 * Two-way converter between a uint of group flags and a comma-separated list of the positions
 * whose flag is set. Zero is shown as the GroupsDoesNotSelected resource text.
 */
using System;
using System.Linq;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using System.Windows.Data;


namespace Melnoro.View.Converters
{
   internal class UintToStringsConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var temp = string.Empty;
            var sl = MasksCenters.ArrayToMaskGroups((uint)value);
            for (int i = 0; i < sl.Count(); i++)
            {
                if (sl.ElementAt(i) == true)
                {
                    // Positions come in ascending order; for example, true entries at 1 and 3 give
                    // "1, 3".
                    temp = string.IsNullOrEmpty(temp) ? i.ToString() : string.Format(temp + ", " + i);
                }
            }

            return ((uint)value != 0) ? temp : Resources.GroupsDoesNotSelected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The array has seventeen entries, so ConvertBack accepts positions 0 to 16 only. A
            // larger number throws IndexOutOfRangeException.
            var sl = new bool[17];
            var grString = value as String;
            if (grString == null || grString.Equals(Resources.GroupsDoesNotSelected))
            {
                return MasksCenters.MaskGroupsFromArray(sl);
            }
            var res = grString.Split(',');
            foreach (var s in res)
            {
                // Each listed number toggles its entry, so a repeated number cancels out, and the
                // space after each comma is accepted by Convert.ToInt32.
                sl[System.Convert.ToInt32(s)] = !(sl[System.Convert.ToInt32(s)]);
            }
            return Melnoro.Model.KP.MasksCenters.MaskGroupsFromArray(sl);
        }
    }
}
