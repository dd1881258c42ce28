/*
 * Extension methods that read typed values from a string-to-string dictionary, falling back to a
 * default when the key is absent or its text is blank.
 */
namespace Melnoro.CfgFiles.Common.Wrappers
{
  using System;
  using System.Collections.Generic;

  public static class PairValues
  {
    public static T GetValue<T>(this Dictionary<string, string> pairs, string key, T defaultValue = default(T))
    {
      // A missing key yields the default's own text, which then goes through the same conversion
      // below; a null default with a missing key returns the default directly.
      var strValue = GetValue(pairs, key, defaultValue != null ? defaultValue.ToString() : null);
      if (string.IsNullOrWhiteSpace(strValue))
      {
        return defaultValue;
      }

      var enumType = typeof(T);
      if (enumType.IsEnum)
      {
        // Enum values are stored as integer text, so "3" becomes the enum member whose value is 3.
        return (T)Enum.ToObject(enumType, Convert.ToInt64(strValue));
      }

      return (T)Convert.ChangeType(strValue, typeof(T));
    }

    public static string GetValue(this Dictionary<string, string> pairs, string key, string defaultValue = null)
    {
      return pairs.TryGetValue(key, out var value) ? value : defaultValue;
    }
  }
}
