namespace Melnoro.IKPBasis.KP
{
    public enum KP_CommonStatus_TimeSynchronization
    {
        /// <summary>
        /// Absent is explicitly 0; FromClockRadio..FromNTP follow as 1..4.
        /// </summary>
        Unknown = -1,

        /// <summary> Отсутствует </summary>        
        Absent = 0,

        /// <summary> Радиочасы </summary>        
        FromClockRadio,

        /// <summary> Внутрисистемное время </summary>        
        FromKP,

        /// <summary>Сервер</summary>
        FromServer,

        /// <summary> Синхронизация от КП Ethernet </summary>        
        FromNTP
    }
}
