namespace Melnoro.CfgFiles.Common.Wrappers.Uf
{
  /// <summary>
  /// Типы сублоков входящих в состав модулей УСО.
  /// </summary>
  public enum SubblokType
  {
    /// <summary>
    /// Сублок ТС2.
    /// </summary>
    TS2 = 0x01,
    /// <summary>
    /// Сублок ТИ.
    /// </summary>
    TI = 0x02,
    /// <summary>
    /// Сублок ТУ.
    /// </summary>
    TU = 0x04,
    /// <summary>
    /// Сублок ТИТ.
    /// </summary>
    TIT = 0x05,
    /// <summary>
    /// Сублок ТС3.
    /// </summary>
    TS3 = 0x07,
    /// <summary>
    /// Сублок ТИ4.
    /// </summary>
    TII2 = 0x08,
    /// <summary>
    /// Сублок ЦП2.
    /// </summary>
    CP2 = 0x09
  }
}
