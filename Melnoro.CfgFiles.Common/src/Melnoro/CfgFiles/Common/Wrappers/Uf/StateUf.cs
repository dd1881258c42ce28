namespace Melnoro.CfgFiles.Common.Wrappers.Uf {

  /// <summary>
  /// Конфигурация модуля при включении питания.
  /// </summary>
  public enum StateUf {
    /// <summary>
    /// Пустая конфигурация.
    /// </summary>
    Empty = 0x47,
    /// <summary>
    /// Конфигурация присутствует.
    /// </summary>
    Present = 0x89
  }
}
