namespace Melnoro.IKPBasis.TM
{
    /// <summary>
    /// Типы дискретных входов ТМ
    /// </summary>
    public enum ETypeEvent
    {
        /// <summary>
        /// Zero means the input has no assigned event type.
        /// </summary>
        None = 0,
        Lid = 1,
        Door = 2,
    }
}
