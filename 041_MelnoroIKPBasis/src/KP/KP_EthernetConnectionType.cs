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
    }
}
