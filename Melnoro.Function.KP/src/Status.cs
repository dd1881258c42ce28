namespace Melnoro.Function.KP
{
    /// <summary>
    /// Состояние связи с устройством (младший байт Device.ConnectState: 0 - нет связи, 3 - на связи).
    /// </summary>
    public enum Status
    {
        /// <summary> Нет связи </summary>
        Off = 0,

        /// <summary> Статус получен: устройство на связи </summary>
        StatusReceived = 3,
    }
}
