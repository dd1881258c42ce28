namespace Melnoro.CfgFiles.Common.Wrappers.Uf {

  /// <summary>
  /// Типы файлов используемые при паковке.
  /// </summary>
  /// <remarks>
  /// Используется ограниченный диапазон значений, поэтому тип переменной определен как byte.
  /// </remarks>
  public enum ETypeFile : byte {
    /// <summary>
    /// Csv-файл организации канальной структуры.
    /// </summary>
    ChannelCsv = 1,
    /// <summary>
    /// Csv-файл уставок и журналов.
    /// </summary>
    DeviceCsv = 2,
    /// <summary>
    /// Csv-файл пертиссиона и вычислительных сущностей.
    /// </summary>
    OtherCsv = 3
  }
}
