/*
 * Interface group codes. Service, CAN, RS232, Optoport, RS485 and I41 keep the values of the same
 * names in KP_Interface, and LAN equals Ethernet there (500).
 */
namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    ///  Interfaces code.
    /// </summary>
    public enum KP_InterfaceGroup
    {
        Service = 0,
        CAN = 100,
        RS232 = 200,
        Optoport = 301,
        RS485 = 400,
        LAN = 500,
        I41 = 41,
        /// <summary>
        /// GOOSE = 503 and IEC870 = 504 equal LAN3 and LAN4 in KP_Interface, so a cast between the
        /// two enums turns these groups into LAN ports.
        /// </summary>
        GOOSE = 503,
        IEC870 = 504,
        IEC870LAN = 505,
        Interface_Green_Chanel = 510,
        Interface_Red_Chanel = 511,
        MasterScada = 514,
        Primary = 517,
        Reserv = 518,
        SPODESUSMTU = 519,
        SlaveScada = 521,
        Tcp = 522,
        Time = 523,
        USMTUEthernet = 525,
        Undefined = 526,
        control = 528,
        eIEC101Client = 529,
        eIEC101Server = 530,
        eIEC104 = 531,
        eSerial = 532,
        ИнтерфейсыVipNet = 540,
        Archive = 541,
    }
}
