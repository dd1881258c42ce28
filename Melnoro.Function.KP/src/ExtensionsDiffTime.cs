namespace Melnoro.Function.KP
{
    /// <summary>
    /// Разница времени КЭЭ в минутах.
    /// </summary>
    public static class ExtensionsDiffTime
    {
        /// <summary>
        /// Минуты по индексу из кода события: 0, 15, 30 или 45.
        /// </summary>
        public static int GetDiffTimeMinutes(EventsDiffTimeMinutes index)
        {
            return (int)index * 15;
        }
    }
}
