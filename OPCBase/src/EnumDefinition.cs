/*
 * Holds a named enumeration: an ID, a name and its list of values. The constructor keeps the
 * caller's list itself rather than a copy, so later changes to that list show through Values.
 */
using System.Collections.Generic;

namespace OPCBase
{
  public class EnumDefinition : IEnumDefinition
  {
    private readonly int FID;
    private readonly string FName;
    private readonly IList<IEnumValue> FValues;

    #region IEnumDefinition Members

    public int ID
    {
      get { return FID; }
    }

    public string Name
    {
      get { return FName; }
    }

    public IList<IEnumValue> Values
    {
      get { return FValues; }
    }

    #endregion

    public EnumDefinition(int id, string name, IList<IEnumValue> values)
    {
      FID = id;
      FName = name;
      FValues = values;
    }
  }
}
