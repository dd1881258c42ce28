/*
 * Maps each connection availability state to a fixed Russian display string.
 */
namespace Melnoro.IKPBasis.Common
{
  public static class ConnectionAvailabilityExtensions
  {
    private const string ConnectionUnknown = "Неизвестно";
    private const string ConnectionAvailable = "Доступно";
    private const string ConnectionUnavailable = "Недоступно";
    private const string CheckingConnection = "Проверка связи...";

    public static string ToName(this ConnectionAvailability availability)
    {
      switch (availability)
      {
        case ConnectionAvailability.Available:
          return ConnectionAvailable;

        case ConnectionAvailability.Unavailable:
          return ConnectionUnavailable;

        case ConnectionAvailability.CheckingConnection:
          return CheckingConnection;

        // Any value not matched above falls back to the unknown text, including integers cast to
        // the enum that it does not declare.
        default:
          return ConnectionUnknown;
      }
    }
  }
}
