namespace Melnoro.IKPBasis.KP
{
    /// <summary> Протокол адресации </summary>
    public enum KP_AddresingProtocol
    {
        /// <summary>
        /// Implicit values: IEC60870 is 0, DLMS is 1.
        /// </summary>
        IEC60870,
        DLMS
    }
}
