namespace Grid
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using OPCBase;

    #endregion

    /// <summary>
    /// Helpers that convert property values between raw, controller and display forms. They also
    /// read length and pattern limits from ConstraintSet.
    /// </summary>
    public static class PropertyBaseExtensions
    {
        #region Const

        /// <summary>
        /// Group 1 matches RegExpr(...) when another Name(...) constraint follows a comma, and
        /// group 3 matches it when it stands alone. MinLength and MaxLength use the same shape.
        /// </summary>
        private const string RegExprPattern = @"(RegExpr\(.+?\))(?=(\,.+\(.*\))).*|(RegExpr\(.+\))";

        private const string MinLengthPattern = @"(MinLength\(.+?\))(?=(\,.+\(.*\))).*|(MinLength\(.+\))";

        private const string MaxLengthPattern = @"(MaxLength\(.+?\))(?=(\,.+\(.*\))).*|(MaxLength\(.+\))";
        #endregion

        #region Static Fields

        /// <summary>
        /// FFF makes the fraction optional, so values with zero to three fractional digits all
        /// parse.
        /// </summary>
        private static readonly string[] DateFormats =
        {
                "yyyy-MM-dd HH:mm:ss.FFF",
                "MM/dd/yyyy HH:mm:ss.FFF"
            };
        private static readonly Regex RegExpr = new Regex(RegExprPattern);

        private static readonly Regex MinLengthRegExpr = new Regex(MinLengthPattern);

        private static readonly Regex MaxLengthRegExpr = new Regex(MaxLengthPattern);

        private static readonly Dictionary<IPropertyDefinition, IPropertyBase> StaticPropertyInstances
            = new Dictionary<IPropertyDefinition, IPropertyBase>();

        private static readonly object Guard = new object();

        #endregion

        /// <summary>
        /// Функций создает (или возвращает ранее созданный) экземпляр-заглушку для свойства по его описанию
        /// </summary>
        /// <param name="propertyDefinition">Описание свойства</param>
        /// <returns>Экземпляр-заглушка свойства</returns>
        public static IPropertyBase Instance(this IPropertyDefinition propertyDefinition)
        {
            // One shared stub per definition object, created under a lock and never evicted. A
            // null definition throws from the dictionary.
            lock (Guard)
            {
                IPropertyBase result;
                if (StaticPropertyInstances.TryGetValue(propertyDefinition, out result))   
                    return result;

                result = new PropertyStub(propertyDefinition);

                StaticPropertyInstances[propertyDefinition] = result;
                return result;
            }
        }

        /// <summary>
        /// Проверяет, ссылается ли значение свойств на тип расширяемого списка (значения перечисления). Сответственно возвращает false, если список не задан для свойства.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static bool LinkedWithEnum(this IPropertyBase property)
        {
            return property.Definition.LinkedWithEnum();
        }
        /// <summary>
        /// Функция для получения отображаемого человеку описания значения свойства. Например, для дискретных входов ресурса списка описаний значений (StatePack)
        /// может быть возвращено текущее значение типа "0", "Не выполнено", "Сработало" (описания задаётся конфигурацией)
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="ranges"></param>
        /// <param name="val"></param>
        /// <returns>Описание значения</returns>
        public static string GetValueDescription(this IPropertyDefinition definition, IEnumerable<IValueRange> ranges, object val)
        {
            if (definition == null || val == null)
                return string.Empty;

            // Range captions apply only to values not linked to an enumeration.
            if (!PropertyExtensions.LinkedWithEnum(definition))
            {
                // EDGE-56328 Вывод поясняющих подписей к границам измерений
                if (ranges != null && ranges.Any())
                {
                    // A blank string gives an empty caption instead of failing conversion. A
                    // non-numeric string throws from Convert.ChangeType.
                    if (val is string && string.IsNullOrWhiteSpace((val as string)))
                        return string.Empty;

                    var value = Convert.ChangeType(val, TypeCode.Double) as double?;
                    // Для работы с диапазонами
                    foreach(var item in ranges)
                    {
                        // Ranges are inclusive at both ends, and the first named match wins, so
                        // range order matters. For example, ranges 0–10 "Low" and 10–20 "High"
                        // give "Low" for 10.
                        if (item.Min <= value &&
                            value <= item.Max &&
                            !string.IsNullOrWhiteSpace(item.Name))
                        {
                            return item.Name;
                        }
                    }
                }

                // No matching named range falls back to the value's text.
                return val.ToString();
            }

            var enumItem = FirstEnumByValue(definition, val);

            // An enum value with no matching item falls back to the value's text.
            return enumItem == null ? val.ToString() : enumItem.ValueDescription;
        }
        /// <summary>
        /// Функция для получения отображаемого человеку описания значения свойства, принимаемого по умолчанию. Например, для дискретных входов ресурса списка описаний значений (StatePack)
        /// может быть возвращено текущее значение типа "0", "Не выполнено", "Сработало" (описания задаётся конфигурацией)
        /// </summary>
        /// <param name="definition"></param>
        /// <returns>Описание значения</returns>
        public static string GetValueDescription(this IPropertyDefinition definition)
        {
            return GetValueDescription(definition, definition.Ranges, definition.DefaultValue);
        }
        /// <summary>
        /// Функция для получения отображаемого человеку описания значения свойства. Например, для дискретных входов ресурса списка описаний значений (StatePack)
        /// может быть возвращено текущее значение типа "0", "Не выполнено", "Сработало" (описания задаётся конфигурацией)
        /// </summary>
        /// <param name="Property"></param>
        /// <returns>Описание значения</returns>
        public static string GetValueDescription(this IPropertyBase Property)
        {
            return GetValueDescription(Property.Definition, Property.Ranges, Property.Value);
        }
        /// <summary>
        /// Устанавливает свойству значение по его описанию
        /// </summary>
        /// <param name="Property"></param>
        /// <param name="valueDescription">Описание значения</param>
        public static void SetValueDescription(this IPropertyBase Property, string valueDescription)
        {
            // Without an enumeration, the description itself is stored as the value.
            if (!LinkedWithEnum(Property))
            {
                Property.Value = valueDescription;
                return;
            }
            foreach (var enumValue in Property.Definition.ValueEnum.Values)
                if (enumValue.ValueDescription == valueDescription)
                {
                    Property.Value = enumValue.Value;
                    return;
                }
            throw new IndexOutOfRangeException();
        }

        public static IEnumValue FirstEnumByValue(this IPropertyDefinition definition, object val)
        {
            // The match uses Equals, so a value boxed as a different numeric type does not match.
            return (from enumInfo in definition.ValueEnum.Values
                    where Utils.GetTypedValue(enumInfo.Value, definition.ValueType.OPCValueType()).Equals(val)
                    select enumInfo).FirstOrDefault();
        }

        public static IEnumValue FirstEnumByValueController(IPropertyDefinition definition, string val)
        {
            return (from enumInfo in definition.ValueEnum.Values
                    where enumInfo.ValueController == val
                    select enumInfo).FirstOrDefault();
        }

        public static IEnumerable<IEnumValue> GetEnumItemsByValueController(this IPropertyDefinition definition, string val)
        {
            // Lazy query, re-evaluated on each enumeration.
            return from enumInfo in definition.ValueEnum.Values
                    where enumInfo.ValueController == val
                    select enumInfo;
        }


        // EDGE-58219 функционал для разграничения значения контроллера (ControllerValue) и описания (DescriptionValue)
        /// <summary>
        /// Функция для получения значения контроллера (ControllerValue) по значению (свойства Value), например, для типов дискретных входов контроллера
        /// возвращает одно из значений объекта StateEnum, с которым сопоставлено это значение (0,1,2,-1,-2)
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="val"></param>
        /// <returns>Значение контроллера (ControllerValue)</returns>
        public static string GetValueController(this IPropertyDefinition definition, object val)
        {
            if (definition == null || val == null)
                return string.Empty;

            // Without an enumeration, the controller value is just the value's text.
            if (!PropertyExtensions.LinkedWithEnum(definition))
            {
                return val.ToString();
            }

            var enumItem = FirstEnumByValue(definition, val);

            return enumItem == null ? val.ToString() : enumItem.ValueController;
        }
        /// <summary>
        /// Функция для возвращения значения контроллера (ControllerValue) по значению (Value), принимаемому свойством по умолчанию
        /// </summary>
        /// <param name="definition"></param>
        /// <returns>Значение контроллера (ControllerValue)</returns>
        public static string GetValueController(this IPropertyDefinition definition)
        {
            return GetValueController(definition, definition.DefaultValue);
        }
        /// <summary>
        /// Функция для возвращения значения контроллера (ControllerValue) по значению (свойства Value), например, для типов дискретных входов контроллера
        /// возвращает одно из значений объекта StateEnum, с которым сопоставлено это значение (0,1,2,-1,-2)
        /// </summary>
        /// <param name="Property"></param>
        /// <returns>Значение контроллера (ControllerValue)</returns>
        public static string GetValueController(this IPropertyBase Property)
        {
            return GetValueController(Property.Definition, Property.Value);
        }

        /// <summary>
        /// Возвращает регулярное выражение для описания свойства геометрии (атрибута геометрии) из BaseAlias, например, для Grid.BaseAlias.Geometry.Code, 
        /// свойство регулярное выражение будет равно "^[0-9a-zA-Z]{5}$"
        /// </summary>
        /// <param name="propertyDefinition"></param>
        /// <returns></returns>
        public static string RegularExpression(this IPropertyDefinition propertyDefinition)
        {
            // An empty set or no RegExpr constraint gives an empty string.
            if (string.IsNullOrEmpty(propertyDefinition.ConstraintSet))
                return string.Empty;
            var match = RegExpr.Match(propertyDefinition.ConstraintSet);
            if (!match.Success)
                return string.Empty;
            var result = match.Groups[1].Value;
            if(string.IsNullOrEmpty(result))
                result = match.Groups[3].Value;
            // Strips the "RegExpr(" prefix and the closing parenthesis. For example,
            // "RegExpr(^[0-9]{5}$)" gives "^[0-9]{5}$".
            result = result.Remove(0, "RegExpr(".Length);
            result = result.Substring(0, result.Length - 1);
            return result;
        }

        /// <summary>
        /// Функция для полного преобразования значения свойства.
        /// </summary>
        /// <param name="value">Исходное значение</param>
        /// <param name="definition">Определение свойства</param>
        /// <returns>Нормализованное значение</returns>
        public static object NormalizeValue(this object value, IPropertyDefinition definition)
        {
            // The result's boxed type follows definition.ValueType, so a blank string becomes a
            // zero of that exact type.
            if (value == null)
                return null;
            switch (definition.ValueType)
            {
                case PropertyValueType.Bool:
                    // For a string, "true" or "false" is parsed first. Otherwise a blank gives
                    // false and other text goes through Convert.ToInt64, so "1" gives true, "0"
                    // false, and non-numeric text throws.
                    return value is string ? (bool.TryParse(value.ToString(), out var resultValue) ? resultValue : !string.IsNullOrWhiteSpace(value.ToString()) && Convert.ToInt64(value) != 0) : Convert.ChangeType(value, definition.TypeOfValue);
                case PropertyValueType.Array:
                    // A byte[] passes through unchanged. Anything else is decoded from its string
                    // form.
                    return value is byte[] ? value : PropertyExtensions.DecodeValue(value as string, definition.ValueType);
            }
            if (value is string)
            {
                var sValue = value as string;
                switch (definition.ValueType)
                {
                    case PropertyValueType.I1:
                        // Integer strings parse with the current culture, and out-of-range text
                        // throws OverflowException.
                        return string.IsNullOrWhiteSpace(sValue) ? (sbyte)0 : Convert.ToSByte(sValue);
                    case PropertyValueType.I2:
                        return string.IsNullOrWhiteSpace(sValue) ? (short)0 : Convert.ToInt16(sValue);
                    case PropertyValueType.I4:
                        return string.IsNullOrWhiteSpace(sValue) ? 0 : Convert.ToInt32(sValue);
                    case PropertyValueType.R4:
                        // Floating and currency strings use the invariant culture, so "1.5" parses
                        // the same on every locale.
                        return string.IsNullOrWhiteSpace(sValue) ? 0.0f : Convert.ToSingle(sValue, CultureInfo.InvariantCulture);
                    case PropertyValueType.R8:
                        return string.IsNullOrWhiteSpace(sValue) ? 0.0 : Convert.ToDouble(sValue, CultureInfo.InvariantCulture);
                    case PropertyValueType.String:
                        return sValue;
                    case PropertyValueType.UI1:
                        return string.IsNullOrWhiteSpace(sValue) ? (byte)0 : Convert.ToByte(sValue);
                    case PropertyValueType.UI2:
                        return string.IsNullOrWhiteSpace(sValue) ? (ushort)0 : Convert.ToUInt16(sValue);
                    case PropertyValueType.UI4:
                        return string.IsNullOrWhiteSpace(sValue) ? 0u : Convert.ToUInt32(sValue);
                    case PropertyValueType.Date:
                        // A blank or "0" string gives the OLE Automation zero date.
                        if (string.IsNullOrWhiteSpace(sValue))
                            return DateTime.FromOADate(0);
                        if (sValue == "0") // Такое может приходить с контроллера из-за ошибок...
                            return DateTime.FromOADate(0);
                        // Text in neither format also gives the zero date rather than throwing.
                        return DateTime.TryParseExact(sValue, DateFormats,
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.NoCurrentDateDefault, out var date)
                            ? date : DateTime.FromOADate(0);
                    case PropertyValueType.Currency:
                        return string.IsNullOrWhiteSpace(sValue) ? decimal.Zero : Convert.ToDecimal(sValue, CultureInfo.InvariantCulture);
                    // A string for any other value type gives null.
                    default:
                        return null;
                }
            }
            if (definition.ValueType == PropertyValueType.Date)
            {
                if (value is DateTime)
                    return (DateTime)value;
                // A TimeSpan is an offset from the zero date.
                if (value is TimeSpan)
                    return DateTime.FromOADate(0).Add((TimeSpan)value);
                // A number is read as OLE Automation days. For example, 1.5 is one day and twelve
                // hours after the zero date.
                return DateTime.FromOADate(Convert.ToDouble(value));
            }
            object result = null;
            try
            {
                // A failed conversion is swallowed and null is returned.
                result = Convert.ChangeType(value, definition.TypeOfValue);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Возвращает минимальную длину значения свойства из ограничений в его определении
        /// </summary>
        /// <param name="propertyDefinition"></param>
        /// <returns></returns>
        public static int MinLength(this IPropertyDefinition propertyDefinition)
        {
            // A missing constraint gives 0. Non-numeric text inside MinLength(...) makes
            // Convert.ToInt32 throw.
            if (string.IsNullOrEmpty(propertyDefinition.ConstraintSet))
                return 0;
            // For "MinLength(2),MaxLength(10)", group 1 is "MinLength(2)", which gives 2.
            var match = MinLengthRegExpr.Match(propertyDefinition.ConstraintSet);
            if (!match.Success)
                return 0;
            var result = match.Groups[1].Value;
            if (string.IsNullOrEmpty(result))
                result = match.Groups[3].Value;
            result = result.Remove(0, "MinLength(".Length);
            result = result.Substring(0, result.Length - 1);
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Возвращает максимальную длину значения свойства из ограничений в его определении
        /// </summary>
        /// <param name="propertyDefinition"></param>
        /// <returns></returns>
        public static int MaxLength(this IPropertyDefinition propertyDefinition)
        {
            // A missing constraint gives int.MaxValue, meaning no upper limit. For
            // "MinLength(2),MaxLength(10)", this gives 10.
            if (string.IsNullOrEmpty(propertyDefinition.ConstraintSet))
                return int.MaxValue;
            var match = MaxLengthRegExpr.Match(propertyDefinition.ConstraintSet);
            if (!match.Success)
                return int.MaxValue;
            var result = match.Groups[1].Value;
            if (string.IsNullOrEmpty(result))
                result = match.Groups[3].Value;
            result = result.Remove(0, "MaxLength(".Length);
            result = result.Substring(0, result.Length - 1);
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Устанавливает свойству значение по его описанию по значению контроллера
        /// </summary>
        /// <param name="property"></param>
        /// <param name="valueController"></param>
        public static void SetValueController(this IPropertyBase property, string valueController)
        {
            if (!LinkedWithEnum(property))
            {
                // Without an enumeration, a null controller value leaves the property unchanged.
                if(valueController != null)
                    property.Value = valueController;
                return;
            }
            // An exact string match is required. A null valueController matches only an item whose
            // ValueController is null.
            var sv = FirstEnumByValueController(property.Definition, valueController);
            if(sv == null)
                throw new IndexOutOfRangeException("Недопустимое описание значения " + valueController + " в свойстве " + property.Definition.Name);
            property.Value = sv.Value;
        }

        /// <summary>
        /// Может свойство, согласно определению, иметь числовое значение
        /// </summary>
        /// <param name="propertyDefinition"></param>
        /// <returns></returns>
        public static bool IsNumberic(this IPropertyDefinition propertyDefinition)
        {
            // Bool, Date, Currency and other value types are not treated as numeric.
            switch (propertyDefinition.ValueType)
            {
                case PropertyValueType.UI1:
                case PropertyValueType.UI2:
                case PropertyValueType.UI4:
                case PropertyValueType.I1:
                case PropertyValueType.I2:
                case PropertyValueType.I4:
                case PropertyValueType.R4:
                case PropertyValueType.R8:
                    return true;
                default:
                    return false;
            }
        }
    }
}
