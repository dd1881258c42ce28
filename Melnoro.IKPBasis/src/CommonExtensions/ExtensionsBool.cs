namespace Melnoro.IKPBasis.CommonExtensions
{
  public static class ExtensionsBool
  {
    public const int ValueT = 1;
    public const int ValueF = 0;

    /// <summary>
    /// Для получения сообщений базы об исключениях
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsTrue(this int value)
    {
      // Tests only the lowest bit. For example, 1 and 3 are true, while 0 and 2 are false.
      return (value & ValueT) == ValueT;
    }

    /// <summary>
    /// "Булево значение" в "Значение"
    /// </summary>
    /// <param name="value"></param>
    /// <param name="inverse">Обратное значение</param>
    /// <returns></returns>
    public static int ToInt(this bool value, bool inverse = false)
    {
      // Written as a two-way branch so that the inverse flag is easy to read: false → 0 or 1 when
      // inverted, true → 1 or 0 when inverted.
      if (value == false) //dot not simplify
      {
        return inverse ? ValueT : ValueF;
      }

      return inverse ? ValueF : ValueT;
    }

    private const string T_Value1 = "1";
    private const string T_Valuet = "t";
    private const string T_ValueT = "T";
    private const string T_Valuetrue = "true";
    private const string T_ValueTrue = "True";
    private const string T_Valuey = "y";
    private const string T_ValueY = "Y";
    private const string T_Valueyes = "yes";
    private const string T_ValueYES = "YES";

    /// <summary>
    /// Для получения параметрово из таблиц БД
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsTrue(this string value)
    {
      // A null value throws NullReferenceException on Trim. Surrounding spaces are removed first,
      // so " yes " is true. Matching is case-sensitive against this list only, so "TRUE", "Yes"
      // and "Y " trimmed to "Y" behave differently: "TRUE" and "Yes" are false, "Y" is true. Any
      // other text, including an empty string, is false.
      switch (value.Trim())
      {
        case T_Valuetrue:
        case T_ValueTrue:
        case T_Valueyes:
        case T_ValueYES:
        case T_Value1:
        case T_ValueT:
        case T_ValueY:
        case T_Valuet:
        case T_Valuey:
          return true;

        default:
          return false;
      }
    }
  }
}
