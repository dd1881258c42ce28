namespace Melnoro.CfgFiles.Common.TcommTbl
{
  /// <summary>
  /// Command code 25 = binary 0001 1001, the Ctrl byte given in the summary.
  /// </summary>
  public enum cmd_Mp04
  {
    /// <summary>
    /// Запрос дифференциальной квитанции, определяющей наиболее приоритетное событие с момента прихода квитанции ACKNOWLEDGE  (Ctrl= 0001 1001)
    /// </summary>
    CommandTS = 25,
  }
}
