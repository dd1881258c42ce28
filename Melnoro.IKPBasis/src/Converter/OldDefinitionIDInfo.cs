/*
 * Reports whether an id is a declared value of Old_DefinitionIDs.
 */
using System;
namespace Melnoro.IKPBasis.Converter
{
  public static class OldDefinitionIDInfo
  {
    public static bool IsOldKPByDefinitionID(int dicId)
    {
      return Enum.IsDefined(typeof(Old_DefinitionIDs), dicId);
    }
  }
}
