namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    ///  Interfaces code.
    /// </summary>
    public enum KP_InterfaceGroup
    {
        /// <summary>
        /// Group codes are the same numbers as the matching bases in KP_Interface.
        /// </summary>
        Service = 0,
        CAN = 100,
        RS232 = 200,
        Optoport = 301,
        RS485 = 400,
        LAN = 500,
        I41 = 41,
    }
}
