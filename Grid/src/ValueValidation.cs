/*
 * Checks a proposed property value against its definition and returns a ValidationResult.
 * ValidateValue dispatches by value type: numeric and bool values go through range and step
 * checks, and enum-linked ones must also match an enum entry or, for bitmask categories, be built
 * only from enum bits. Strings are checked against a regular expression and length limits. Values
 * of other types, and null values, pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Grid
{
    public static class ValueValidation
    {
        public static ValidationResult ValidateValue(this IPropertyDefinition propertyDefinition, object value,
            IEnumerable<IValueRange> ranges = null)
        {
            if (value == null)
                return ValidationResult.Valid;
            if (propertyDefinition.IsNumberic() || propertyDefinition.ValueType == PropertyValueType.Bool)
            {
                // A caller-supplied ranges collection replaces the definition's ranges whenever it
                // is not null, even if it is empty.
                if (propertyDefinition.LinkedWithEnum())
                    return ValidateEnumeratedValue(propertyDefinition, ranges ?? propertyDefinition.Ranges, value);
                else
                    return ValidateNumericValue(propertyDefinition, ranges ?? propertyDefinition.Ranges, value);
            }
            else if (propertyDefinition.ValueType == PropertyValueType.String)
                return ValidateStringValue(propertyDefinition, value);
            return ValidationResult.Valid;
        }

        private static ValidationResult ValidateStringValue(IPropertyDefinition propertyDefinition, object value)
        {
            if (value == null)
                return ValidationResult.Valid;

            var result = ValidationResult.Valid;
            var s = value.ToString();

            var re = propertyDefinition.RegularExpression();
            if (!String.IsNullOrEmpty(re))
            {
                // Regex.IsMatch succeeds on a match anywhere in the string, so an unanchored
                // pattern such as [0-9] accepts "a1b"; a failed match returns Invalid before the
                // lengths are checked.
                var regex = new Regex(re);
                result = regex.IsMatch(s) ? ValidationResult.Valid : ValidationResult.Invalid;
            }

            if (result != ValidationResult.Valid)
                return result;

            if (s.Length < propertyDefinition.MinLength())
                return ValidationResult.TooShort;
            if (s.Length > propertyDefinition.MaxLength())
                return ValidationResult.TooLong;

            return ValidationResult.Valid;
        }

        private static ValidationResult ValidateEnumeratedValue(IPropertyDefinition property, IEnumerable<IValueRange> ranges, System.Object value)
        {
            var result = ValidateNumericValue(property, ranges, value);
            if (result != ValidationResult.Valid)
                return result;

            // When ranges are present, passing the numeric range check is enough and the enum list
            // is not consulted.
            if (!property.LinkedWithEnum() || !ranges.IsNullOrEmpty())
                return ValidationResult.Valid;

            if (property.ValueCategory == PropertyValueCategory.GridBitMask || property.ValueCategory == PropertyValueCategory.GridStrBitMask)
                return ValidateBitMaskValue(property, ranges, value);

            try
            {
                var dval = Convert.ToDouble(value);
                // Enum values are compared as doubles within 0.000005, so a value of 2 matches an
                // entry stored as 2.0.
                return property.ValueEnum.Values.Any(enumDef =>
                    Math.Abs(Convert.ToDouble(enumDef.Value) - dval) < 0.000005)
                    ? ValidationResult.Valid
                    : ValidationResult.OutOfRange;
            }
            catch (Exception)
            {
                return ValidationResult.Invalid;
            }
        }

        private static ValidationResult ValidateBitMaskValue(IPropertyDefinition propertyDefinition, IEnumerable<IValueRange> ranges,
            System.Object value)
        {
            if (!propertyDefinition.LinkedWithEnum())
                return ValidationResult.Valid;

            if (propertyDefinition.ValueCategory != PropertyValueCategory.GridBitMask &&
                propertyDefinition.ValueCategory != PropertyValueCategory.GridStrBitMask)
                return ValidationResult.Valid;

            try
            {
                var uVal = Convert.ToUInt64(value);

                // Each set bit is checked on its own: 5 has bits 1 and 4, so both 1 and 4 must be
                // enum values, and an entry of 5 alone is not enough. Zero has no set bits and
                // passes; a negative or non-numeric value fails conversion and yields Invalid.
                for (int j = 0; j < 64; j++)
                {
                    var mask = (ulong)System.Math.Pow(2, j);
                    if ((uVal & mask) == 0)
                        continue;

                    if (!IsSupportedMask(mask, propertyDefinition.ValueEnum.Values, ranges))
                        return ValidationResult.OutOfRange;
                }

                return ValidationResult.Valid;
            }
            catch (Exception)
            {
                return ValidationResult.Invalid;
            }
        }

        private static bool IsSupportedMask(ulong bitMask, IEnumerable<OPCBase.IEnumValue> enumValues, IEnumerable<IValueRange> ranges)
        {
            if (ranges != null && ranges.Any())
            {
                // When ranges are given, the single-bit mask must also fall inside at least one of
                // them.
                if (!ranges.Any(range => range.Min <= bitMask && bitMask <= range.Max))
                    return false;
            }
            return enumValues.Any(enumDef => Convert.ToUInt64(enumDef.Value) == bitMask);
        }

        private static ValidationResult ValidateNumericValue(IPropertyDefinition propertyDefinition, IEnumerable<IValueRange> ranges, object value)
        {
            try
            {
                var dval = Convert.ToDouble(value);
                // The value passes if any one range holds it. For types other than R8, the value
                // must also be a whole multiple of Step counted from zero, within 0.00005: with
                // Step 0.5, 2.5 gives 5 and passes, and 2.3 gives 4.6 and fails; with Min 1 and
                // Step 2, 2 passes because 2/2 is 1.
                if (ranges != null && ranges.Any())
                    return ranges.Any(range =>
                    {
                        if (dval < range.Min || dval > range.Max)
                            return false;
                        if (propertyDefinition.ValueType == PropertyValueType.R8)
                            return true;
                        var d = (dval / range.Step);
                        if (Math.Abs(d - Math.Round(d)) > 0.00005)
                            return false;
                        return true;
                    })
                        ? ValidationResult.Valid
                        : ValidationResult.OutOfRange;
                else
                    return ValidationResult.Valid;
            }
            catch (Exception)
            {
                return ValidationResult.Invalid;
            }
        }
    }
}
