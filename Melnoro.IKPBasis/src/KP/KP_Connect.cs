namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Протоколы
    /// </summary>
    public enum KP_Connect
    {
        /// <summary>
        /// Ethernet and Iec60870_104 share 0x01, so converting 0x01 to a name yields either one;
        /// compare values, not names.
        /// </summary>
        Iec60870_101 = 0,

        /// <summary>
        /// Иначе: Телесигнал, телеуправление, телеизмерение + прямой опрос
        /// </summary>
        Ethernet = 0x01, //совпадает с OPEN_IEC104

        //для тех, кто не знает: Ethernet = Iec60870-104         
        Iec60870_104 = 0x01,

        /// <summary>
        /// Codes jump from 0x02 to 0x40; TelnetFtp..HdlcOm occupy 0x40..0x43.
        /// </summary>
        TcpConnect = 0x02,

        /// <summary> Telnet & FTP & Plugin </summary>        
        TelnetFtp = 0x40,

        /// <summary> SSH & SFTP & Plugin </summary>        
        SshSftp = 0x41,

        /// <summary> Modbus </summary>        
        ModbusTcp = 0x42,

        /// <summary>
        /// HdlcOm is 0x43, the next code after ModbusTcp.
        /// </summary>
        HdlcOm = 0x43,
        COM = 68,
        CommonPortVLS = 69,
        Cp56 = 70,
        Direct = 71,
        IEC870_101 = 72,
        IEC870_104 = 73,
        IP = 74,
        IPNoLink = 75,
        Iec101 = 76,
        KP_SPAbonent = 77,
        LongPause = 78,
        NetTCP = 79,
        NetUDP = 80,
        Normal = 81,
        ON_IEC_101 = 82,
        ON_IEC_104 = 83,
        Serial = 84,
        Service = 85,
        Test = 89,
        V61870_101_104 = 90,
    }
}
