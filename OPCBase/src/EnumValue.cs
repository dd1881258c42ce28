/*
 * Carries one enumeration entry: an ID, an integer OPC value and three strings (description, value
 * and controller value), all fixed at construction.
 */
namespace OPCBase
{
  public class EnumValue : IEnumValue
  {
    private readonly int _id;
    private readonly int _opcValue;
    private readonly string _valueDescription;
    private readonly string _valueController;
    private readonly string _value;

    #region IEnumValue Members

    public int ID
    {
      get { return _id; }
    }

    public int OPCValue
    {
      get { return _opcValue; }
    }

    public string ValueDescription
    {
      get { return _valueDescription; }
    }

    public string Value
    {
      get { return _value; }
    }

    public string ValueController
    {
      get { return _valueController; }
    }

    #endregion

    /// <summary>
    /// The arguments take value before valueController, the reverse of the field order above, so
    /// swapping them mixes up the two strings without any error.
    /// </summary>
    public EnumValue(int id, int opcValue, string valueDescription, string value, string valueController)
    {
      _id = id;
      _opcValue = opcValue;
      _valueDescription = valueDescription;
      _value = value;
      _valueController = valueController;
    }
  }
}
