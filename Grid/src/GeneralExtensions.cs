/*
 * Extension helpers that read an enum member's Description attribute and turn strings into raw
 * UTF-16 bytes and back.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace Grid
{
  public static class GeneralExtensions
  {
    #region string

    /// <summary>
    /// Returns the first DescriptionAttribute text, or the member name when the attribute is
    /// absent. Returns an empty string when the value matches no single named field, as with a
    /// combination of flags.
    /// </summary>
    public static string DescriptionExt(this Enum enumObj)
    {
      FieldInfo fieldInfo = enumObj.GetType().GetField(enumObj.ToString());
      if (fieldInfo == null)
        return string.Empty;
      object[] attribArray = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
      if (attribArray.Length == 0)
        return enumObj.ToString();
      DescriptionAttribute attrib = attribArray[0] as DescriptionAttribute;
      return attrib != null ? attrib.Description : string.Empty;
    }

    public static byte[] GetBytes(this string str)
    {
      // Copies two bytes per char, raw and in machine byte order, with no encoding header or
      // length prefix; GetString reverses it.
      byte[] bytes = new byte[str.Length*2];
      Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
      return bytes;
    }

    public static string GetString(this byte[] bytes)
    {
      char[] chars = new char[bytes.Length/2];
      Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
      return new string(chars);
    }

    #endregion
  }
}
