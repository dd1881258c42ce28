/*
 * Read IDataRecord columns and turn database NULL into a fallback instead of throwing: an empty
 * string for text, and the caller's default for numbers, which is zero if none is given.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;

namespace OPCBase
{
    public static class DataRecordExtentions
    {
        public static string SafeGetString(this IDataRecord record, int columnIndex)
        {
            if (record.IsDBNull(columnIndex))
            {
                return string.Empty;
            }
            else
            {
                // GetString does no conversion, so a non-text column here throws rather than
                // returning a string.
                return record.GetString(columnIndex);
            }
        }

        public static Int32 SafeGetInt(this IDataRecord record, int columnIndex, Int32 defaultValue = 0)
        {
            if (record.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            else
            {
                // Convert.ToInt32 accepts any convertible column type, so a decimal 3.6 gives 4
                // and the text "12" gives 12.
                return Convert.ToInt32(record.GetValue(columnIndex));
            }
        }

        public static double SafeGetDouble(this IDataRecord record, int columnIndex, double defaultValue = 0)
        {
            if (record.IsDBNull(columnIndex))
            {
                return defaultValue;
            }
            else
            {
                return Convert.ToDouble(record.GetValue(columnIndex));
            }
        }
    }
}
