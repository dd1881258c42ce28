namespace Melnoro.Function.KP
{
    /// <summary>
    /// Вид маршрута шлюза: шлюз по умолчанию или шлюз интерфейса.
    /// </summary>
    public enum RouteType
    {
        Default,
        Gateway,
    }
}
