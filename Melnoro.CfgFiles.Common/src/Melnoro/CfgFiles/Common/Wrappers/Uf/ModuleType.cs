namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
  /// <summary>
  /// Типы модулей УСО.
  /// </summary>
  public enum ModuleType : byte
  {
    /// <summary>
    /// Модуль 19, Универсальный Сигнальный Модуль (22006)
    /// </summary>
    USO = 0x01,
    /// <summary>
    /// Модуль 20, Модуль ТС- присоединения
    /// </summary>
    TS = 0x02,
    /// <summary>
    /// Модуль 18, Модуль Телеуправления
    /// </summary>
    TU = 0x03,
    /// <summary>
    /// Модуль 26, Модуль ТИТ- присоединения
    /// </summary>
    TIT = 0x04,
    /// <summary>
    /// Модуль 04-й версии.
    /// </summary>
    MP04 = 0x90
  }
}
