namespace Melnoro.IKPBasis.Interfaces
{
    /// <summary> Интерфейсы </summary>
    public enum Interface_LAN
    {
        /// <summary> Интерфейс LAN1 </summary>
        LAN1 = 1,

        /// <summary> Интерфейс LAN2 </summary>
        LAN2 = 2,

        /// <summary> Интерфейс LAN3 </summary>
        LAN3 = 3
    }
}
