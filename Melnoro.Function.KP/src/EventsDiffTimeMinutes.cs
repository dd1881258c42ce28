namespace Melnoro.Function.KP
{
    /// <summary>
    /// Минуты разницы времени КЭЭ: индекс (0..3) из битов 12 и 13 кода события.
    /// </summary>
    public enum EventsDiffTimeMinutes
    {
        Min00 = 0,
        Min15 = 1,
        Min30 = 2,
        Min45 = 3,
    }
}
