namespace Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf {

  using Grid;

  /// <summary>
  /// Time limits for a TIT module. All four are grid properties.
  /// </summary>
  internal struct LimitsTit {
    public IPropertyBase FilterTime;
    public IPropertyBase TimeSuppressionOfRejection;
    public IPropertyBase TimeSuppressionThreshold;
    public IPropertyBase AveragingTime;
  }

  // Пределы в модулях ТМ
  public static class ModulesLimits {
    /// <summary>
    /// Количество каналов ТС модуля 04
    /// </summary>
    public const int MP04_TS = 2;

    /// <summary>
    /// Количество каналов ТИ модуля 26
    /// </summary>
    public const int ModTIT_TIT = 24;
    /// <summary>
    /// Количество каналов ТС модуля 18
    /// </summary>
    public const int ModTU_TS = 18;

    /// <summary>
    /// Количество каналов ТУ модуля 18
    /// </summary>
    public const int ModTU_TU = 12;

    /// <summary>
    /// Количество каналов ТУ модуля 19
    /// </summary>
    public const int ModUSO_TU = 4;
    /// <summary>
    /// Количество каналов ТС модуля 19
    /// </summary>
    public const int ModUSO_TS = 8;

    /// <summary>
    /// Количество каналов ТИТ модуля 19
    /// </summary>
    public const int ModUSO_TIT = 8;

    /// <summary>
    /// Количество каналов ТС модуля 20
    /// </summary>
    public const int ModTS_TS = 24;
  }
}
