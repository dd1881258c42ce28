using System;

namespace OPCBase
{
  /// <summary>
  /// Если соедненение не удалось - аргумент события.
  /// </summary>
  public class ConnectionFailArg : EventArgs
  {
    /// <summary>
    /// Note the assignment order differs from the parameter order; each value still goes to its
    /// matching property.
    /// </summary>
    public ConnectionFailArg(string connectionString, string errorMessage)
    {
      ErrorMessage = errorMessage;
      ConnectionString = connectionString;
    }

    /// <summary>
    /// Строка подключения.
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    /// Сообщение об ошибке.
    /// </summary>
    public string ErrorMessage { get; set; }
  }
}
