namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Уровень доступа к устройству
    /// </summary>
    public enum DevicePasswordLevel
    {
        /// <summary> Первый уровень доступа </summary>        
        First,
        
        /// <summary> Второй уровень доступа </summary>
        Second,
    }
}
