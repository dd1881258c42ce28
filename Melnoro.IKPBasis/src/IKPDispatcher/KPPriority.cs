namespace Melnoro.IKPBasis.IKPDispatcher
{
    /// <summary>
    /// Приоритет ключа.
    /// </summary>
    public enum KPPriority
    {
        /// <summary>
        /// Обычный.
        /// </summary>
        Normal,

        /// <summary>
        /// Высокий.
        /// </summary>
        High,
        KPP_HIGH = 2,
    }
}
