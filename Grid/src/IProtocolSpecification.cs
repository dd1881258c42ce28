namespace Grid
{
    /// <summary>
    /// Спецификация протокола.
    /// </summary>
    public interface IProtocolSpecification
    {
        /// <summary>
        /// Pairs a protocol name with its specification text.
        /// </summary>
        string Protocol { get; }
        string Specification { get; }
    }
}
