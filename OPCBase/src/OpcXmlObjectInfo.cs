/*
 * Holds the attributes read from one object element of a .lib.xml file. Id and Number are -1 when
 * absent and TotalObjectCount is 0; RealObject is null except for Link objects, where it holds the
 * referenced ItemID or an empty string.
 */
namespace OPCBase
{
  /// <summary>
  /// Информация об из файла .LIB
  /// </summary>
  public class OpcXmlObjectInfo
  {
    public readonly long Type;
    public readonly long SubType;
    public readonly string Name;
    public readonly long Id;
    public readonly int Number;
    public readonly string Description;
    public readonly string RealObject;
    public readonly int TotalObjectCount;

    public OpcXmlObjectInfo(long type, long subType, string name, string description, long id, int number,
                            string realObject, int totalCount)
    {
      Type = type;
      SubType = subType;
      Name = name;
      Description = description;
      Id = id;
      Number = number;
      RealObject = realObject;
      TotalObjectCount = totalCount;
    }
  }
}
