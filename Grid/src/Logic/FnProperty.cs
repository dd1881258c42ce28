/*
 * Property helpers: reading an object's GUID, classifying property definitions by tag and property
 * types by numeric range, and reading typed default values from a definition's static properties.
 * The definition-based address checks use tags. The PropertyType-based checks compare the enum's
 * integer value against fixed ranges and extra named members.
 */
using System;
using System.Security;

namespace Grid.Logic
{
    public static class FnProperty
    {

        #region База

        internal static string GetGUID(this IObjectBase Object)
        {
            // Returns "-" when the GUID property or its value is missing. Directory names built
            // from it therefore always get a segment.
            return Object[PropertyType.GUID]?.Value?.ToString() ?? "-";
        }

        /// <summary>
        /// Пороверка является ли свойство строкой подключения к серверу БД
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        public static bool IsAddressObjInfCenters(this IPropertyDefinition definition)
        {
            // Decides by the property definition's type alone, through the PropertyType overload
            // below.
            return IsAddressObjInfCenters(definition.Type);
        }

        /// <summary>
        /// Пороверка является ли свойство адресом для объекта
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        public static bool IsAddressWithDefValue(this IPropertyDefinition definition)
        {
            // Decided by the definition's tag, not by the numeric ranges the PropertyType overload
            // uses.
            return definition.CheckTag(TagID.MelnoroCalculatedAdrIEC);
        }

        public static bool IsComputedProtocolSpecification(this IPropertyDefinition definition)
        {
            return definition.CheckTag(TagID.FunctionComputedProtocolSpecification);
        }

        public static bool IsComputedValueProtocolSpecification(this IPropertyDefinition definition)
        {
            return definition.CheckTag(TagID.FunctionComputedValueProtocolSpecification);
        }
        #endregion

        #region Type

        /// <summary>
        /// Пороверка является ли свойство строкой подключения к серверу БД
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsAddressObjInfCenters(this PropertyType type)
        {
            // Inclusive range on the enum's integer value: 22 and 29 both match, and 21 does not.
            return (int)type >= 22 && (int)type <= 29;
        }

        /// <summary>
        /// Пороверка является ли свойство адресом для объекта
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsAddressWithDefValue(this PropertyType type)
        {
            // Covers the inclusive range 21 to 29, which is one wider than the range above, plus
            // the six named members listed.
            return (int)type >= 21 && (int)type <= 29
                || type == PropertyType.BaseAddressObjInf || type == PropertyType.AddressFail
                || type == PropertyType.StartAddressTIT || type == PropertyType.StartAddressTS
                || type == PropertyType.StartAddressTU || type == PropertyType.StartAddressCommandTU;
        }

        #endregion

        #region Статическое описание
        public static T GetPropStatic<T>(this IObjectBase Object, PropertyType property, T defValue)
        {
            return Object.Definition.GetPropStatic(property, defValue);
        }

        public static T GetPropStatic<T>(this IObjectDefinition Object, PropertyType property, T defValue)
        {
            // When the definition has no static property of this type, defValue is returned
            // unconverted.
            var p = Object.PropertyStaticByType(property);
            if (p == null)
                return defValue;

            var dest = typeof (T);
            // Enums are converted through Int64, because Convert.ChangeType cannot target an enum
            // type. Example: DefaultValue "3" with an enum T gives the member with value 3, while
            // with T = int it gives 3. A value that cannot be converted throws.
            return !dest.IsEnum 
                ? (T) Convert.ChangeType(p.DefaultValue, dest)
                : (T) Enum.ToObject(dest, Convert.ToInt64(p.DefaultValue));
        }
        #endregion
    }
}
