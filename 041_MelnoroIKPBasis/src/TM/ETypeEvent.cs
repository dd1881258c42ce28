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
        CabinetDoors = 3,
        DoorOpening = 4,
        LidOpening = 5,
        NoNTypeEvent = 6,
        OpeningBox = 7,
        TerminalBox = 8,
        Unknown = 9,
    }
}
