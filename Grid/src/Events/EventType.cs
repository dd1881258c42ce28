namespace Grid.Events
{
    /// <summary>
    /// Тип события
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Требуемый параметр не считан
        /// </summary>
        NoAnswer = 1300005
    }
}
