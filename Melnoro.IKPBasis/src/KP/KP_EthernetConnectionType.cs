namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Тип соединения по ethernet
    /// </summary>
    public enum KP_EthernetConnectionType
    {
        /// <summary> Неизвестно </summary>        
        Unknown = 0, //не используется больше с 05.11.14

        /// <summary> Telnet </summary>        
        Telnet = 1,

        /// <summary> IEC104 </summary>        
        IEC104 = 2,
        CTS_ETH64 = 3,
        Client = 4,
        Ethernet = 5,
        Ethernet_Special = 6,
        IEC101_104 = 7,
        LAN_KDU = 8,
        None = 9,
        NotConnected = 10,
        OverLan = 11,
        Server = 12,
        TCPIP = 13,
    }
}
