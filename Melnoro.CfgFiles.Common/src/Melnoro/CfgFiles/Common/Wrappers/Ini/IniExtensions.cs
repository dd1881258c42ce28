/*
 * Overloads IniWrapper.WriteValue for values held in an IPropertyBase: each overload reads the
 * value with property.Get, passing the default, and forwards that value together with the same
 * default, so bool, string and struct types share one path.
 */
using Grid;

namespace Melnoro.CfgFiles.Common.Wrappers.Ini
{
    public static class IniExtensions
    {
        public static void WriteValue(this IniWrapper ini, string sectionName, string fieldName, IPropertyBase property, bool defaultValue)
        {
            ini.WriteValue(sectionName, fieldName, property.Get(defaultValue), defaultValue);
        }

        public static void WriteValue(this IniWrapper ini, string sectionName, string fieldName, IPropertyBase property, string defaultValue)
        {
            ini.WriteValue(sectionName, fieldName, property.Get(defaultValue), defaultValue);
        }

        public static void WriteValue<T>(this IniWrapper ini, string sectionName, string fieldName, IPropertyBase property, T defaultValue) where T : struct
        {
            ini.WriteValue(sectionName, fieldName, property.Get(defaultValue), defaultValue);
        }
    }
}
