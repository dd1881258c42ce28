/*
 * Extension methods that answer questions about properties and their definitions, such as tags,
 * access rights, quality and enum linkage. They also convert values between stored values, OPC
 * enum codes, enum descriptions and list positions. Enum lookups find an entry by passing its
 * Value through Utilities.GetTypedValue with the definition's value type and comparing the result
 * to the stored value. EncodedValue and DecodeValue form a text round trip for saving values: byte
 * arrays become space-separated hex, enums become integers and everything else becomes
 * invariant-culture text, which DecodeValue parses back by PropertyValueType.
 */
using System;
using System.IO;
using System.Linq;
using OPCBase;
using System.Globalization;
using Utilities = OPCBase.Utils;

namespace Grid
{
  public static class PropertyExtensions
  {
    /// <summary>
    /// Formats accepted when decoding dates. FFF makes the fraction optional, so the second pattern
    /// also matches the invariant-culture text that EncodedValue writes for a DateTime.
    /// </summary>
    private static readonly string[] DateFormats = new[]
    {
      "yyyy-MM-dd HH:mm:ss.FFF",
      "MM/dd/yyyy HH:mm:ss.FFF"
    };

    /// <summary>
    /// Object numbers and GUIDs are never set by value; every other type may be.
    /// </summary>
    public static bool AllowSetPropertyValue(this PropertyType type)
    {
      return type != PropertyType.ObjectNumber && type != PropertyType.GUID;
    }

    public static bool AllowSetPropertyValue(this IPropertyDefinition def)
    {
      return def.Type.AllowSetPropertyValue();
    }

    /// <summary>
    /// A value may be copied only when it is settable and the definition carries neither the
    /// DenyPropertyCopy nor the MelnoroCalculatedAdrIEC tag.
    /// </summary>
    public static bool AllowSetAndCopyPropertyValue(this IPropertyDefinition def)
    {
      return def.Type.AllowSetPropertyValue() && !def.CheckTag(TagID.DenyPropertyCopy) &&
             !def.CheckTag(TagID.MelnoroCalculatedAdrIEC);
    }

    public static bool CheckTagOrAny(this IPropertyBase property, TagID tagid)
    {
      // AnyTag matches without reading the definition's tags at all.
      return tagid == TagID.AnyTag || property.Definition.Tags.Any(tag => tag.ID == tagid);
    }

    public static bool CheckTag(this IProperty property, TagID tagid)
    {
      return property.Definition.Tags.Any(tag => tag.ID == tagid);
    }

    public static bool CheckTag(this IPropertyBase property, TagID tagid)
    {
      return property.Definition.Tags.Any(tag => tag.ID == tagid);
    }

    public static bool CheckTag(this IPropertyDefinition def, TagID tagid)
    {
      return def.Tags.Any(tag => tag.ID == tagid);
    }

    public static bool IsWriteableValue(this IPropertyDefinition Def)
    {
      // Write-only counts as writeable; any other access right makes ReadOnly return true.
      return Def.AccessRight == AccessRight.ReadWrite || Def.AccessRight == AccessRight.Write;
    }

    public static bool ReadOnly(this IProperty property)
    {
      return !property.Definition.IsWriteableValue();
    }

    public static bool ReadOnly(this IPropertyBase property)
    {
      return !property.Definition.IsWriteableValue();
    }

    public static bool IsVirtual(this IPropertyBase property)
    {
      // Compares the enum's numeric code, so this test follows PropertyType's numbering and not
      // its member names.
      return ((int) property.Definition.Type) >= 1000000000;
    }

    public static bool IsAlmostGood(this IPropertyBase property)
    {
      // Unlike IsGood, this also accepts LastKnown.
      return property.Quality == Quality.Good || property.Quality == Quality.LastKnown;
    }

    public static bool IsGood(this IPropertyBase property)
    {
      return property.Quality == Quality.Good;
    }

    public static bool IsStaticDefinition(this IPropertyDefinition Def)
    {
      return IsStaticDefinitionId(Def.BaseID);
    }

    public static bool IsStaticDefinitionId(int baseId)
    {
      return baseId >= 2000000000;
    }

    public static OPCBase.PropertyValueType OPCValueType(this PropertyValueType type)
    {
      // Converts by numeric value, so this enum and OPCBase.PropertyValueType must keep the same
      // numbering.
      return (OPCBase.PropertyValueType) type;
    }

    /// <summary>
    /// Returns true when the definition is enum-linked, has ranges, and at least one range reaches
    /// outside the span of its OPC codes. For OPC codes 0, 1 and 3 the span is 0 to 3. A range of 0
    /// to 2 fits, while a range of 0 to 5 or of -1 to 3 makes the result true.
    /// </summary>
    public static bool IsRangeValuesHasMoreValuesThenOPCEnumValues(this IPropertyDefinition deff)
    {
      var checkResult = deff != null && deff.IsOPCEnumValue() && !deff.Ranges.IsNullOrEmpty();

      if (!checkResult)
      {
        return false;
      }

      var min = 0;
      var max = 0;

      var valueFounded = false;

      // Values cannot be empty here, because IsOPCEnumValue requires LinkedWithEnum, so min and
      // max always come from a real entry.
      foreach (var enumValue in deff.ValueEnum.Values)
      {
        if (!valueFounded)
        {
          min = enumValue.OPCValue;
          max = enumValue.OPCValue;
          valueFounded = true;
        }
        else
        {
          if(enumValue.OPCValue < min)
            min = enumValue.OPCValue;

          if(enumValue.OPCValue > max)
            max = enumValue.OPCValue;
        }
      }

      // Starts true because the ranges were already checked to be non-empty; any range outside
      // min..max clears it.
      var checkRange = !(deff == null || deff.Ranges.IsNullOrEmpty());

      if (deff != null && !deff.Ranges.IsNullOrEmpty())
      {
        foreach (var deffRange in deff.Ranges)
        {
          if (deffRange.Max > max || deffRange.Min < min)
          {
            checkRange = false;
            break;
          }
        }
      }

      return !checkRange && checkResult;
    }

    public static bool IsRangeValuesHasMoreValuesThenOPCEnumValues(this IProperty prop)
    {
      return prop != null && prop.Definition.IsRangeValuesHasMoreValuesThenOPCEnumValues();
    }

    /// <summary>
    /// Bit-mask categories are excluded even when they are linked with an enum.
    /// </summary>
    public static bool IsOPCEnumValue(this IPropertyDefinition deff)
    {
      return deff != null && (deff.ValueCategory != PropertyValueCategory.GridBitMask)
          && (deff.ValueCategory != PropertyValueCategory.GridStrBitMask) && deff.LinkedWithEnum();
    }

    public static bool IsOPCEnumValue(this IProperty prop)
    {
      // Checks linkage through the property's own ValueEnum, while the definition overload checks
      // the definition's enum.
      return prop.Definition != null && (prop.Definition.ValueCategory != PropertyValueCategory.GridBitMask)
          && (prop.Definition.ValueCategory != PropertyValueCategory.GridStrBitMask) && prop.LinkedWithEnum();
    }

    public static bool IsOPCEnumValue(this IPropertyBase prop)
    {
      return prop != null && prop.Definition != null && (prop.Definition.ValueCategory != PropertyValueCategory.GridBitMask)
          && (prop.Definition.ValueCategory != PropertyValueCategory.GridStrBitMask) && prop.LinkedWithEnum();
    }

    /// <summary>
    /// For an enum property, returns the OPC code from OPCEnumValue instead of the stored value.
    /// </summary>
    public static object GetValueAsObject(this IProperty prop)
    {
      if (prop != null)
      {
        if (!prop.IsOPCEnumValue())
        {
          return prop.Value;
        }

        return prop.OPCEnumValue;
      }

      return null;
    }

    /// <summary>
    /// Unlike the IProperty overload, an enum property here yields the matching entry's Value, or
    /// -1 when no entry matches.
    /// </summary>
    public static object GetValueAsObject(this IPropertyBase prop)
    {
      if (prop != null)
      {
        if (!prop.IsOPCEnumValue())
        {
          return prop.Value;
        }

        return GetEnumValue(prop);
      }

      return null;
    }

    /// <summary>
    /// For an enum property, returns the OPC code of the matching entry, or -1 when none matches.
    /// </summary>
    public static object GetIndexValueAsObject(this IPropertyBase prop)
    {
      if (prop != null)
      {
        if (!prop.IsOPCEnumValue())
        {
          return prop.Value;
        }

        return prop.GetOPCEnumValue();
      }

      return null;
    }

    /// <summary>
    /// An enum property takes the value as an OPC code, and Convert.ToInt32 throws on text that is
    /// not a number.
    /// </summary>
    public static void SetValueAsObject(this IProperty prop, object value)
    {
      if(prop.IsOPCEnumValue())
      {
        prop.OPCEnumValue = Convert.ToInt32(value);
        return;
      }

      prop.Value = value;
    }

    /// <summary>
    /// Enums with the Empty or Count ID, or with no values, are treated as no enum.
    /// </summary>
    public static bool LinkedWithEnum(this IProperty property)
    {
      return property.ValueEnum != null && property.ValueEnum.ID != EnumID.Empty && property.ValueEnum.ID != EnumID.Count &&
        property.ValueEnum.Values.Any();
    }

    public static bool LinkedWithEnum(this IPropertyDefinition propertyDef)
    {
      return propertyDef.ValueEnum != null && propertyDef.ValueEnum.ID != EnumID.Empty && propertyDef.ValueEnum.ID != EnumID.Count &&
        propertyDef.ValueEnum.Values.Any();
    }

    //Значение в формате OPCValue
    public static int GetOPCEnumValue(this IProperty property)
    {
      // Returns -1 either when there is no enum or when no entry matches. A null value is compared
      // as an empty string.
      if (!property.LinkedWithEnum())
        return -1;

      string s = (property.Value==null)?"":property.Value.ToString();
      foreach (var ev in property.ValueEnum.Values)
      {
        // The typed entry value and the stored value are compared as ToString text, and the first
        // matching entry wins.
        if (Utilities.GetTypedValue(ev.Value, property.Definition.ValueType.OPCValueType()).ToString().Equals(s))
          return ev.OPCValue;
      }

      return -1;
    }

    public static int GetOPCEnumValue(this IPropertyBase property)
    {
      // Uses the same search as the IProperty overload, but reads the enum from the definition.
      if (!property.LinkedWithEnum())
        return -1;

      string s = property.Value == null ? string.Empty : property.Value.ToString();
      foreach (var ev in property.Definition.ValueEnum.Values)
      {
        if (Utilities.GetTypedValue(ev.Value, property.Definition.ValueType.OPCValueType()).ToString().Equals(s))
          return ev.OPCValue;
      }

      return -1;
    }
    /// <summary>
    /// Returns the matching entry's raw Value, or a boxed -1 when the property has no enum or
    /// nothing matches, so callers get an int in both failure cases.
    /// </summary>
    public static object GetEnumValue(this IPropertyBase property)
    {
      if (!property.LinkedWithEnum())
        return -1;

      string s = property.Value == null ? string.Empty : property.Value.ToString();
      foreach (var ev in property.Definition.ValueEnum.Values)
      {
        if (Utilities.GetTypedValue(ev.Value, property.Definition.ValueType.OPCValueType()).ToString().Equals(s))
          return ev.Value;
      }

      return -1;
    }

    //Значение в формате OPCValue
    public static int GetOPCEnumValue(this IPropertyDefinition propertyDef)
    {
      if (!propertyDef.LinkedWithEnum())
        return -1;

      // Uses the definition's default value; both null and DBNull compare as an empty string.
      string s = propertyDef.DefaultValue==null || propertyDef.DefaultValue == DBNull.Value ? string.Empty : propertyDef.DefaultValue.ToString();
      foreach (var ev in propertyDef.ValueEnum.Values)
      {
        if (Utilities.GetTypedValue(ev.Value, propertyDef.ValueType.OPCValueType()).ToString().Equals(s))
          return ev.OPCValue;
      }

      return -1;
    }

    public static void SetOPCEnumValue(this IProperty property, int opcEnumValue)
    {
      // Throws when the property is not linked, and throws IndexOutOfRangeException when no entry
      // has the given OPC code. Otherwise it stores the Value of the first matching entry.
      if (!property.LinkedWithEnum())
        throw new InvalidOperationException("Свойство не связано с перечислением");

      foreach (IEnumValue ev in property.ValueEnum.Values)
      {
        if (ev.OPCValue == opcEnumValue)
        {
          property.Value = ev.Value;
          return;
        }
      }
      throw new IndexOutOfRangeException("Недопустимый индекс значения свойства");
    }


    public static string GetValueDescription(this IProperty Property)
    {
      if (!Property.LinkedWithEnum())
        return Property.Value == null ? string.Empty : Property.Value.ToString();
      foreach (IEnumValue ev in Property.ValueEnum.Values)
      {
        object val = Utilities.GetTypedValue(ev.Value, Property.Definition.ValueType.OPCValueType());
        // Equals on the boxed typed entry value needs the same runtime type as the stored value,
        // so a boxed int never equals a stored long. With no match, the plain value text is
        // returned.
        if (val.Equals(Property.Value))
          return ev.ValueDescription;
      }
      return Property.Value == null ? string.Empty : Property.Value.ToString(); 
    }

    public static void SetValueDescription(this IProperty Property, string valueDescription)
    {
      // Without an enum, the description text itself becomes the value. With an enum, the first
      // entry with that exact description supplies the value, and an unknown description throws.
      if (!Property.LinkedWithEnum())
      {
        Property.Value = valueDescription;
        return;
      }
      foreach (IEnumValue ev in Property.ValueEnum.Values)
      {
        if (ev.ValueDescription == valueDescription)
        {
          Property.Value = ev.Value;
          return;
        }
      }
      throw new IndexOutOfRangeException("Недопустимое описание значения");
    }

    /// <summary>
    /// Returns the zero-based position in Values of the entry whose OPC code equals OPCEnumValue.
    /// For codes 10, 20 and 30 and an OPCEnumValue of 20, the result is 1. Returns -1 when the code
    /// is absent or the property is unlinked.
    /// </summary>
    public static int GetOPCValueIndex(this IProperty Property)
    {
      if (!Property.LinkedWithEnum())
        return -1;
      int i=0;
      int val = Property.OPCEnumValue;
      foreach (IEnumValue ev in Property.ValueEnum.Values)
      {
        if (ev.OPCValue == val)
          return i;
        ++i;
      }
      return -1;
    }

    public static void SetOPCValueIndex(this IProperty Property, int Index)
    {
      if (!Property.LinkedWithEnum())
        throw new InvalidOperationException("Свойство не связано с перечислением");
      // Index is a position in Values, as returned by GetOPCValueIndex, not an OPC code.
      Property.Value = Property.ValueEnum.Values[Index].Value;
    }

    public static PropertyType Type(this IProperty Property)
    {
      return Property.Definition.Type;
    }

    /// <summary>
    /// Возвращает строку со значением свойства, пригодную для сохранения свойства, записи в файл и т.п.
    /// </summary>
    /// <param name="Property">Свойство</param>
    /// <returns></returns>
    public static string EncodedValue(this IProperty Property)
    {
      // Null stays null rather than becoming an empty string, so DecodeValue gives null back.
      if (Property.Value == null) return null;

      if (Property.Definition.ValueType == PropertyValueType.Array)
      {
        // BitConverter writes "0A-FF" for the bytes 0x0A and 0xFF, and the dashes become spaces,
        // giving "0A FF".
        return BitConverter.ToString(Property.Value as byte[]).Replace("-", " ");
      }
      // Invariant culture keeps decimal points and dates in one fixed form that DecodeValue
      // parses.
      return Convert.ToString(Property.Value, CultureInfo.InvariantCulture);
    }

    public static string EncodedValue(this object value)
    {
      if (value == null) 
        return null;

      // Chooses the hex form by runtime type here, because there is no definition to consult.
      if (value is byte[])
      {
        return BitConverter.ToString(value as byte[]).Replace("-", " ");
      }
    
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static bool IsType(this IProperty property, PropertyType type)
    {
      return property != null && property.Definition.Type == type;
    }

    public static bool IsType(this IPropertyBase property, PropertyType type)
    {
      return property != null && property.Definition.Type == type;
    }

    public static bool IsType(this IPropertyDefinition property, PropertyType type)
    {
      return property != null && property.Type == type;
    }

    /// <summary>
    /// Возвращает строку со значением свойства, пригодную для сохранения свойства, записи в файл и т.п.
    /// </summary>
    /// <param name="Property">Свойство</param>
    /// <returns></returns>
    public static string EncodedValue(this IPropertyBase Property)
    {
      return EncodedValue(Property.Definition, Property.Value);
    }

    public static string EncodedValue(this IPropertyDefinition definition, object value)
    {
      if (value == null) return null;

      if (definition.ValueType == PropertyValueType.Array)
      {
        return BitConverter.ToString(value as byte[]).Replace("-", " ");
      }

      // to text
      if (value is Enum)
      {
        // Enums are written as their integer value, so a member with value 3 becomes "3" and later
        // decodes as a number.
        return Convert.ToInt64(value).ToString();
      }
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// возвращает объект заданного типа, вычисленный из строки, сформированной EncodedValue
    /// </summary>
    /// <param name="Value">Строка, сформированная EncodedValue</param>
    /// <param name="type">Тип возвращаемого значения</param>
    /// <returns></returns>
    public static object DecodeValue(this string Value, PropertyValueType type)
    {
      // Null in gives null out. For numeric, currency and bool types, an empty or whitespace
      // string gives zero or false instead of throwing.
      if (Value == null) return null;

      switch (type)
      {
        case PropertyValueType.I1:
          // The integer conversions pass no culture, so they parse by the current culture's number
          // rules.
          return String.IsNullOrWhiteSpace(Value) ? (sbyte)0 : Convert.ToSByte(Value);
        case PropertyValueType.I2:
          return String.IsNullOrWhiteSpace(Value) ? (Int16)0 : Convert.ToInt16(Value);
        case PropertyValueType.I4:
          return String.IsNullOrWhiteSpace(Value) ? 0 : Convert.ToInt32(Value);
        case PropertyValueType.R4:
          return String.IsNullOrWhiteSpace(Value) ? 0f : Convert.ToSingle(Value, CultureInfo.InvariantCulture);
        case PropertyValueType.R8:
          if (String.IsNullOrWhiteSpace(Value))
          {
            return 0d;
          }
          // Any text that contains NAN, in any letter case, decodes as NaN before Convert is
          // tried.
          if (Value.ToUpper().Contains("NAN"))
          {
            return Double.NaN;
          }
          return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
        case PropertyValueType.String:
          return Value;
        case PropertyValueType.UI1:
          return String.IsNullOrWhiteSpace(Value) ? (byte)0 : Convert.ToByte(Value);
        case PropertyValueType.UI2:
          return String.IsNullOrWhiteSpace(Value) ? (UInt16)0 : Convert.ToUInt16(Value);
        case PropertyValueType.UI4:
          return String.IsNullOrWhiteSpace(Value) ? (UInt32)0 : Convert.ToUInt32(Value);
        case PropertyValueType.Date:
          {
            if (String.IsNullOrWhiteSpace(Value))
            {
              return DateTime.FromOADate(0);
            }
            // Both "0" and text that fits neither format fall back to FromOADate(0), so dates
            // never throw here.
            if (Value == "0")
            {
              return DateTime.FromOADate(0);
            }
            DateTime date;
            return DateTime.TryParseExact(Value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out date) ? date : DateTime.FromOADate(0);
          }
        case PropertyValueType.Currency:
          return String.IsNullOrWhiteSpace(Value) ? decimal.Zero : Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
        case PropertyValueType.Bool:
          bool bresult;
          // Accepts "True" or "False" in any case first, then treats any nonzero integer as true;
          // other text makes Convert.ToInt32 throw.
          if (Boolean.TryParse(Value, out bresult))
          {
            return bresult;
          }
          return !String.IsNullOrWhiteSpace(Value) && Convert.ToBoolean(Convert.ToInt32(Value));
        case PropertyValueType.Array:
          {
            // Dashes, spaces and line breaks are removed so the input can come from either
            // BitConverter or EncodedValue. For example, "0A FF" becomes "0AFF" and decodes to the
            // two bytes 0x0A and 0xFF.
            Value = Value.Replace("-", "");
            Value = Value.Replace(" ", "").Replace("\n", "").Replace("\r", "");
            // The integer division drops a trailing odd hex digit.
            var l = Value.Length / 2;
            var result = new byte[l];
            using (var str = new StringReader(Value))
            {
              for (int i = 0; i < l; i++)
              {
                result[i] = Convert.ToByte(string.Concat((char)str.Read(), (char)str.Read()), 16);
              }
            }
            return result;
          }
        default:
          return null;
      }
    }

    /// <summary>
    /// Устанавливает в свойство значение, закодированное строкой типа, сформированном в EncodedValue
    /// </summary>
    /// <param name="property">Свойство, которому присваиваеться значение</param>
    /// <param name="encodedValue">Строка, из которой декодируется значение</param>
    public static void SetFromEncodedValue(this IProperty property, string encodedValue)
    {
      property.Value = DecodeValue(encodedValue, property.Definition.ValueType);
    }

    public static void SetFromEncodedValue(
      this IPropertyBase property,
      string value,
      DateTime? timestamp = null,
      Quality quality = Quality.LocalOverride)
    {
      // Passes the decoded value to Set with LocalOverride quality unless the caller gives another
      // quality; a null timestamp is passed on as it is.
      property.Set(DecodeValue(value, property.Definition.ValueType), timestamp, quality);
    }

    public static string ProtocolSpecification(this IProperty property, string protocol)
    {
      // Protocol names compare with string.Equals, which is ordinal and case-sensitive. The first
      // matching specification wins, and no match gives an empty string.
      var protocolSpecification = property.Definition.ProtocolSpecifications.FirstOrDefault(p => p.Protocol.Equals(protocol));
      return (protocolSpecification != null) ? protocolSpecification.Specification : string.Empty;
    }

    public static string ProtocolSpecification(this IPropertyBase property, string protocol)
    {
      var protocolSpecification = property.Definition.ProtocolSpecifications.FirstOrDefault(p => p.Protocol.Equals(protocol));
      return (protocolSpecification != null) ? protocolSpecification.Specification : string.Empty;
    }

    public static string ProtocolSpecification(this IPropertyDefinition property, string protocol)
    {
      var protocolSpecification = property.ProtocolSpecifications.FirstOrDefault(p => p.Protocol.Equals(protocol));
      return (protocolSpecification != null) ? protocolSpecification.Specification : string.Empty;
    }

    public static bool ValueEquals(this IProperty left, IProperty right)
    {
      // The same reference, including two nulls, counts as equal; otherwise the values are
      // compared with the object overload.
      if (left == right) return true;
      if (left == null || right == null) return false;
      return ValueEquals(left.Value, right.Value);
    }

    public static bool ValueEquals(this IPropertyBase left, IPropertyBase right)
    {
      if (left == right) return true;
      if (left == null || right == null) return false;
      return ValueEquals(left.Value, right.Value);
    }

    public static bool ValueEquals(this object left, object right)
    {
      if (left == right) return true;
      if (left == null || right == null) return false;
      // Runtime types must match exactly, so a boxed int 1 and a long 1 differ. Byte arrays
      // compare element by element instead of by reference.
      if (!left.GetType().Equals(right.GetType())) return false;
      if (left is byte[]) return (left as byte[]).SequenceEqual((byte[])right);
      return left.Equals(right);
    }

    public static bool HaveProperties(this IObject @object, params PropertyType[] types)
    {
      // With no types given, the result is true.
      return types.All(p => @object.PropertyByType(p) != null);
    }

    public static bool IsGood(this Quality q)
    {
      // Masks with the Good bits, so extra flag bits still count as good; IsUncertain applies the
      // same mask and compares the result with Uncertain.
      return (q & Quality.Good) == Quality.Good;
    }

    public static bool IsUncertain(this Quality q)
    {
      return (q & Quality.Good) == Quality.Uncertain;
    }

  }
}
