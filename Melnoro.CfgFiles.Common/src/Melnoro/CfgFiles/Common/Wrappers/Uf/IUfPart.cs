namespace Melnoro.CfgFiles.Common.Wrappers.Uf {
  /// <summary>
  /// Описатель файла в пакетном устройстве UF.
  /// </summary>
  public interface IUfPart {
    /// <summary>
    /// Полное имя файла.
    /// </summary>
    string Filename { get; }
    
    /// <summary>
    /// Содержимое файла.
    /// </summary>
    byte[] FileData { get; }
    
    /// <summary>
    /// Выполнить сериализацию описателя.
    /// </summary>
    byte[] Serialize();
  }
}
