/*
 * Reads an IObject property by numeric or PropertyType id and converts its value to T, returning
 * the caller's default when the property is missing or the conversion throws.
 */
using System;

namespace OPCBase
{
    public static class ObjectExtentions
    {
        public static T Get<T>(this IObject @object, int propertyType, T defaultValue)
        {
            var property = @object.PropertyByID(propertyType);

            if (property == null)
            {
                return defaultValue;
            }

            try
            {
                // ChangeType turns "5" into 5 for an int, while "abc" throws and the default is
                // returned.
                return (T)Convert.ChangeType(property.Value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        public static T Get<T>(this IObject @object, PropertyType propertyType, T defaultValue)
        {
            return @object.Get<T>((int)propertyType, defaultValue);
        }
    }
}
