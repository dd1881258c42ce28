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
        // The serial ports a device supports (HelperTasks: SUPPORTED_INTERFACE_SERIAL), the group of KP_Interface.Serial1.
        EGSM = RS485,
        ETHERNET = 502,
        GOOSE = 503,
        IEC870 = 504,
        IEC870LAN = 505,
        InterfaceCAN = 506,
        InterfaceEth = 507,
        InterfaceRS232 = 508,
        InterfaceRS485 = 509,
        Interface_Green_Chanel = 510,
        Interface_Red_Chanel = 511,
        KP_InterfaceGroupLAN = 513,
        MasterScada = 514,
        // The port kinds of the IU channel files (CSVSets.TypeChannel writes them, GetInterface reads them back as
        // 100+n, 200+n, 400+n): the CAN, RS-232 and RS-485 groups.
        OpcPort = CAN,
        POI41 = 516,
        Primary = 517,
        Reserv = 518,
        SPODESUSMTU = 519,
        SerialPort = 520,
        SlaveScada = 521,
        Tcp = 522,
        Time = 523,
        TsKanal = RS232,
        USMTUEthernet = 525,
        Undefined = 526,
        WaitPort = RS485,
        control = 528,
        eIEC101Client = 529,
        eIEC101Server = 530,
        eIEC104 = 531,
        eSerial = 532,
        ИнтерфейсыCAN = 536,
        ИнтерфейсыLAN = 537,
        ИнтерфейсыRS232 = 538,
        ИнтерфейсыRS485 = 539,
        ИнтерфейсыVipNet = 540,
        Archive = 541,
    }
}
